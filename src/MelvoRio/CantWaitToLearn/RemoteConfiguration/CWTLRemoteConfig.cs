using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Content;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.RemoteConfiguration
{
    /// <summary>
    /// The remote app configuration as served by the config host (app-config.json). Fields of type
    /// EncryptedProperty arrive RSA-encrypted and are decrypted by EncryptedPropertyJsonConverter.
    /// </summary>
    public class CWTLRemoteConfig
    {
        public string MinimumVersion { get; set; }
        public bool MaintenanceMode { get; set; }
        public string AndroidStoreUrl { get; set; }
        public string IosStoreUrl { get; set; }
        public string DefaultStoreUrl { get; set; }
        public string RemoteContentHostAddress { get; set; }
        public string LocalizationFileAddress { get; set; }
        public RemoteExperienceApiStoreConfig ExperienceApiConfig { get; set; }
        public RemoteExperienceApiStatementTrackingConfig ExperienceApiStatementTrackingConfig { get; set; }
        public List<ProgrammeConfig> Programmes { get; set; } = new List<ProgrammeConfig>();

        /// <summary>
        /// The store page of the running platform; other platforms get the default URL.
        /// </summary>
        public string GetStoreUrl()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    return string.IsNullOrEmpty(AndroidStoreUrl) ? DefaultStoreUrl : AndroidStoreUrl;
                case RuntimePlatform.IPhonePlayer:
                    return string.IsNullOrEmpty(IosStoreUrl) ? DefaultStoreUrl : IosStoreUrl;
                default:
                    return DefaultStoreUrl;
            }
        }

        public class ProgrammeConfig
        {
            public string Id { get; set; }
            public string Label { get; set; }
            public string Course { get; set; }
            public string Gameworld { get; set; }
            public bool Enabled { get; set; }
            /// <summary>
            /// A SemVer range such as "&gt;=1.0.0 &lt;2.0.0" that the app version must satisfy.
            /// </summary>
            public string SupportedVersionRange { get; set; }
            public string RemoteContentHostAddress { get; set; }
            public string RemoteContentStreamingHostAddress { get; set; }
            public string UserProgressDataPostfix { get; set; }
            public VideoReference OnboardingVideo { get; set; }
            public List<FontConfig> Fonts { get; set; }
            public List<ColorReference> Colors { get; set; }
            public string MoreInfoUrl { get; set; }
            public string PrivacyPolicyUrl { get; set; }
            public RemoteExperienceApiStoreConfig ExperienceApiConfig { get; set; }
        }

        public class FontConfig
        {
            public string Id { get; set; }
            public string FontAsset { get; set; }
            public bool IsDefault { get; set; }
        }

        /// <summary>
        /// A learning record store: the endpoint and basic-auth key are plain, the secret is encrypted.
        /// </summary>
        public class RemoteExperienceApiStoreConfig
        {
            public string RestApiEndpoint { get; set; }
            public string StoreKey { get; set; }
            public EncryptedProperty StoreSecret { get; set; }
        }

        /// <summary>
        /// Which xAPI statements the app sends; a statement that is not switched on here is not sent.
        /// </summary>
        public class RemoteExperienceApiStatementTrackingConfig
        {
            public bool LearnerStartedGame { get; set; }
            public bool LearnerSuspendedGame { get; set; }
            public bool LearnerExitedGame { get; set; }
            public bool LearnerCompletedOnboarding { get; set; }
            public bool LearnerTrackingConsentChanged { get; set; }
            public bool LearnerStartedGrade { get; set; }
            public bool LearnerUnlockedLesson { get; set; }
            public bool LearnerStartedLesson { get; set; }
            public bool LearnerCompletedLesson { get; set; }
            public bool LearnerStartedBubble { get; set; }
            public bool LearnerCompletedBubble { get; set; }
            public bool LearnerExitedBubble { get; set; }
            public bool LearnerAnsweredInteraction { get; set; }
            public bool LearnerAnsweredInteractionAdditionalAnalyticsData { get; set; }
        }
    }

    /// <summary>
    /// A config value stored encrypted; Value holds the decrypted text.
    /// </summary>
    public class EncryptedProperty
    {
        public string Value { get; set; }
    }
}
