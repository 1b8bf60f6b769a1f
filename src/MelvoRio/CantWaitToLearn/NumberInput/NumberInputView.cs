/*
 * Builds and drives the row of slots for a number-input exercise. Init loads the optional
 * background and clones the hidden slot prefab once per InputSlots entry, in order, so slot
 * indices match data indices. The controller then uses the index-based methods to show typed
 * input, feedback and focus, and to set which slot's button can be pressed.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Utils;
using MelvoRio.CantWaitToLearn.Exercise;
using Zenject;

namespace MelvoRio.CantWaitToLearn.NumberInput
{
    public class NumberInputView : MonoBehaviour
    {
        [SerializeField] private Image background;
        [SerializeField] private Image backgroundImage;
        [SerializeField] private NumberInputSlot slotPrefab;
        
        [Inject]
        protected ExerciseConfigProvider  exerciseConfigProvider;
        [Inject]
        protected DiContainer diContainer;
        
        private List<NumberInputSlot> slots;
        
        public List<NumberInputSlot> Slots => slots;
        public Image Background => background;
        
        private void Awake()
        {
            // The prefab stays in the hierarchy as a template and must not be shown or clicked
            // itself.
            slotPrefab.gameObject.SetActive(false);
            backgroundImage.gameObject.SetActive(false);
        }

        public UniTask Init(NumberInputData data)
        {
            // Clones copy the prefab's active state, so the prefab is switched on while cloning
            // and switched off again at the end.
            slotPrefab.gameObject.SetActive(true);
            
            if (data.Background != null)
            {
                backgroundImage.enabled = true;
                backgroundImage.color = Color.white;
                ImageLoadUtils.GetLoadImage(exerciseConfigProvider.GetInteractionImageFullPath(data.Background), backgroundImage).withEndAction(() =>
                                                                                                                       {
                                                                                                                           // SetNativeSize runs in the load's end action
                                                                                                                           // because the sprite's size is only known once it
                                                                                                                           // has loaded.
                                                                                                                           backgroundImage.SetNativeSize();
                                                                                                                       }).start();
                backgroundImage.gameObject.SetActive(true);
            }

            slots = new List<NumberInputSlot>();

            int index = 0;
            foreach (var slotData in data.InputSlots)
            {
                // Slots are created through the DI container so each slot's injected config
                // provider is set before Init runs.
                var newSlot = diContainer.InstantiatePrefabForComponent<NumberInputSlot>(slotPrefab, slotPrefab.transform.parent);
                newSlot.Init(slotData, index);
                
                // The focus arrow goes on the first slot only when there is more than one slot, so
                // a single slot never gets one. For example, three slots give slot 0 the arrow and
                // hide it on slots 1 and 2.
                if (index == 0 && data.InputSlots.Count > 1)
                {
                    newSlot.GainFocus();
                }
                else
                {
                    newSlot.LoseFocus();
                }

                slots.Add(newSlot);
                index++;
            }
            
            slotPrefab.gameObject.SetActive(false);
            // The image load is not awaited, so the returned task completes at once.
            return UniTask.CompletedTask;
        }
        public void SetOnlySlotInteractable(int slotIndex)
        {
            foreach (var slot in slots)
            {
                slot.GetComponent<UnityEngine.UI.Button>().interactable = false;
            }

            slots[slotIndex].GetComponent<UnityEngine.UI.Button>().interactable = true;
        }

        public void UpdateAnswerViewWithUserInput(string userInput, int currentSlot)
        {
            slots[currentSlot].Set(userInput);
        }
        
        public void ShowFeedback(bool isCorrect, int currentSlot)
        {
            // Indices past the last slot are ignored.
            if (slots.Count - 1 >= currentSlot)
            {
                slots[currentSlot].GetComponent<ButtonPosNegFeedback>().ShowFeedback(isCorrect, true);
            }
        }

        public void GoToNextSlot(int nextSlot)
        {
            slots[nextSlot - 1].LoseFocus();
            slots[nextSlot].GainFocus();
            SetOnlySlotInteractable(nextSlot);
        }

        public void CompleteFinalSlot(int finalSlotIndex)
        {
            slots[finalSlotIndex].LoseFocus();
        }
    }
}
