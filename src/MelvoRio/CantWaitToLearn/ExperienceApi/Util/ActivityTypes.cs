/*
 * Builds activity type ids as System.Uri objects rather than strings. Each is resolved under
 * activity-types/ against ExperienceApiConfig.BASE_URI once, when the class is first used.
 */
using MelvoRio.CantWaitToLearn.ExperienceApi.Model;

using System;

namespace MelvoRio.CantWaitToLearn.ExperienceApi.Util
{
    public class ActivityTypes
    {
        /// <summary>
        /// Must stay above the fields that use it, because static initializers run in textual
        /// order. If it came after them it would still be null, each path would start with a slash,
        /// and the result would resolve from the host root.
        /// </summary>
        public static readonly string URI_PATH = "activity-types";
        
        public static Uri ONBOARDING = new Uri(ExperienceApiConfig.BASE_URI,
            $"{ActivityTypes.URI_PATH}/onboarding");
        
        public static Uri DATA_COLLECTION_PROMPT = new Uri(ExperienceApiConfig.BASE_URI,
            $"{ActivityTypes.URI_PATH}/data-collection-prompt");
        
        public static Uri GRADE = new Uri(ExperienceApiConfig.BASE_URI,
            $"{ActivityTypes.URI_PATH}/grade");

        public static Uri BUILDING = new Uri(ExperienceApiConfig.BASE_URI,
            $"{ActivityTypes.URI_PATH}/building");

        public static Uri LESSON = new Uri(ExperienceApiConfig.BASE_URI,
            $"{ActivityTypes.URI_PATH}/lesson");
        
        public static Uri EXERCISE = new Uri(ExperienceApiConfig.BASE_URI,
            $"{ActivityTypes.URI_PATH}/exercise");
    }

}
