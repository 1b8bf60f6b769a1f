// The engine's build settings and scene contents for the headless run: which installers the project
// context runs, and which installers and scene objects each scene holds. The host and the tests use it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace CantWaitToLearn.Host
{
    /// <summary>
    /// Turns the project's installers and each scene's contents, given as type names, into types
    /// from the game's assembly and stores the resolved lists in ContextTable; SceneData.Apply then
    /// runs once both tables are set. Program calls Apply before the engine loop starts and before
    /// the first scene loads. Every name goes through Find, which builds its name-to-type cache on
    /// the first call. A name with no matching type is logged and dropped, so its scene keeps its
    /// other types in their listed order. Interaction adds the attempt and interaction-progression
    /// systems after an interaction scene's own installers.
    /// </summary>
    public static class GameTables
    {
        /// <summary>The project context's installers: what every scene injects.</summary>
        public static readonly string[] ProjectInstallers =
        {
            "GlobalEventDispatcherInstaller", "AppBoilerplateInstaller", "FeatureFlagsInstaller",
            "RemoteConfigurationInstaller", "RemoteContentInstaller", "AzureServiceInstaller", "AudioInstaller",
            "AudioBankConfig", "FontsInstaller", "ColorBankInstaller", "ClassDataProviderInstaller", "GameContextInstaller",
            "GradesConfigInstaller", "GradeSelectionInstaller", "UserServiceInstaller", "ProgrammeProgressInstaller",
            "ProgrammeInstaller", "DownloadModeInstaller", "DownloadableContentInstaller", "RemoveContentInstaller",
            "ExerciseLaunchInstaller", "CelebrationInstaller", "ReadingContentInstaller", "PlaySessionInstaller",
            "NarrativeCutsceneInstaller", "AnalyticsInstaller", "ExperienceApiInstaller", "DebugToolsInstaller",
        };

        /// <summary>Scene name -> installers of its scene context and the scene's own objects.</summary>
        public static readonly Dictionary<string, string[]> Scenes = new Dictionary<string, string[]>
        {
            ["Splash"] = new[] { "SplashView" },
            ["Startup"] = new[] { "StartupInstaller", "AppSupportInstaller" },
            ["ChooseContext"] = new[] { "ChooseContextInstaller" },
            ["ContextInformation"] = new[] { "ContextInformationInstaller" },
            ["Accounts"] = new[] { "AccountsInstaller" },
            ["Onboarding"] = new[] { "OnboardingInstaller" },
            ["Programme"] = new[] { "ProgrammeSelectionInstaller" },
            ["CaregiverMenu"] = new[] { "CaregiverInstaller" },
            ["ClassroomLogin"] = new[] { "ClassroomLoginInstaller" },
            ["ClassroomSelection"] = new[] { "ClassroomSelectionInstaller" },
            ["ClassroomOnboarding"] = new[] { "ClassroomOnboardingInstaller" },
            ["TeacherScreen"] = new[] { "TeacherScreenInstaller" },
            ["GameworldMath"] = new[] { "GameworldMathInstaller", "GameworldInstaller", "OverworldInstaller", "HUDInstaller", "HUDView", "GameworldMathView" },
            ["GameworldReading"] = new[] { "GameworldReadingInstaller", "GameworldInstaller", "HUDInstaller", "HUDView", "GameworldReadingView" },
            ["GamesPerBuilding"] = new[] { "GamesPerBuildingInstaller", "GamesPerBuildingView", "PageSwiper", "RewardsCollectionsSystemView", "RewardShowcaseView", "VirtualTeacherOnboardingView", "ExerciseInteractionBlockView" },
            ["Celebration"] = new[] { "CelebrationSceneInstaller", "CelebrationView" },
            ["ContentChunkSample"] = new[] { "ContentChunksSampleInstaller", "ContentChunkSampleController" },
            ["Exercise"] = new[] { "ExerciseInstaller", "InteractionLaunchInstaller", "FeedbackSystemInstaller", "ExerciseProgressionSystemInstaller" },
            ["Quiz"] = Interaction("QuizInstaller"),
            ["DragAndDrop"] = Interaction("DragAndDropInstaller"),
            ["NumberInput"] = Interaction("NumberInputInstaller", "KeypadInstaller"),
            ["Hotspot"] = Interaction("HotspotInstaller"),
            ["HotspotAudioCue"] = Interaction("HotspotAudioCueInstaller"),
            ["SampleInteraction"] = Interaction("SampleInteractionInstaller"),
            ["WatchVideoInteraction"] = Interaction("WatchVideoInteractionInstaller"),
            ["MG1000a"] = Interaction("MG1000aInteractionInstaller"),
            ["MG1000b"] = Interaction("MG1000bInteractionInstaller"),
            ["MG1000c"] = Interaction("MG1000cInteractionInstaller"),
            ["MG11000Series"] = Interaction("EquationsInteractionInstaller", "KeypadInstaller"),
            ["MG15000"] = Interaction("MG15000InteractionInstaller", "KeypadInstaller"),
            ["MG15010"] = Interaction("MG15010InteractionInstaller", "KeypadInstaller"),
            ["MG15020"] = Interaction("MG15020InteractionInstaller", "KeypadInstaller"),
            ["MG15030"] = Interaction("MG15030InteractionInstaller", "KeypadInstaller"),
            ["MG16000"] = Interaction("MG16000InteractionInstaller"),
            ["MG22000Series"] = Interaction("InARowInteractionInstaller"),
            ["MG3000Series"] = Interaction("WordProblemInteractionInstaller", "KeypadInstaller"),
            ["MG3020"] = Interaction("WordProblemInteractionInstaller", "KeypadInstaller"),
            ["RMG31"] = Interaction("RMG31InteractionInstaller"),
            ["RMG35"] = Interaction("RMG35InteractionInstaller"),
            ["RMG40"] = Interaction("RMG40InteractionInstaller"),
            ["RMG440"] = Interaction("RMG440InteractionInstaller"),
            ["RMG460"] = Interaction("RMG460InteractionInstaller"),
            ["RMG591"] = Interaction("RMG591InteractionInstaller"),
            ["RMG600"] = Interaction("RMG600InteractionInstaller"),
            ["RMGBook"] = Interaction("RMGBookInteractionInstaller"),
            ["RMGSimpleSoundMatch"] = Interaction("SimpleSoundMatchInteractionInstaller"),
            ["RMGTypingInteraction"] = Interaction("TypingInteractionInstaller"),
        };

        /// <summary>
        /// Cache from simple type name to type. It stays null until the first Find call fills it,
        /// and it is then kept for the rest of the process.
        /// </summary>
        private static Dictionary<string, Type> typesByName;

        /// <summary>An interaction scene: its own installers and the systems every interaction holds.</summary>
        private static string[] Interaction(params string[] installers) => installers
            .Concat(new[] { "AttemptSystemInstaller", "InteractionProgressionSystemInstaller" })
            .ToArray();

        /// <summary>Puts the tables where the container and scene manager read them.</summary>
        public static void Apply()
        {
            // Keeps the listed order. An unresolved name becomes null and is filtered out, so the
            // run goes on without it: if "AzureServiceInstaller" were missing, the list would hold
            // 27 types instead of 28.
            ContextTable.ProjectInstallers = ProjectInstallers.Select(Find).Where(type => type != null).ToList();
            // Every scene key keeps its entry even if none of its names resolve; such a scene maps
            // to an empty list.
            ContextTable.Scenes = Scenes.ToDictionary(scene => scene.Key,
                scene => scene.Value.Select(Find).Where(type => type != null).ToList());
            SceneData.Apply();
        }

        private static Type Find(string name)
        {
            // Only the assembly that defines SceneHelper is searched. When two types share a
            // simple name, such as types from different namespaces, GroupBy keeps the first one
            // GetTypes returns, so a table entry can't choose between them.
            typesByName ??= typeof(MelvoRio.CantWaitToLearn.App.SceneHelper).Assembly.GetTypes()
                .GroupBy(type => type.Name).ToDictionary(group => group.Key, group => group.First());
            // The default string comparer is case-sensitive, so a name must match the type's
            // spelling exactly.
            if (typesByName.TryGetValue(name, out var type))
                return type;
            // A type whose file is not in the build yet (see the README) is left out of its scene.
            Debug.LogWarning($"[GameTables] No type named '{name}' in the game's assembly");
            // Null tells Apply's Where filter to leave this entry out.
            return null;
        }
    }
}
