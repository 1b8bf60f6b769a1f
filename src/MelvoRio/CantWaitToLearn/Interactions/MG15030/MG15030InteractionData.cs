/*
 * Adds the digit counts of both factors; the controller sets them, and the controller and view use
 * them to split columns into sections.
 */
using System;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.MG15000;

namespace MelvoRio.CantWaitToLearn.Interactions.MG15030
{
    [Serializable]
    public class MG15030InteractionData : VerticalEquationInteractionData
    {
        public int FirstRowDigitCount;
        public int SecondRowDigitCount;
    }
}
