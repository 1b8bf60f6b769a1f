/*
 * Turns a remote ProgrammeConfig into the Programme model. Most fields are copied one to one, but
 * fonts become FontReference objects with a default chosen from them.
 */
using System.Linq;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Programme.Model;
using static MelvoRio.CantWaitToLearn.RemoteConfiguration.CWTLRemoteConfig;

namespace MelvoRio.CantWaitToLearn.Programme.Util
{
    public static class ProgrammeMapper
    {
        public static Model.Programme ProgrammeFromConfig(ProgrammeConfig programmeConfig)
        {
            // A null Fonts list stays null rather than becoming empty, and the default-font lookup
            // below also yields null in that case.
            var fonts = programmeConfig.Fonts?.Select(FontConfigToFontReference).ToList();
            var defaultFontConfig = programmeConfig.Fonts?.FirstOrDefault(f => f.IsDefault);
            // The default is the first font marked IsDefault, or else the first font. For fonts A
            // and B with neither marked, A is used. With no fonts at all, DefaultFont is a
            // reference whose Id and FontAsset are null, not null itself.
            var defaultFont = FontConfigToFontReference(defaultFontConfig);

            if (defaultFontConfig == null && fonts?.Count > 0)
            {
                defaultFont = fonts[0];
            }
                
            return new Model.Programme
            {
                Id = programmeConfig.Id,
                Label = programmeConfig.Label,
                Course = programmeConfig.Course,
                Gameworld = programmeConfig.Gameworld,
                OnboardingVideo = programmeConfig.OnboardingVideo,
                RemoteContentHostAddress = programmeConfig.RemoteContentHostAddress,
                RemoteContentStreamingHostAddress = programmeConfig.RemoteContentStreamingHostAddress,
                UserProgressDataPostfix = programmeConfig.UserProgressDataPostfix,
                Fonts = fonts,
                DefaultFont = defaultFont,
                Colors = programmeConfig.Colors,
                MoreInfoUrl = programmeConfig.MoreInfoUrl,
                PrivacyPolicyUrl = programmeConfig.PrivacyPolicyUrl,
                ExperienceApiConfig = programmeConfig.ExperienceApiConfig
            };
        }

        /// <summary>
        /// Accepts null, and then returns a reference with null Id and FontAsset instead of
        /// throwing.
        /// </summary>
        public static FontReference FontConfigToFontReference(FontConfig fontConfig)
        {
            return new FontReference
            {
                Id = fontConfig?.Id,
                FontAsset = fontConfig?.FontAsset
            };
        }
    }
}
