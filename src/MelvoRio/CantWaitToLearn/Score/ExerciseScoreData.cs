/*
 * Holds one exercise's result: its id, reward ids, score and star count.
 */
namespace MelvoRio.CantWaitToLearn.Score
{
    public class ExerciseScoreData
    {
        public string ExerciseId { get; set; }
        public string[] RewardId { get; set; }
        public int Score { get; set; }
        public int Stars { get; set; }
    }
}
