/*
 * Analytics event for an AR mission ending, with its outcome and score.
 */
namespace MelvoRio.CantWaitToLearn.Analytics
{
    public class ArMissionEndTrackEvent : TrackCustomEvent
    {
        public enum MissionOutcome
        {
            Finish,
            Quit
        }

        public ArMissionEndTrackEvent(MissionOutcome outcome, int score) : base("ar_mission_ended")
        {
            // The outcome is stored as the enum name, "Finish" or "Quit".
            SetParameter("outcome", outcome.ToString());
            SetParameter("score", score);
        }
    }
}
