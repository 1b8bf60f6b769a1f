/*
 * Polls reachability about once a second, starting when Zenject initializes, in an endless loop.
 * It dispatches an event only when the result flips between online and offline. IsOnline starts
 * true, so an offline first check raises ConnectionLostEvent, while an online first check raises
 * nothing.
 */
using UnityEngine;
using Syvovo.Events;
using Sirenix.OdinInspector;
using Zenject;
using MelvoRio.CantWaitToLearn.Authentication;
using MelvoRio.CantWaitToLearn.Network.Events;
using MelvoRio.CantWaitToLearn.Utils;
using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn.DownloadMode;

namespace MelvoRio.CantWaitToLearn.Network
{
  public class OnlineStatusChecker : IOnlineStatusChecker, IInitializable
  {
    [Inject] private IEventDispatcher eventDispatcher;
    [Inject] private DownloadModeModel downloadMode;

    public bool IsOnline { get; private set; } = true;

    private int CheckIntervalInMilliseconds = 1000;  

    public void Initialize()
    {
      ContinuouslyCheckOnlineStatus().Forget();
    }

    private async UniTaskVoid ContinuouslyCheckOnlineStatus()
    {
      while (true)
      {
        await Check();
        await UniTask.Delay(CheckIntervalInMilliseconds);
      }
    }

    private async UniTask Check()
    {
      bool wasOnline = this.IsOnline;
      this.IsOnline = await CheckStatus();

      if (!wasOnline && this.IsOnline)
      {
        eventDispatcher.DispatchEvent<ConnectionRestoredEvent>(new ConnectionRestoredEvent());
      }
      else if (wasOnline && !this.IsOnline)
      {
        eventDispatcher.DispatchEvent<ConnectionLostEvent>(new ConnectionLostEvent());
      }
    }

    private UniTask<bool> CheckStatus()
    {
      // In Wi-Fi-only streaming mode, a mobile data connection counts as offline; in other modes,
      // any reachability counts as online. Both results complete immediately inside an already
      // finished UniTask.
      if (downloadMode.DownloadMode == DownloadMode.DownloadMode.StreamingWifiOnly)
      {
        return UniTask.FromResult<bool>(Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork);
      }

      return UniTask.FromResult<bool>(Application.internetReachability != NetworkReachability.NotReachable);
    }
  }
}
