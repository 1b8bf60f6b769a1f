/*
 * Declares an async fetch of remote configuration, a check for a critical update, and a way to
 * flag that an update is needed.
 */
using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn.RemoteConfiguration.Model;

namespace MelvoRio.CantWaitToLearn.RemoteConfiguration
{
    public interface IRemoteConfigurationController
    {
        UniTask FetchConfig();
        bool IsCriticalUpdateNeeded();
        void TriggerUpdateNeeded();
    }
}
