namespace MelvoRio.CantWaitToLearn.ExperienceApi.Events
{
    /// <summary>
    /// Marks the learner events that are recorded as xAPI statements.
    /// </summary>
    public interface IExperienceApiEvent
    {
    }
}
