/*
 * Lists identifiers for enum-valued preferences and has a single entry, DownloadMode.
 */
namespace MelvoRio.CantWaitToLearn.Utils
{
    public enum PlayerPrefEnums
    {
        DownloadMode,
    }
}
