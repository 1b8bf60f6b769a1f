/*
 * Launches one interaction by id. Execute looks up its config, picks the registered launcher whose
 * InteractionType matches, and hands it the launch options. A missing config or launcher comes
 * back as a rejected promise carrying InteractionConfigNotFoundException; it is not thrown. The
 * chosen launcher is kept in a field. UnloadInteractionScene relies on that field, so it needs a
 * prior Execute that got past both lookups.
 */
using System;
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using RSG;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.Shared.InteractionLaunch {
	public class InteractionLaunchCommand {
		/// <summary>
		/// Zenject factory that lets callers pass the four runtime values. Create only forwards
		/// them to the base implementation.
		/// </summary>
		public class Factory : PlaceholderFactory<string, bool, int, bool, InteractionLaunchCommand> {
			public override InteractionLaunchCommand Create(string interactionId, bool isFirstInteraction, int bonusLives, bool isAssessment) {
				return base.Create(interactionId, isFirstInteraction, bonusLives, isAssessment);
			}
		}

		[Inject] protected ExerciseConfigProvider configProvider;
		[Inject] protected ZenjectSceneLoader sceneLoader;
		[Inject] protected List<IInteractionLauncher> interactionLaunchers;

		private string interactionId;
		private bool isFirstInteraction;
		private int bonusLives;

		private IInteractionLauncher launcher;
		private bool isAssessment;

		[Inject]
		public InteractionLaunchCommand(string interactionId, bool isFirstInteraction, int bonusLives, bool isAssessment) {
			this.interactionId = interactionId;
			this.isFirstInteraction = isFirstInteraction;
			this.bonusLives = bonusLives;
			this.isAssessment = isAssessment;
		}

		public IPromise<BaseInteractionData> Execute() {
			BaseInteractionData baseData = configProvider.GetInteractionConfig<BaseInteractionData>(interactionId);
			if (baseData == null) {
				return Promise<BaseInteractionData>.Rejected(
					new InteractionConfigNotFoundException("[" + GetType().Name + "] No Interaction config found for '" + interactionId + "'")
				);
			}

			// Find returns the first match, so if two launchers report the same InteractionType
			// only the earlier one in the injected list is used.
			launcher = interactionLaunchers.Find(p => p.InteractionType == baseData.InteractionType);
			if (launcher == null) {
				return Promise<BaseInteractionData>.Rejected(
					new InteractionConfigNotFoundException("[" + GetType().Name + "] No launcher available for '" + interactionId + "' with type '" + baseData.InteractionType + "'")
				);
			}

			InteractionLaunchArgs args = new InteractionLaunchArgs();
			args.IsFirstInteraction = isFirstInteraction;
			args.BonusLives = bonusLives;
            args.IsAssessment = isAssessment;

            // On success the returned data is set to the Playing state before the caller sees it.
            // A rejected launch skips this step.
            return launcher.Launch(interactionId, args).Then(data => {
				data.StateRX.Value = InteractionState.Playing;
				return data;
			});
		}

		public IPromise UnloadInteractionScene() {
			return launcher.Unload();
		}
	}

	public class InteractionConfigNotFoundException : Exception {
		public InteractionConfigNotFoundException() { }

		public InteractionConfigNotFoundException(string message) : base(message) { }

		public InteractionConfigNotFoundException(string message, Exception innerException) : base(message, innerException) { }
	}
}
