/*
 * A ScriptableObject asset that holds one drag-and-drop exercise's data and exposes its Id and
 * data through the base interaction config.
 */
using UnityEngine;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.DragAndDrop
{
    [CreateAssetMenu(fileName = "DragAndDropConfig", menuName = "Streetwise/Create DragAndDrop Content Config")]
    public class DragAndDropContentConfig : BaseInteractionContentConfig
    {
        public DragAndDropData Data;

        public override string Id => Data.Id;
        public override BaseInteractionData InteractionData => Data;
    }
}
