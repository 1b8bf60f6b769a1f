/*
 * Serialized content for one answer: an optional image, an optional starting local position, and
 * the indices of the slots that accept it.
 */
using System.Collections.Generic;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Content;

namespace MelvoRio.CantWaitToLearn.DragAndDrop
{
    [System.Serializable]
    public class DragAndDropAnswerData
    {
        public ImageReference AnswerImage;
        public UnityEngine.Vector2? AnswerPosition;
        public List<SlotReference> AllowedSlots;

        [System.Serializable]
        public class SlotReference
        {
            public int Index;
        }
    }
}
