/*
 * An asset-menu-creatable config that wraps one NumberInputData and hands its Id and the data
 * itself to the shared interaction-config base.
 */
using UnityEngine;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.NumberInput
{
    [CreateAssetMenu(fileName = "DragAndDropConfig", menuName = "Streetwise/Create DragAndDrop Content Config")]
    public class NumberInputContentConfig : BaseInteractionContentConfig
    {
        public NumberInputData Data;

        /// <summary>
        /// Both overrides read straight from Data, so Data must be assigned before the base class
        /// uses either one.
        /// </summary>
        public override string                 Id              => Data.Id;
        public override BaseInteractionData InteractionData => Data;
    }
}
