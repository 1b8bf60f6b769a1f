/*
 * Fits one rectangle to a drag-and-drop slot by copying the slot's size and local position onto
 * its RectTransform, then, only when the slot carries an image, starts loading that image from
 * exercise content into the mask Image.
 */
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Utils;
using Zenject;

namespace MelvoRio.CantWaitToLearn.DragAndDrop
{
    public class DragAndDropBackgroundConcealer : MonoBehaviour 
    {
        [SerializeField] private Image maskImage;

        [Inject] private ExerciseConfigProvider exerciseConfigProvider;

        public void Init(DragAndDropSlotData slotData)
        {
            RectTransform myRectTransform = GetComponent<RectTransform>();
            myRectTransform.sizeDelta = slotData.SlotSize;
            myRectTransform.localPosition = slotData.SlotPosition;
            
            if (slotData.SlotImage != null)
                ImageLoadUtils.GetLoadImage(exerciseConfigProvider.GetInteractionImageFullPath(slotData.SlotImage), maskImage).start();
        }
    }
}
