/*
 * An asset that lists the traceable letter prefabs, which the interaction and playground views
 * search by character.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG460
{
    [CreateAssetMenu(menuName = "CWTL/Traceable Letters Collection")]
    public class TraceableLettersCollection : SerializedScriptableObject
    {
        public List<TraceableLetter> TraceableLetters;
    }
}
