/*
 * Serialized layout for one slot: its image, size and local position, and the size an answer takes
 * when snapped into it.
 */
using UnityEngine;
using MelvoRio.CantWaitToLearn.Content;

namespace MelvoRio.CantWaitToLearn.DragAndDrop
{
    [System.Serializable]
    public class DragAndDropSlotData
    {
        public ImageReference SlotImage;
        public UnityEngine.Vector2 SlotSize;
        public UnityEngine.Vector2 SlotPosition;
        public UnityEngine.Vector2 AnswerSizeWhenSnapped;
    }
}
