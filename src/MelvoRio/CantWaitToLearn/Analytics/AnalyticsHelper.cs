/*
 * Gathers the analytics keys in one static class: user property names, event names, and, in the
 * nested Screens class, screen names. Callers read these constants instead of typing literals, so
 * each key is spelled in one place for every sender.
 */
namespace MelvoRio.CantWaitToLearn.Analytics
{
    /// <summary>
    /// Holds only const strings, which the compiler copies into each place they are used, so a
    /// changed value reaches only callers that are rebuilt.
    /// </summary>
    public static class AnalyticsHelper
    {
        #region User properties

        public const string AppStageUserProperty = "app_stage";
        public const string AppReleaseUserProperty = "app_release";
        public const string AppVersionUserProperty = "app_version";

        /// <summary>
        /// The member speaks of total score but sends the key no_of_stars. Renaming the member
        /// leaves the sent key as it is, while changing the string starts a new key apart from the
        /// data already sent.
        /// </summary>
        public const string TotalScoreUserProperty = "no_of_stars";

        public const string ExerciseCompletedUserProperty = "exercises_cleared";
        public const string NeighborhoodsCompletedUserProperty = "neighborhoods_cleared";

        #endregion User properties

        #region Events

        public const string ExerciseStartedEvent = "exercise_started";
        public const string ExerciseEndedEvent = "exercise_ended";
        public const string QuestionAnsweredEvent = "question_answered";
        public const string ParentRegisteredEvent = "parent_registered";
        public const string BonusMissionStartedEvent = "bonus_mission_started";
        public const string BonusMissionCompletedEvent = "bonus_mission_completed";
        public const string ArMissionStartedEvent = "ar_mission_started";
        public const string ArMissionEndedEvent = "ar_mission_ended";

        #endregion Events

        #region Screen names

        /// <summary>
        /// These screen names are separate from the SceneHelper scene names and do not always match
        /// them. For example, ARMiniGame here is spelled ARMinigame there, and OrderedExercise
        /// there has the value Exercise.
        /// </summary>
        public static class Screens
        {
            public const string Startup = "Startup";
            public const string Onboarding = "Onboarding";
            public const string ConfigureName = "ConfigureName";
            public const string ConfigureGroup = "ConfigureGroup";
            public const string Overworld = "Overworld";
            public const string Neighborhood = "Neighborhood";

            public const string RegisterPopup = "RegisterPopup";
            public const string RegisterGetParent = "RegisterGetParent";
            public const string RegisterWelcome = "RegisterWelcome";
            public const string RegisterInfo = "RegisterInfo";
            public const string RegisterEmail = "RegisterEmail";
            public const string RegisterPreferences = "RegisterPreferences";
            public const string RegisterChildResume = "RegisterChildResume";
            public const string RegisterChildComplete = "RegisterChildComplete";

            public const string OrderedExercise = "OrderedExercise";
            public const string BossExercise = "BossExercise";
            public const string BonusExercise = "BonusExercise";
            public const string ARMiniGame = "ARMiniGame";
        }

        #endregion Screen names
    }
}
