// Scene data of the debug menu (its manager prefab and panels) and of the debug tools' prefabs (demo builds).
using System;
using System.Collections.Generic;
using System.Linq;
using MelvoRio.CantWaitToLearn.DebugTools;
using MelvoRio.CantWaitToLearn.DebugTools.LanguageDebug;
using MelvoRio.CantWaitToLearn.DebugTools.Network;
using MelvoRio.CantWaitToLearn.DebugTools.OpenExercise;
using MelvoRio.CantWaitToLearn.DebugTools.PlayerData;
using MelvoRio.CantWaitToLearn.DebugTools.PlaySession;
using MelvoRio.CantWaitToLearn.DebugTools.SaveGameSlots;
using MelvoRio.CantWaitToLearn.DebugTools.SetExerciseScore;
using MelvoRio.CantWaitToLearn.DebugTools.SetPlayerGroup;
using MelvoRio.CantWaitToLearn.Utils;
using Syvovo.DebugMenu;
using Syvovo.DebugMenu.DisplaySettings;
using Syvovo.DebugMenu.PlayerData;
using Syvovo.DebugMenu.Scenes;
using Syvovo.DebugMenu.TimeScale;
using Syvovo.InputUtils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Quadrant = Syvovo.InputUtils.ScreenTapPatternActivator.ScreenQuadrant;

namespace CantWaitToLearn.Host
{
    public static partial class SceneData
    {
        /// <summary>The tools' prefabs: each tool panel adds itself to the menu (the time scale panel too).</summary>
        private static readonly Type[] DebugTools =
        {
            typeof(CheatingMenu), typeof(CheckMissingFiles), typeof(CheckUnusedInteractionsDebugMenu), typeof(GoogleClassroomDebugTool),
            typeof(LanguageDebugMenu), typeof(NetworkConnectionDebugMenu), typeof(OpenCutsceneDebugMenu), typeof(OpenExerciseDebugMenu),
            typeof(OpenOverworldWithArgsDebugMenu), typeof(PlayerDataDebugTool), typeof(EndOfYearCelebrationDebugTool),
            typeof(ExperienceApiDebugTool), typeof(PlaySessionDebugMenu), typeof(SaveGameSlotsMenu), typeof(SetExerciseScoreDebugMenu),
            typeof(SetPlayerGroupDebugMenu), typeof(TimeScaleDebugMenu),
        };

        private static AbstractDebugMenuPanel PanelPrefab(Type type) => (AbstractDebugMenuPanel)Placeholders.MakePrefab(type, type.Name).GetComponent(type);

        /// <summary>A control's label: the text the code writes on it (or on each clone of a template).</summary>
        private static void Labelled<T>(Component template) where T : Component => Child<T>(template, "Label");

        private static void DebugMenu()
        {
            Holds<DebugToolsInstaller>(installer => Set(installer, "debugMenuPrefabs", DebugTools.Select(PanelPrefab).ToList()));

            // The manager's own panels; four corner taps in turn (clockwise from the top left) open the menu.
            Holds<DebugMenuManager>(manager =>
            {
                Set(manager, "availableDebugPanels", new[] { typeof(ScenesDebugMenu), typeof(PlayerDataDebugMenu), typeof(DisplaySettingsMenu) }
                    .Select(PanelPrefab).ToList());
                var activator = Child<ScreenTapPatternActivator>(manager, "TapPattern");
                activator.ActivationSequence = new[] { Quadrant.TopLeft, Quadrant.TopRight, Quadrant.BottomRight, Quadrant.BottomLeft }.ToList();
                activator.OnActivation.AddListener(() => manager.SetDebugMenuActive(true));
                Has<DebugMenuOpenConsole>(Child<Button>(manager, "OpenConsole"));
            });
            Holds<AbstractDebugMenuPanel>(panel => panel.MenuName = panel.GetType().Name);

            // Each scene of the build, by its name.
            Holds<ScenesDebugMenu>(panel =>
            {
                Field<ScenesDebugConfig>(panel, "scenesConfig").ScenesDebugConfiguration = GameTables.Scenes.Keys
                    .Select(scene => new ScenesDebugConfig.SceneConfig { SceneID = scene, SceneTitle = scene }).ToList();
                Labelled<Text>(Field<Button>(panel, "sceneButtonSource"));
            });
            // The game's stored settings; the read and clear buttons.
            Holds<PlayerDataDebugMenu>(panel =>
            {
                panel.DataEntries = Enum.GetNames(typeof(PlayerPrefStrings)).Select(key => new PlayerDataDebugMenu.DataEntry { Key = key })
                    .Concat(Enum.GetNames(typeof(PlayerPrefBools)).Select(key => new PlayerDataDebugMenu.DataEntry { Key = key, Type = PlayerDataDebugMenu.DataTypes.Int }))
                    .ToList();
                Child<Button>(panel, "Read").onClick.AddListener(panel.ReadGameData);
                Child<Button>(panel, "Clear").onClick.AddListener(panel.ClearGameData);
            });
            // The resolution slider is in percent.
            Holds<DisplaySettingsMenu>(panel => Field<Slider>(panel, "resolutionFactorSlider").maxValue = 100);
            Holds<TimeScaleDebugMenu>(panel => Labelled<Text>(Field<Button>(panel, "animationButtonSource")));

            Holds<OpenOverworldWithArgsDebugMenu>(panel => Has<OpenOverworldWithArgsTool>(panel));
            // The result lists keep their template, which they know by its name.
            Holds<CheckUnusedInteractionsDebugMenu>(panel => Field<TMP_Text>(panel, "textTemplate").name = "Template Text");
            Holds<CheckMissingFiles>(panel => Field<TMP_Text>(panel, "textTemplate").name = "Template Text");
            Holds<OpenExerciseDebugMenu>(panel => Labelled<TextMeshProUGUI>(Field<Button>(panel, "exerciseButtonTemplate")));
            Holds<OpenCutsceneDebugMenu>(panel => Labelled<TextMeshProUGUI>(Field<Button>(panel, "exerciseButtonTemplate")));
            // The player groups 1-3.
            Holds<SetPlayerGroupDebugMenu>(panel => Field<TMP_Dropdown>(panel, "dropdown").options =
                Enumerable.Range(1, 3).Select(group => new TMP_Dropdown.OptionData("Group " + group)).ToList());
            // One save slot and its load button.
            Holds<SaveGameSlotsMenu>(panel =>
            {
                Field<List<SaveSlotButtonConfig>>(panel, "saveSlotButtons").Add(new SaveSlotButtonConfig { button = Child<Button>(panel, "Save1"), slotNumber = 1 });
                Field<List<LoadSlotButtonConfig>>(panel, "loadSlotButtons").Add(new LoadSlotButtonConfig { button = Child<Button>(panel, "Load1"), slotNumber = 1 });
            });
        }
    }
}
