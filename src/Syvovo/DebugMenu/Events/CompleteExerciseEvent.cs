using UnityEngine;

using Syvovo.Events;

namespace Syvovo.DebugMenu.Events
{
	public class CompleteExerciseEvent : AbstractEvent
	{
		/// <summary>
		/// Amount of mistakes the player has made during the exercise
		/// </summary>
		public int amountMistakes { get; private set; }

		/// <summary>
		/// Defaults to zero mistakes.
		/// </summary>
		public CompleteExerciseEvent(int AmountMistakes = 0)
		{
			amountMistakes = AmountMistakes;
		}
	}
}
