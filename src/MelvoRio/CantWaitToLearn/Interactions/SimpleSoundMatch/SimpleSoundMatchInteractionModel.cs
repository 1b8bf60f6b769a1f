/*
 * Data for one round: the target, the candidate answers, the id of the correct one, and the
 * content-type settings that control how the target and answers are displayed and voiced.
 */
using System.Collections.Generic;
using System.Linq;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.Interactions.SimpleSoundMatch
{
    public class SimpleSoundMatchPracticeData
    {
        public AnswerData Target { get; set; }
        public string CorrectAnswerId { get; set; }

        /// <summary>
        /// Searches Answers by CorrectAnswerId and yields null when no answer matches.
        /// </summary>
        public AnswerData CorrectAnswer => Answers.FirstOrDefault(a => a.AnswerId == CorrectAnswerId);

        public List<AnswerData> Answers { get; set; }

        public class AnswerData
        {
            public string AnswerId { get; set; }
            public string AnswerText { get; set; }
            public IPlayableEntry AnswerPlayableEntry { get; set; }
            public MelvoRio.CantWaitToLearn.Content.ImageReference AnswerImage { get; set; }
        }
    }

    public class SimpleSoundMatchInteractionData : BaseInteractionData
    {
        public SimpleSoundMatchPracticeData InteractionMatchPractice { get; set; }

        public SimpleSoundMatchContentType TargetContentType { get; set; }
        public SimpleSoundMatchContentType AnswersContentType { get; set; }
        public SimpleSoundMatchContentType AnswersAudioType { get; set; }

        public override int CountCorrectAnswers()
        {
            // Each round has exactly one correct answer, so the count is fixed at 1.
            return 1;
        }

        public override Dictionary<string, object> GetAdditionalAnalyticsData()
        {
            // This round type adds no extra analytics fields.
            return new Dictionary<string, object>();
        }
    }
}
