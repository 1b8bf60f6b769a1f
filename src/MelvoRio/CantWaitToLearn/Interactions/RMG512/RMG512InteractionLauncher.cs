/*
 * Builds data for a typing interaction in which the objective and the only accepted answer are the
 * same word. It picks one word id at random from the interaction config, resolves that id to word
 * content, and uses the result for both. It also registers the typing instruction provider and
 * hands it this launcher and the instruction id.
 */
using System.Collections.Generic;
using IEnumerableExtensions;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using MelvoRio.CantWaitToLearn.Interactions.TypingInteraction;
using MelvoRio.CantWaitToLearn.Utils;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG512
{
    public class RMG512InteractionLauncher : OldTypingInteractionLauncher
    {
        [Inject]
        protected WordContentProvider wordContentProvider;
        
        public override string InteractionType => "MG512Interaction";
        public override string InstructionId => MinigameInstructionHelper.RMG512_Introduction;

        protected override TypingInteractionData CreateTypingInteractionData(string interactionId)
        {
            var config = configProvider.GetInteractionConfig<TypeSpokenWordInteractionData>(interactionId);
            // One configured option is drawn on each launch, so launching the same interaction id
            // twice can give different words.
            var correctWordId = config.CorrectWordOptions.RandomOrDefault();
            WordData wordData = wordContentProvider.GetContent(correctWordId);
            return new TypingInteractionData
            {
                ObjectiveType = TypingInteractionAnswerType.Word,
                WordObjective = wordData,
                AnswerType = TypingInteractionAnswerType.Words,
                CorrectWordAnswers = new List<WordData> {wordData}
            };
        }
        protected override void BindInstructionProvider(DiContainer container)
        {
            // Both instances are scoped to the instruction provider, so no other consumer in the
            // container resolves this launcher or the id string through these bindings.
            container.BindInstance(this).WhenInjectedInto<TypingInteractionInstructionProvider>();
            container.BindInstance(InstructionId).WhenInjectedInto<TypingInteractionInstructionProvider>();
            container.Bind<BaseInstructionProvider>().To<TypingInteractionInstructionProvider>().AsSingle().NonLazy();
        }
    }
}
