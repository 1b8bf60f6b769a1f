/*
 * Builds the PlayerPrefs key for a programme's saved progress by joining a shared prefix and the
 * programme's postfix with an underscore.
 */
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.Utils;

namespace MelvoRio.CantWaitToLearn.User.Utils
{
    public static class UserDataPlayerPrefUtils
    {
        public static string GetPlayerProgressPlayerPrefKeyForProgramme(Programme.Model.Programme programme)
        {
            // A null programme gives an empty postfix, so the key ends in the underscore.
            return $"{PlayerPrefStrings.PlayerProgress}_{programme?.UserProgressDataPostfix}";
        }
    }
}
