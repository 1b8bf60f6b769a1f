/*
 * Turns a typing DTO config into resolved TypingInteractionData. The first objective becomes word
 * or sentence content, the first answer set becomes a list of word or sentence content, and
 * narrator instruction ids are passed through unchanged. GenericInteractionInstructionProvider is
 * bound because it is the provider the controller hands those narrator ids to.
 */
using System.Linq;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.TypingInteraction
{
    public class TypingInteractionLauncher : MinigameInteractionLauncher
    {
        [Inject] private WordContentProvider wordContentProvider;
        [Inject] private SentenceContentProvider sentenceContentProvider;

        public override string InteractionType => "Typing";
        public override string InteractionScene => "RMGTypingInteraction";


        public override BaseInteractionData GetData(string interactionId)
        {
            var data = configProvider.GetInteractionConfig<TypingInteractionDTO>(interactionId);

            // Both objectives start as empty instances, so the one not chosen is never null. A
            // type other than Word or Sentence leaves both empty.
            WordData typingWordObjective = new();
            SentenceData typingSentenceObjective = new();

            // First() throws on an empty Objective list, so each config needs at least one
            // objective; extra entries are ignored.
            switch (data.Objective.First().Type)
            {
                case TypingInteractionAnswerType.Word:
                {
                    var targetWord = data.Objective.First().WordRef.WordId;
                    typingWordObjective = wordContentProvider.GetContent(targetWord);
                    break;
                }
                case TypingInteractionAnswerType.Sentence:
                {
                    var targetSentence = data.Objective.First().SentenceRef.SentenceId;
                    typingSentenceObjective = sentenceContentProvider.GetContent(targetSentence);
                    break;
                }
            }

            // Both answer lists start empty, so a Words config leaves the sentence list empty and
            // vice versa. Any other type yields no accepted answers at all.
            var typingCorrectWordAnswers = new System.Collections.Generic.List<WordData>();
            var typingCorrectSentenceAnswers = new System.Collections.Generic.List<SentenceData>();
            switch (data.CorrectAnswers.First().Type)
            {
                case TypingInteractionAnswerType.Words:
                    typingCorrectWordAnswers = data.CorrectAnswers.First().WordRefs
                        .Select(id => wordContentProvider.GetContent(id.WordId)).ToList();
                    break;
                case TypingInteractionAnswerType.Sentences:
                    typingCorrectSentenceAnswers = data.CorrectAnswers.First().SentenceRefs
                        .Select(id => sentenceContentProvider.GetContent(id.SentenceId)).ToList();
                    break;
            }

            var result = new TypingInteractionData
            {
                ObjectiveType = data.Objective.First().Type,
                WordObjective = typingWordObjective,
                SentenceObjective = typingSentenceObjective,
                AnswerType = data.CorrectAnswers.First().Type,
                CorrectWordAnswers = typingCorrectWordAnswers,
                CorrectSentenceAnswers = typingCorrectSentenceAnswers,
                NarratorInstructions = data.NarratorInstructions
            };

            return result;
        }

        protected override void BindInstructionProvider(DiContainer container)
        {
            container.Bind<BaseInstructionProvider>().To<GenericInteractionInstructionProvider>().AsSingle().NonLazy();
        }
    }
}
