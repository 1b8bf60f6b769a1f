/*
 * Lists identifiers for string-valued preferences: profile, progress, content libraries, queued
 * sessions and game context.
 */
namespace MelvoRio.CantWaitToLearn.Utils
{
    public enum PlayerPrefStrings
    {
        PlayerProfile,
        PlayerProgress,

        ContentLibraries,

        QueuedEndedPlaySession,
        GameContext,
        GameContextMoreInfo,
    }
}
