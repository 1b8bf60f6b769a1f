/*
 * Reports whether account setup is done: a logged-in guid, a chosen name and a non-zero grade are
 * all required.
 */
using MelvoRio.CantWaitToLearn.User.Models;

namespace MelvoRio.CantWaitToLearn.User.Utils
{
    public static class UserUtils
    {
        public static bool AccountCreationProcessFinished(UserProfileData userProfileData, UserProgressData userProgressData)
        {
            var isLoggedIn = userProfileData != null && userProfileData.PlayerGuid?.Value != null;
            var nameChosen = userProfileData?.PlayerName?.Value != null;
            // A grade value of 0 counts as not selected.
            var selectedGrade = userProgressData != null && userProgressData.PlayerGrade != null &&
                                userProgressData?.PlayerGrade?.Value != 0;

            return isLoggedIn && nameChosen && selectedGrade;
        }
    }
}
