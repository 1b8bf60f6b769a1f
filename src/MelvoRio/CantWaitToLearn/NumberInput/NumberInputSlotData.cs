/*
 * Serializable layout and answer for one slot: size, local position, font size, an optional image,
 * and the integer the learner must enter.
 */
using UnityEngine;
using MelvoRio.CantWaitToLearn.Content;

namespace MelvoRio.CantWaitToLearn.NumberInput
{
    [System.Serializable]
    public class NumberInputSlotData
    {
        public Vector2 SlotSize;
        public Vector2 SlotPosition;
        
        public int Objective;

        public int FontSize;
        public ImageReference SlotImage;
    }
}
