/*
 * A ScriptableObject asset, edited in the inspector, that exposes retry settings and debug
 * switches through IExperienceApiConfig, plus a static home page for agent accounts.
 */
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.ExperienceApi.Model
{
    [CreateAssetMenu(fileName = "ExperienceApiConfig", menuName = "ExperienceApi/Config")]
    public class ExperienceApiConfig : ScriptableObject, IExperienceApiConfig
    {
        /// <summary>
        /// Home page set on every agent account the service creates.
        /// </summary>
        public static readonly System.Uri ACCOUNT_HOME_PAGE = new System.Uri("https://learning-org.example/app/");
        public static readonly System.Uri BASE_URI = new System.Uri("https://learning-org.example/app/schema/1.0/");

        #region REQUEST SETTINGS
        /// <summary>
        /// Counts total send attempts per request, not extra tries; 0 makes the service persist a
        /// request without sending it.
        /// </summary>
        public int RetryTimes => retryTimes;

        /// <summary>
        /// Milliseconds waited after each failed attempt.
        /// </summary>
        public int RetryInterval => retryInterval;

        [Header("REQUEST SETTINGS")]
        [Header("Amount of request retries")]
        [SerializeField]
        protected int retryTimes = 3;
        [Header("Time between retries in milliseconds")]
        [SerializeField]
        protected int retryInterval = 1000; // In milliseconds
        #endregion

        #region DEBUG SETTINGS
        [Header("DEBUG SETTINGS")]
        [SerializeField]
        private string debugApiEndpoint = "";

        public string DebugApiEndpoint
        {
            // Trimmed on read so stray whitespace from the inspector never reaches the endpoint;
            // the stored field keeps it.
            get => debugApiEndpoint.Trim();
            set => debugApiEndpoint = value;
        }

        [SerializeField]
        private bool overrideApiEndpoint;

        /// <summary>
        /// When true, the service's app endpoint becomes DebugApiEndpoint instead of the remote
        /// one.
        /// </summary>
        public bool OverrideApiEndpoint
        {
            get => overrideApiEndpoint;
            set => overrideApiEndpoint = value;
        }

        [Tooltip("Enabling this will track all statements instead of only the ones configured in the remote app config.")]
        [SerializeField]
        private bool overrideStatementTrackingConfig;
        public bool OverrideStatementTrackingConfig
        {
            get => overrideStatementTrackingConfig;
            set => overrideStatementTrackingConfig = value;
        }

        [Tooltip("Enabling this will track the programme id in the extensions of all statements. This is mainly used for testing as normally you want to separate programme data through using separate stores.")]
        [SerializeField]
        private bool trackProgrammeIdInExtensions;
        /// <summary>
        /// Read when statements are decorated; adds the current programme id to their extensions.
        /// </summary>
        public bool TrackProgrammeIdInExtensions
        {
            get => trackProgrammeIdInExtensions;
            set => trackProgrammeIdInExtensions = value;
        }
        #endregion
    }
}
