/*
 * Settings for this minigame, with nothing added to VerticalEquationInteractionData; the launcher
 * loads it from config by interaction id.
 */
using System;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.MG15000;

namespace MelvoRio.CantWaitToLearn.Interactions.MG15020
{
    [Serializable]
    public class MG15020InteractionData : VerticalEquationInteractionData
    {
    }
}
