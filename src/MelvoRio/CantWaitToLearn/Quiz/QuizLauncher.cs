/*
 * Launches the quiz minigame. The interaction type and scene name are both "Quiz", its data is
 * read from the inherited configProvider as QuizData, and instructions come from a generic
 * provider bound as one instance created eagerly.
 */
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Interactions;
using Zenject;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.Quiz
{
    public class QuizLauncher : MinigameInteractionLauncher
    {
        public override string InteractionType => "Quiz";
        public override string InteractionScene => "Quiz";

        public override BaseInteractionData GetData(string interactionId)
        {
            return configProvider.GetInteractionConfig<QuizData>(interactionId);
        }

        protected override void BindInstructionProvider(DiContainer container)
        {
            container.Bind<BaseInstructionProvider>().To<GenericInteractionInstructionProvider>().AsSingle().NonLazy();
        }
    }
}
