/*
 * ScriptableObject asset that holds Hotspot interaction data and exposes it through the base
 * content config contract.
 */
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.Hotspot.Model;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Interactions.Hotspot.Config
{
    /// <summary>
    /// Configuration containing Hotspot content data
    /// </summary>
    [CreateAssetMenu(fileName = "HotspotConfig", menuName = "Streetwise/Create Hotspot Content Config")]
    public class HotspotContentConfig : BaseInteractionContentConfig
    {
        public HotspotData Data;
        
        /// <summary>
        /// Both members read through Data, so Id throws if Data is unassigned instead of returning
        /// null.
        /// </summary>
        public override string Id => Data.Id;
        public override BaseInteractionData InteractionData => Data;
    }
}
