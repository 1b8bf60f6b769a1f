/*
 * Analytics event for one answered question, recording the exercise and interaction, the hearts
 * before and after, and whether the answer succeeded.
 */
using MelvoRio.CantWaitToLearn.Exercise.Model;

namespace MelvoRio.CantWaitToLearn.Analytics
{
    public class QuestionAnsweredTrackEvent : TrackCustomEvent
    {
        public QuestionAnsweredTrackEvent(string exerciseId, string neighborhoodId, string interactionId, ExerciseType exerciseType,
                int livesAtStart, int livesAtEnd, int livesSpent, int bonusLivesAvailable, int bonusLivesLeft, bool isSuccess) : base("question_answered")
        {
            SetParameter("exercise_id", exerciseId);
            SetParameter("neighborhood_id", neighborhoodId);
            SetParameter("interaction_id", interactionId);
            SetParameter("exercise_type", exerciseType.ToString());
            // Lives are sent under heart keys; for example, livesAtStart 3 and livesAtEnd 2 become
            // hearts_at_start 3 and hearts_at_end 2.
            SetParameter("hearts_at_start", livesAtStart);
            SetParameter("hearts_at_end", livesAtEnd);
            SetParameter("hearts_spent", livesSpent);
            // bonusLivesAvailable is sent as the start count and bonusLivesLeft as the end count.
            SetParameter("bonus_hearts_at_start", bonusLivesAvailable);
            SetParameter("bonus_hearts_at_end", bonusLivesLeft);
            SetParameter("question_succeeded", isSuccess);
        }
    }
}
