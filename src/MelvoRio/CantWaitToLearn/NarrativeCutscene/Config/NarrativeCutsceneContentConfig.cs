/*
 * Holds one NarrativeCutsceneData in a ScriptableObject asset that can be created from the
 * editor's asset menu, so cutscene data can be authored as an asset.
 */
using MelvoRio.CantWaitToLearn.NarrativeCutscene.Model;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Content;

namespace MelvoRio.CantWaitToLearn.NarrativeCutscene.Config
{
    [CreateAssetMenu(fileName = "NarrativeCutsceneConfig", menuName = "Streetwise/Create Narrative Scene Content Config")]
    public class NarrativeCutsceneContentConfig : ScriptableObject
    {
        public NarrativeCutsceneData Data;
    }
}
