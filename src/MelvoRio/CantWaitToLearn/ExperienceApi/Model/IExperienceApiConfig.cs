/*
 * Exposes read-only xAPI settings: an endpoint override with a debug endpoint, switches for
 * statement tracking and for the programme id, and a retry count and interval.
 */
namespace MelvoRio.CantWaitToLearn.ExperienceApi.Model
{
    public interface IExperienceApiConfig
    {
        string DebugApiEndpoint { get; }
        bool OverrideApiEndpoint { get; }
        bool OverrideStatementTrackingConfig { get; }
        bool TrackProgrammeIdInExtensions { get; }
        int RetryTimes { get; }
        int RetryInterval { get; }
    }
}
