using UnityEngine;

namespace MelvoRio.CantWaitToLearn.RemoteConfiguration
{
    /// <summary>
    /// Per-stage asset (Resources "RemoteConfig/RemoteConfigSettings-{Stage}") naming where the
    /// remote app config is fetched from.
    /// </summary>
    public class RemoteAppConfigSettings : ScriptableObject
    {
        [SerializeField] private string remoteConfigUrl = "";

        public string RemoteConfigUrl
        {
            get => remoteConfigUrl.Trim();
            set => remoteConfigUrl = value;
        }
    }
}
