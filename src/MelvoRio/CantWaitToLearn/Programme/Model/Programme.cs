using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Content;
using static MelvoRio.CantWaitToLearn.RemoteConfiguration.CWTLRemoteConfig;

namespace MelvoRio.CantWaitToLearn.Programme.Model
{
    /// <summary>
    /// The configuration of a programme with all the resources it requires to run.
    /// </summary>
    public class Programme
    {
        /// <summary>
        /// The identifier of a programme. Must be a unique value.
        /// </summary>
        public string Id { get; set; }
        
        /// <summary>
        /// Human readable label that identifies the Project.
        /// </summary>
        public string Label { get; set; }
        
        /// <summary>
        /// The name of the course that this programme represents.
        /// </summary>
        public string Course { get; set; }
        
        /// <summary>
        /// The gameworld scene that will be loaded after the user has selected a Programme.
        /// </summary>
        public string Gameworld { get; set; }
        
        /// <summary>
        /// The URL to the hosting server where this programme's remote content resides that can be accessed without streaming.
        /// </summary>
        public string RemoteContentHostAddress { get; set; }

        /// <summary>
        /// The URL to the hosting server where this programme's remote content resides that can be accessed with streaming.
        /// </summary>
        public string RemoteContentStreamingHostAddress { get; set; }

        /// <summary>
        /// A postfix that's appended to the file name of manual progress overwrites that can be provided for the programme.
        /// </summary>
        public string UserProgressDataPostfix { get; set; }

        /// <summary>
        /// A hook to the video that's shown immediately after a player logs in.
        /// </summary>
        public VideoReference OnboardingVideo { get; set; }
        
        /// <summary>
        /// A list of fonts that are applied to UI screens depending on the current active programme.
        /// </summary>
        public List<FontReference> Fonts { get; set; }
        
        /// <summary>
        /// A list of colors to apply depending on the current active programme.
        /// </summary>
        public List<ColorReference> Colors { get; set; }

        /// <summary>
        /// The default selected font to apply to the UI screens, if not overridden.
        /// </summary>
        public FontReference DefaultFont { get; set; }

        /// <summary>
        /// Optional url for more info button
        /// </summary>
        public string MoreInfoUrl { get; set; }

        /// <summary>
        /// Optional url for privacy policy button
        /// </summary>
        public string PrivacyPolicyUrl { get; set; }

        /// <summary>
        /// Copied straight from the config by the mapper; it can be null when the remote
        /// configuration gives none.
        /// </summary>
        public RemoteExperienceApiStoreConfig ExperienceApiConfig { get; set; }
    }
}
