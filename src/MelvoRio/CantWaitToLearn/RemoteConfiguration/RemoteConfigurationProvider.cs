namespace MelvoRio.CantWaitToLearn.RemoteConfiguration
{
    /// <summary>
    /// Holds the remote config of this launch; null until a controller has fetched it.
    /// </summary>
    public class RemoteConfigurationProvider
    {
        private CWTLRemoteConfig remoteConfig;

        public CWTLRemoteConfig GetRemoteConfig()
        {
            return remoteConfig;
        }

        public void SetRemoteConfig(CWTLRemoteConfig config)
        {
            remoteConfig = config;
        }
    }
}
