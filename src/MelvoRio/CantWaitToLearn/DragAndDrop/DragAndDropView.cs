/*
 * Builds the drag-and-drop board from exercise data. It sets the answer cell size and loads the
 * optional background. It then clones prefab templates through the DI container: one answer per
 * answer entry, and one slot plus one background concealer per slot entry. Answers are animated in
 * with a staggered scale-up. After one frame the grid layout and size fitter are switched off, so
 * answers keep the positions the layout gave them.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Utils;
using Zenject;

namespace MelvoRio.CantWaitToLearn.DragAndDrop
{
    public class DragAndDropView : MonoBehaviour 
    {
        /// <summary>
        /// The same Image as colorSplashBackground, exposed read-only.
        /// </summary>
        public Image TouchDetectionBackground => colorSplashBackground;

        [HideInInspector] public List<DragAndDropAnswer> Answers = new List<DragAndDropAnswer>();
        [HideInInspector] public List<DragAndDropSlot> Slots = new List<DragAndDropSlot>();

        [Header("General")]
        [SerializeField] private Image colorSplashBackground;

        [Header("Game")]
        [SerializeField] private Image background;

        [SerializeField] private RectTransform backgroundConcealerPrefab;
        [SerializeField] private DragAndDropAnswer answerPrefab;
        [SerializeField] private DragAndDropSlot slotPrefab;
        
        [SerializeField] private RectTransform answersContainer;
        [SerializeField] private RectTransform slotsContainer;
        
        [SerializeField] private GridLayoutGroup answersLayoutGroup;
        [SerializeField] private ContentSizeFitter answersContentSizeFitter;

        [Inject] protected ExerciseConfigProvider exerciseConfigProvider;
        
        [Inject] protected DiContainer diContainer;

        private void Awake() 
        {
            // The templates sit in the scene, so they are hidden here; each clone is re-activated
            // explicitly after it is instantiated.
            answerPrefab.gameObject.SetActive(false);
            slotPrefab.gameObject.SetActive(false);
        }

        public async UniTask Init(DragAndDropData data)
        {   
            answersLayoutGroup.cellSize = data.AnswerSize;
            
            // Init main background
            if (data.Background != null)
            {
                // Resets any tint so the loaded texture shows in its own colours.
                background.color = Color.white;

                ImageLoadUtils
                    .GetLoadImage(
                        exerciseConfigProvider.GetInteractionImageFullPath(data.Background), 
                        background
                    )
                    .withEndAction(() => background.SetNativeSize())
                    .start();

                    background.enabled = true;
            }
            else background.enabled = false;
            
            // Set answers and slots
            int i = 0;
            foreach (DragAndDropAnswerData answerData in data.Answers)
            {
                // Answers that carry a position go in the free container; those without one are
                // placed by the grid layout.
                var parent = answerData.AnswerPosition != null ? answersContainer : answersLayoutGroup.transform;
                
                var answer = diContainer.InstantiatePrefabForComponent<DragAndDropAnswer>(answerPrefab, parent);
                answer.gameObject.SetActive(true);
                answer.Init(answerData, data.AnswerSize);
                Answers.Add(answer);
                
                // Answers pop in one after another: the first starts at 0.9 s, the fourth at 0.9 +
                // 3 × 0.05 = 1.05 s.
                float delay = 0.9f + i * 0.05f;
                answer.transform.localScale = Vector3.zero;
                answer.transform.DOScale(1, 0.5f).SetEase(Ease.OutBack).SetDelay(delay);

                i++;
            }

            i = 0;
            foreach (DragAndDropSlotData slotData in data.Slots)
            {
                var slot = diContainer.InstantiatePrefabForComponent<DragAndDropSlot>(slotPrefab, slotsContainer);
                slot.gameObject.SetActive(true);
                slot.Init(slotData, i);
                Slots.Add(slot);

                // Add background concealers
                var backgroundConcealer = diContainer.InstantiatePrefabForComponent<DragAndDropBackgroundConcealer>(backgroundConcealerPrefab, backgroundConcealerPrefab.parent);
                backgroundConcealer.gameObject.SetActive(true);
                backgroundConcealer.Init(slotData);

                i++;
            }

            // The template stays active while it is being cloned and is hidden once all concealers
            // exist.
            backgroundConcealerPrefab.gameObject.SetActive(false);

            //Wait 1 Frame for things to settle
            await UniTask.DelayFrame(1);
            // The layout needs a frame to place its cells; turning the grid and fitter off
            // afterwards stops a later relayout from moving answers that have since been
            // repositioned.
            answersContentSizeFitter.enabled = false;
            answersLayoutGroup.enabled = false;
        }
    }
}
