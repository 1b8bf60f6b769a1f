/*
 * An ordered exercise config that adds a table of video interactions, one slot per competency,
 * looked up by dividing an interaction index by interactionPerCompetencies.
 */
using UnityEngine;
using MelvoRio.CantWaitToLearn.Content;

namespace MelvoRio.CantWaitToLearn.Exercise.Model
{
	public class PracticeModeExerciseConfig : OrderedExerciseConfig
	{
		public int						numberOfCompetencies;
		public int						interactionPerCompetencies = 3;
		public InteractionReference[]	VideosInteractions;

		public bool HaveVideoInteraction(float i)
		{
			// With 3 per competency, index 7 gives 2.33, which is truncated to slot 2.
			var newI = i / interactionPerCompetencies;
			Debug.Log(i);
			Debug.Log(numberOfCompetencies);
			Debug.Log(newI);
			Debug.Log(VideosInteractions.Length);
			return VideosInteractions[(int)newI] != null;
		}

		public string GiveVideoInteraction(float i)
		{
			var newI = i / interactionPerCompetencies;
			Debug.Log(i);
			Debug.Log(numberOfCompetencies);
			Debug.Log(newI);
			Debug.Log(VideosInteractions.Length);

			// A null slot throws here, so check HaveVideoInteraction first.
			return VideosInteractions[(int)newI].InteractionId;
		}
	}
}
