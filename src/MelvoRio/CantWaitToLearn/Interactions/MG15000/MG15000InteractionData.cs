/*
 * Configuration type for the MG15000 interaction; it adds nothing to the vertical equation data it
 * extends.
 */
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using System;

namespace MelvoRio.CantWaitToLearn.Interactions.MG15000
{
    [Serializable]
    public class MG15000InteractionData : VerticalEquationInteractionData
    {

    }
}
