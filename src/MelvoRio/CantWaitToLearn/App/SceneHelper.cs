/*
 * Holds the scene names as string constants, so every reference to a scene uses one shared
 * spelling. Several member names differ from their values, and the value is the name that counts.
 */
namespace MelvoRio.CantWaitToLearn.App
{
    //All external scenes used by the app, add their name here
    public static class SceneHelper
    {
        public const string Splash = "Splash";
        public const string Startup = "Startup";
        public const string Celebration = "Celebration";

        public const string ChooseContext = "ChooseContext";
        public const string ClassroomLogin = "ClassroomLogin";
        public const string ClassroomOnboarding = "ClassroomOnboarding";
        public const string ClassroomSelection = "ClassroomSelection";
        public const string TeacherScreen = "TeacherScreen";
        public const string ContextInformation = "ContextInformation";
        public const string Programme = "Programme";
        public const string Onboarding = "Onboarding";

        public const string GameworldMath = "GameworldMath";
        public const string GameworldReading = "GameworldReading";
        /// <summary>
        /// The member is called OrderedExercise, but its value is the scene name Exercise; matching
        /// by value needs Exercise.
        /// </summary>
        public const string OrderedExercise = "Exercise";

        public const string InteractionHotspot = "Hotspot";
        public const string InteractionQuiz = "Quiz";
        public const string InteractionDragAndDrop = "DragAndDrop";
        public const string InteractionNumberInput = "NumberInput";

        public const string SampleInteraction = "SampleInteraction";
        public const string Mg1000aInteraction = "Mg1000aInteraction";

        public const string ARMiniGame = "ARMinigame";

        /// <summary>
        /// LessonsPanel holds the value GamesPerBuilding, the same name as the
        /// Scenes.GamesPerBuilding namespace, and AccountsPanel holds Accounts.
        /// </summary>
        public const string LessonsPanel = "GamesPerBuilding";
        public const string AccountsPanel = "Accounts";
        public const string CaregiverMenu = "CaregiverMenu";
    }
}
