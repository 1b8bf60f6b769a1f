/*
 * Builds activity id strings by resolving activities/<name> against ExperienceApiConfig.BASE_URI
 * once, when the class is first used.
 */
using MelvoRio.CantWaitToLearn.ExperienceApi.Model;

namespace MelvoRio.CantWaitToLearn.ExperienceApi.Util
{
    public class Activities
    {
        public static readonly string URI_PATH = "activities";
        
        /// <summary>
        /// Reads URI_PATH, which is already set only because static initializers run in textual
        /// order and URI_PATH is declared above.
        /// </summary>
        public static readonly string ROOT_ACTIVITY = new System.Uri(ExperienceApiConfig.BASE_URI, $"{Activities.URI_PATH}/cant-wait-to-learn-game").ToString();

        public static readonly string ONBOARDING =
            new System.Uri(ExperienceApiConfig.BASE_URI, $"{Activities.URI_PATH}/onboarding").ToString();
        
        public static readonly string DATA_COLLECTION =
            new System.Uri(ExperienceApiConfig.BASE_URI, $"{Activities.URI_PATH}/data-collection").ToString();
    }

}
