/*
 * Event carrying the installed version, the required version and a store link, set once through
 * the constructor and read-only afterwards.
 */
using Syvovo.Events;

namespace MelvoRio.CantWaitToLearn.Network.Events
{
  public class CriticalUpdateRequiredEvent : AbstractEvent
  {
    public string CurrentVersion { get; private set; }
    public string RequiredVersion { get; private set; }
    public string StoreUrl { get; private set; }

    public CriticalUpdateRequiredEvent(string currentVersion, string requiredVersion, string storeUrl)
    {
      this.CurrentVersion = currentVersion;
      this.RequiredVersion = requiredVersion;
      this.StoreUrl = storeUrl;
    }
  }
}
