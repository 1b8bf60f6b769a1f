/*
 * Builds typing data for a minigame in which one configured word is shown and the player must type
 * one of a separate list of accepted words. The config of type T is looked up by interaction id,
 * and each word id is resolved to word content through the injected provider. The result is
 * TypingInteractionData with a word objective and word answers, and the instruction binding is the
 * same as the base launcher's.
 */
using System.Linq;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.TypingInteraction
{
    public abstract class NonTargetWordTypingInteractionLauncher<T> : OldTypingInteractionLauncher
        where T : TypeNonTargetWordInteractionData
    {
        [Inject] private WordContentProvider wordContentProvider;

        public override BaseInteractionData GetData(string interactionId)
        {
            return CreateTypingInteractionData(interactionId);
        }        
        
        protected override TypingInteractionData CreateTypingInteractionData(string interactionId)
        {
            // The target word only becomes the displayed objective. Only CorrectWords are
            // accepted, so the target is a correct answer just when it is also listed there. Ids
            // are resolved in list order.
            var config = configProvider.GetInteractionConfig<T>(interactionId);

            var targetWord = config.TargetWord;
            var targetWordContent = wordContentProvider.GetContent(targetWord);
            var typingWordObjective = targetWordContent;
            var typingCorrectAnswers = config.CorrectWords.Select(id => wordContentProvider.GetContent(id)).ToList();

            var data = new TypingInteractionData
            {
                ObjectiveType = TypingInteractionAnswerType.Word,
                WordObjective = typingWordObjective,
                AnswerType = TypingInteractionAnswerType.Words,
                CorrectWordAnswers = typingCorrectAnswers,
            };
            
            return data;
        }

        protected override void BindInstructionProvider(DiContainer container)
        {
            container.BindInstance(this).WhenInjectedInto<TypingInteractionInstructionProvider>();
            container.BindInstance(InstructionId).WhenInjectedInto<TypingInteractionInstructionProvider>();
            container.Bind<BaseInstructionProvider>().To<TypingInteractionInstructionProvider>().AsSingle().NonLazy();
        }
    }
}
