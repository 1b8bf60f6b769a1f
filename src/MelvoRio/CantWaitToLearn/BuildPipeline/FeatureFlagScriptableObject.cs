/*
 * Defines a Unity asset type that holds the app's feature flags and Google OAuth settings as
 * private serialized fields, each exposed through a matching read-only property. Every field
 * except the Google API base address carries an attribute that names an environment variable. That
 * attribute only records the name and does not read the variable. An instance gets its values from
 * the asset as saved in the editor, or from the field initializers when it is created in code
 * without an asset. A private nested class holds the variable names again as string constants.
 */
using System;
using Syvovo.Stage;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace MelvoRio.CantWaitToLearn.BuildPipeline
{
    /// <summary>
    /// Limited to fields, and to one use per field, so each tagged field maps to exactly one
    /// variable name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class DefaultsToEnvironmentVariableAttribute : Attribute
    {
        /// <summary>
        /// Name of the environment variable tied to the field. It is set once by the constructor
        /// and cannot change afterwards.
        /// </summary>
        public string EnvironmentVariableName { get; }

        /// <summary>
        /// Stores the name exactly as given. Null or empty values are not checked and are stored
        /// unchanged.
        /// </summary>
        public DefaultsToEnvironmentVariableAttribute(string name)
        {
            EnvironmentVariableName = name;
        }
    }
    
    /// <summary>
    /// A ScriptableObject so it can be saved as an asset and loaded through Resources. The public
    /// surface has getters only, so code holding an instance has no member for changing a flag at
    /// run time.
    /// </summary>
    public sealed class FeatureFlags : ScriptableObject
    {
        /// <summary>
        /// Starts as an empty string, so an instance created in code returns empty rather than
        /// null.
        /// </summary>
        [SerializeField] 
        [DefaultsToEnvironmentVariable("FEATURE_FLAG_STRING")] 
        private string stringExample = "";
        
        [SerializeField] 
        [DefaultsToEnvironmentVariable("FEATURE_FLAG_BOOL")] 
        private bool boolExample;
        
        /// <summary>
        /// Together with the double below, this has a non-zero initializer, so an instance created
        /// in code reports 12 and 12.4 rather than zero.
        /// </summary>
        [SerializeField] 
        [DefaultsToEnvironmentVariable("FEATURE_FLAG_INT")] 
        private int intExample = 12;
        
        [SerializeField] 
        [DefaultsToEnvironmentVariable("FEATURE_FLAG_DOUBLE")] 
        private double doubleExample = 12.4;

        [SerializeField]
        [DefaultsToEnvironmentVariable("FEATURE_FLAG_UNLOCK_ALL_GAMES")]
        private bool unlockAllGames = false;

        [SerializeField]
        [DefaultsToEnvironmentVariable("FEATURE_FLAG_SHOW_LESSON_ID_IN_LESSON_LABELS")]
        private bool showLessonIdInLessonLabels = false;

        [SerializeField]
        [DefaultsToEnvironmentVariable("FEATURE_FLAG_ENABLE_BUBBLE_LABELS")]
        private bool enableBubbleLabels = false;
        
        [SerializeField]
        [DefaultsToEnvironmentVariable("FEATURE_FLAG_ENABLE_VIDEO_STALLING_DETECTION")]
        private bool enableVideoStallingDetection = false;

        /// <summary>
        /// One of three flags that start enabled, along with Google Classroom integration and quick
        /// play. An instance built without an asset therefore has these on and every other bool
        /// flag off.
        /// </summary>
        [SerializeField]
        [DefaultsToEnvironmentVariable("FEATURE_FLAG_PLACEMENT_FEATURE")]
        private bool enablePlacementFeature = true;

        [SerializeField]
        [DefaultsToEnvironmentVariable("FEATURE_FLAG_ENABLE_GOOGLE_CLASSROOM_INTEGRATION")]
        private bool enableGoogleClassroomIntegration = true;

        
        [SerializeField]
        [DefaultsToEnvironmentVariable("FEATURE_FLAG_DEBUG_GOOGLE_CLASSROOM_INTERACTION")]
        private bool debugGoogleClassroomInteraction = false;


        [SerializeField]
        [DefaultsToEnvironmentVariable("GOOGLE_OAUTH_CLIENT_ID")]
        private string googleOauthClientId = "YOUR_GOOGLE_OAUTH_CLIENT_ID";

        [SerializeField]
        [DefaultsToEnvironmentVariable("GOOGLE_OAUTH_CLIENT_SECRET")]
        private string googleOauthClientSecret = "YOUR_GOOGLE_OAUTH_CLIENT_SECRET";

        [SerializeField]
        [DefaultsToEnvironmentVariable("GOOGLE_OAUTH_REDIRECT_URI")]
        private string googleOauthRedirectUri = "http://127.0.0.1:2985";

        /// <summary>
        /// Base address of the Google APIs; empty means Google's own endpoints.
        /// </summary>
        [SerializeField]
        private string googleApiBaseUrl = "";
        
        [SerializeField]
        [DefaultsToEnvironmentVariable("FEATURE_FLAG_CHECK_FOR_SAVEGAME_DESYNCS")]
        private bool checkForSavegameDesyncs = false;

        [SerializeField]
        [DefaultsToEnvironmentVariable("FEATURE_FLAG_ENABLE_QUICK_PLAY")]
        private bool enableQuickPlay = true;

        /// <summary>
        /// Each property returns its backing field directly, with no lookup or conversion.
        /// </summary>
        public string StringExample => stringExample;
        public bool BoolExample => boolExample;
        public int IntExample => intExample;
        public double DoubleExample => doubleExample;
        public bool UnlockAllGames => unlockAllGames;
        public bool ShowLessonIdInLessonLabels => showLessonIdInLessonLabels;
        public bool EnableBubbleLabels => enableBubbleLabels;
        public bool EnableVideoStallingDetection => enableVideoStallingDetection;
        public bool EnablePlacementFeature => enablePlacementFeature;
        public bool EnableGoogleClassroomIntegration => enableGoogleClassroomIntegration;
        public bool DebugGoogleClassroomInteraction => debugGoogleClassroomInteraction;
        public string GoogleOauthClientId => googleOauthClientId;
        public string GoogleOauthClientSecret => googleOauthClientSecret;
        public string GoogleOauthRedirectUri => googleOauthRedirectUri;
        public string GoogleApiBaseUrl => googleApiBaseUrl;
        public bool CheckForSavegameDesyncs => checkForSavegameDesyncs;
        public bool EnableQuickPlay => enableQuickPlay;

        /// <summary>
        /// The attribute arguments above are written as string literals rather than through these
        /// constants. Renaming a variable therefore means changing both the attribute and the
        /// constant.
        /// </summary>
        private static class EnvironmentVariables
        {
            public const string FEATURE_FLAG_STRING = "FEATURE_FLAG_STRING";
            public const string FEATURE_FLAG_BOOL = "FEATURE_FLAG_BOOL";
            public const string FEATURE_FLAG_INT = "FEATURE_FLAG_INT";
            public const string FEATURE_FLAG_DOUBLE = "FEATURE_FLAG_DOUBLE";
            public const string FEATURE_FLAG_UNLOCK_ALL_GAMES = "FEATURE_FLAG_UNLOCK_ALL_GAMES";
            public const string FEATURE_FLAG_SHOW_LESSON_ID_IN_LESSON_LABELS = "FEATURE_FLAG_SHOW_LESSON_ID_IN_LESSON_LABELS";
            public const string FEATURE_FLAG_ENABLE_BUBBLE_LABELS = "FEATURE_FLAG_ENABLE_BUBBLE_LABELS";
            public const string FEATURE_FLAG_ENABLE_VIDEO_STALLING_DETECTION = "FEATURE_FLAG_ENABLE_VIDEO_STALLING_DETECTION";
            public const string FEATURE_FLAG_PLACEMENT_FEATURE = "FEATURE_FLAG_PLACEMENT_FEATURE";
            
            public const string FEATURE_FLAG_ENABLE_GOOGLE_CLASSROOM_INTEGRATION = "FEATURE_FLAG_ENABLE_GOOGLE_CLASSROOM_INTEGRATION";
            public const string FEATURE_FLAG_DEBUG_GOOGLE_CLASSROOM_INTERACTION = "FEATURE_FLAG_DEBUG_GOOGLE_CLASSROOM_INTERACTION";
            
            public const string FEATURE_FLAG_ENABLE_AVATAR_SELECTION = "FEATURE_FLAG_ENABLE_AVATAR_SELECTION";
            
            public const string GOOGLE_OAUTH_CLIENT_ID = "GOOGLE_OAUTH_CLIENT_ID";
            public const string GOOGLE_OAUTH_CLIENT_SECRET = "GOOGLE_OAUTH_CLIENT_SECRET";
            public const string GOOGLE_OAUTH_REDIRECT_URI = "GOOGLE_OAUTH_REDIRECT_URI";
            
            public const string FEATURE_FLAG_CHECK_FOR_SAVEGAME_DESYNCS = "FEATURE_FLAG_CHECK_FOR_SAVEGAME_DESYNCS";

            public const string FEATURE_FLAG_ENABLE_QUICK_PLAY = "FEATURE_FLAG_ENABLE_QUICK_PLAY";
        }
    }
}
