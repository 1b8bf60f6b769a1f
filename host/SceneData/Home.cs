// Scene data of every scene and of the home flow: the cutscene overlay, the audio bank, the caregiver lock, the
// choose-context, learning-context, accounts and onboarding screens, avatars, the download mode and download windows,
// the video player and the caregiver menu's dashboard.
using System;
using System.Linq;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Caregiver;
using MelvoRio.CantWaitToLearn.ChooseContext;
using MelvoRio.CantWaitToLearn.DownloadableContent;
using MelvoRio.CantWaitToLearn.DownloadMode;
using MelvoRio.CantWaitToLearn.Gameworld;
using MelvoRio.CantWaitToLearn.Generic;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.HUD;
using MelvoRio.CantWaitToLearn.Interactions.Shared.View;
using MelvoRio.CantWaitToLearn.NarrativeCutscene.View;
using MelvoRio.CantWaitToLearn.Onboarding;
using MelvoRio.CantWaitToLearn.Shared;
using MelvoRio.CantWaitToLearn.UserSelection;
using MelvoRio.CantWaitToLearn.Video;
using Polyglot;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace CantWaitToLearn.Host
{
    public static partial class SceneData
    {
        /// <summary>The onboarding's screens on its grid, in order (age and gender follow the consent).</summary>
        private static readonly string[] onboardingScreens =
        {
            "CaregiverLock", "NameView", "DataCollection", "AgeView", "GenderChoiceView", "GradePanel",
            "HandOffPrompt", "VideoPlayer", "AvatarView", "ProgrammeView", "VirtualTeacherIntroView",
        };

        private static void Home()
        {
            // The cutscene overlay is a canvas of its own, its default layout has a default page on each side and its
            // onboarding layout the onboarding page; each page fades as a group.
            Holds<NarrativeCutsceneView>(view =>
            {
                Has<Canvas>(view);
                Has<CanvasGroup>(view);
                var defaultLayout = Field<GameObject>(view, "defaultWrapper").transform;
                Set(view, "pageLeft", Child<DefaultCutscenePageView>(defaultLayout, "PageLeft"));
                Set(view, "pageRight", Child<DefaultCutscenePageView>(defaultLayout, "PageRight"));
                Set(view, "onboardingPage", Child<OnboardingCutscenePageView>(Field<GameObject>(view, "onboardingWrapper").transform, "OnboardingPage"));
            });
            Holds<BaseCutscenePageView>(page => Has<CanvasGroup>(page));

            // One bank holds a clip for each sound the game plays, effects and music.
            Holds<AudioBankConfig>(bank =>
            {
                Set(bank, "group", AudioBankConfig.AudioGroup.Sfx);
                Set(bank, "audioEntries", Enum.GetValues(typeof(AudioIds)).Cast<AudioIds>().Distinct()
                    .Select(id => new AudioBankConfig.AudioEntry { id = id, clips = new[] { AudioClip.Create(id.ToString(), 44100, 1, 44100, false) } })
                    .ToList());
            });

            // The lock sits on a canvas: a localized instruction, a button per shape and size, a toggle per tap of the
            // longest instruction.
            Holds<CaregiverLockView>(view =>
            {
                Has<Canvas>(view);
                Has<LocalizedTextMeshProUGUI>(view.instructionText);
                view.shapeButtons = (from ShapeType type in Enum.GetValues(typeof(ShapeType))
                                     from ShapeSize size in Enum.GetValues(typeof(ShapeSize))
                                     select ShapeOption(view, type, size)).ToList();
                view.shapeToggles = Enumerable.Range(0, 9).Select(i => Child<Toggle>(view, "Toggle" + i)).ToArray();
            });

            // The start screen's two buttons.
            Holds<ChooseContextView>(view =>
            {
                Child<Button>(view, "HomeButton").onClick.AddListener(view.NonSchoolButtonPressed);
                Child<Button>(view, "SchoolButton").onClick.AddListener(view.SchoolButtonPressed);
            });

            // The learning context: a canvas, its screens (the lock, the choice of context, the free text), the
            // options on the second, feedback on its buttons.
            Holds<ContextInformationView>(view =>
            {
                Has<Canvas>(view);
                var screens = new[] { "CaregiverLock", "Context", "MoreInfo" }.Select(name => GridScreen(view.GridLayoutGroupGO, name)).ToList();
                var list = Child<RadioButtonTextList>(screens[1].transform, "Options");
                foreach (var (context, key) in new[] { (LearningContext.HOME, "home"), (LearningContext.NON_FORMAL, "nonformal"),
                    (LearningContext.FORMAL, "formal"), (LearningContext.OTHER, "other") })
                {
                    var option = Option<ContextInformationRadioButton>(list, "context-information-option-" + key);
                    Set(option, "_learningContext", context);
                    view.RadioButtonTexts.Add(option);
                }
                Feedback(view.ConfirmButton1, view.ConfirmButton2, view.BackButton3);
            });

            // The profile picker: a canvas, the card prefab is a button with feedback.
            Holds<UserSelectionView>(view =>
            {
                Has<Canvas>(view);
                var card = Field<UserSelectCard>(view, "accountPrefab");
                Has<Button>(card);
                Feedback(card, Field<Button>(view, "newAccountButton"), view.BackButton);
            });

            // The home onboarding: a canvas, its screens, feedback on its buttons; the last screen is tapped on.
            Holds<OnboardingView>(view =>
            {
                Has<Canvas>(view);
                var screens = onboardingScreens.Select(name => GridScreen(view.GridLayoutGroupGO, name)).ToList();
                Set(view, "virtualTeacherIntroView", screens.Last());
                Has<Button>(screens.Last());
                Feedback(view.NameInputField, view.CollectDataButton, view.DontCollectDataButton, view.AddeGradeButton,
                    view.HandOffConfirm, view.HandOffBack, view.GenderConfirm);
                // The name's error message fades in with its localized text.
                Has<CanvasGroup>(view.NameErrorMessage);
                Has<LocalizedTextMeshProUGUI>(view.NameErrorMessage);
                // The age keypad's digits 0-9 and the four digits it shows.
                Set(view, "ageDigitButtons", Enumerable.Range(0, 10).Select(digit => Child<Button>(view, "AgeDigit" + digit)).ToArray());
                Set(view, "ageDisplayTexts", Enumerable.Range(0, 4).Select(i => Has<Image>(Child<SingleDigitAnswerSlot>(view, "AgeSlot" + i))
                    .GetComponent<SingleDigitAnswerSlot>()).ToArray());
                // The gender buttons sit in a row, each an image with its label first.
                var genders = Child<HorizontalLayoutGroup>(view, "Genders");
                foreach (var gender in new[] { view.GenderFemale, view.GenderMale })
                {
                    gender.transform.SetParent(genders.transform, false);
                    LabelledImage(gender);
                }
            });

            // In the onboarding the avatar picker's confirm is the onboarding's avatar confirm: one tap saves and moves on.
            Holds<AvatarSelectionView>(picker =>
            {
                var onboarding = Object.FindObjectsOfType<OnboardingView>(true).FirstOrDefault(v => v.gameObject.scene == picker.gameObject.scene);
                if (onboarding != null) Set(onboarding, "confirmAvatar", Field<ButtonView>(picker, "confirmButton").Button);
            });

            // The avatars the project holds; their ids are the sprites' names.
            Holds<AvatarImageProvider>(provider => Set(provider, "avatarSprites", new[] { "fox", "owl", "bear", "cat" }.Select(name =>
            {
                var sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
                sprite.name = name;
                return sprite;
            }).ToList()));

            // The download mode window: an option per mode in one list.
            Holds<DownloadModeView>(view =>
            {
                var list = Child<RadioButtonTextList>(view, "Options");
                Set(view, "radioButtons", new[] { (DownloadMode.Offline, "offline"), (DownloadMode.StreamingWifiOnly, "wifi"),
                    (DownloadMode.StreamingWifiAndCellular, "wifi-and-cellular") }.Select(mode =>
                {
                    var option = Option<DownloadModeRadioButton>(list, "download-mode-" + mode.Item2);
                    Set(option, "downloadMode", mode.Item1);
                    return option;
                }).ToList());
            });

            // The download window's minigame: the player's sheep and the flock it jumps after.
            Holds<DownloadableContentView>(view =>
            {
                var flock = Field<RectTransform>(view, "sheepsContainer");
                for (var i = 0; i < 2; i++)
                    Child<RectTransform>(flock, "Sheep" + i);
            });

            // The video's back button fades as a group.
            Holds<VideoPlayerView>(view => Has<CanvasGroup>(view.backButton));

            // A button view's button shows its sprite on its own image.
            Holds<ButtonView>(view =>
            {
                var button = Field<Button>(view, "button") ?? Has<Button>(view);
                Set(view, "button", button);
                button.image = Has<Image>(button);
            });

            // The caregiver menu holds the learner's dashboard, inactive until an account's edit button shows it.
            Holds<CaregiverMenuView>(menu =>
            {
                var dashboard = Child<RectTransform>(menu, "UserDashboard").gameObject;
                dashboard.SetActive(false);
                Has<UserDashboardView>(dashboard);
            });

            // The learner's dashboard: the programme buttons are images with a label, a button per grade.
            Holds<UserDashboardView>(view =>
            {
                foreach (var name in new[] { "mathButton", "readingButton" })
                    LabelledImage(Field<Button>(view, name));
                Set(view, "gradeButtons", Enumerable.Range(1, 4).Select(grade => Child<GradeButton>(view, "Grade" + grade)).ToArray());
            });

            // The HUD's settings menu is laid out by its layout group in the editor.
            Holds<HUDView>(hud => Has<VerticalLayoutGroup>(hud.Settings));
        }

        /// <summary>A screen of a view's grid: it fades as a group.</summary>
        private static GameObject GridScreen(GameObject grid, string name) => Child<CanvasGroup>(grid.transform, name).gameObject;

        private static ShapeButton ShapeOption(CaregiverLockView view, ShapeType type, ShapeSize size)
        {
            var button = Child<Button>(view, $"{size}{type}");
            var shape = button.gameObject.AddComponent<ShapeButton>();
            shape.button = button;
            shape.shapeType = (int)type;
            shape.shapeSize = (int)size;
            shape.shape = new Shape(type, size);
            Placeholders.Fill(shape);
            return shape;
        }

        /// <summary>An option of a radio list: a button with its mark, localized label and background.</summary>
        private static T Option<T>(Component list, string key) where T : RadioButtonText
        {
            var option = Child<T>(list, key);
            Has<Button>(option);
            option.text.Key = key;
            return option;
        }

        /// <summary>A button drawn as an image, its label its first child.</summary>
        private static void LabelledImage(Button button)
        {
            Has<Image>(button);
            Child<TextMeshProUGUI>(button, "Label").transform.SetAsFirstSibling();
        }

        private static void Feedback(params Component[] buttons)
        {
            foreach (var button in buttons)
                Has<ButtonPosNegFeedback>(button);
        }
    }
}
