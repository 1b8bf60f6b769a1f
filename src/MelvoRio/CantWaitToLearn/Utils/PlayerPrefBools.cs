/*
 * Lists identifiers for boolean preference flags covering logging, debug content, audio muting and
 * setup state.
 */
namespace MelvoRio.CantWaitToLearn.Utils
{
    public enum PlayerPrefBools
    {
        EnableDavinciLogs,
        IsDebugLocalContentActivated,
        SfxMuted,
        MusicMuted,

        HasCompletedSetup,
        QueueCleanUnusedContentAtStartup,
    }
}
