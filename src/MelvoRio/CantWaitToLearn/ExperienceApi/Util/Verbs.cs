/*
 * Defines the "unlocked" verb id, resolved under verbs/ against ExperienceApiConfig.BASE_URI when
 * the class is first used.
 */
using MelvoRio.CantWaitToLearn.ExperienceApi.Model;

namespace MelvoRio.CantWaitToLearn.ExperienceApi.Util
{
    public class Verbs
    {
        public static readonly string URI_PATH = "verbs";

        public static readonly string UNLOCKED = new System.Uri(ExperienceApiConfig.BASE_URI, 
            $"{Verbs.URI_PATH}/unlocked").ToString();
    }
}
