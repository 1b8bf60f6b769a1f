/*
 * Hosts the onboarding screens as children of a grid layout, exposes its buttons and inputs
 * through read-only properties, and slides between screens with DOTween. InitializeScreens must
 * run before any navigation: it captures the active grid children in order, sizes each cell to the
 * display, freezes the layout and hides all but the first. GotoScreen, with the by-name and
 * relative variants built on it, tracks the current index in screen and reports screens entering
 * and leaving on EnterScreenRx and ExitScreenRx. Age keypad presses arrive on OnAgeDigitPressRx as
 * button indices.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Polyglot;
using TMPro;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.BuildPipeline;
using MelvoRio.CantWaitToLearn.Generic;
using MelvoRio.CantWaitToLearn.Interactions.Shared.Feedback;
using MelvoRio.CantWaitToLearn.Interactions.Shared.View;
using MelvoRio.CantWaitToLearn.RemoteContent;
using MelvoRio.CantWaitToLearn.Video;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Onboarding
{
    public class OnboardingView : MonoBehaviour
    {
        [Inject]
        private VideoPlayerView videoPlayerView;
        public ISubject<bool> OnStepAnimationEndedRX = new Subject<bool>();

        // Screen Management
        private List<GameObject> screens = new List<GameObject>();
        public Action OnTapBackButton;
        public ISubject<int> OnButtonGradePressRx = new Subject<int>();
        /// <summary>
        /// Emits the array index in ageDigitButtons of the pressed age keypad button.
        /// </summary>
        public ISubject<int> OnAgeDigitPressRx = new Subject<int>();
        /// <summary>
        /// Emits a screen's GameObject name when its entry tween actually starts, after any delay.
        /// </summary>
        public ISubject<string> EnterScreenRx = new Subject<string>();
        /// <summary>
        /// Emits a screen's GameObject name as soon as its exit begins.
        /// </summary>
        public ISubject<string> ExitScreenRx = new Subject<string>();

        [SerializeField]
        public GridLayoutGroup gridLayoutGroup;

        [SerializeField]
        private Button backButton;

        [SerializeField]
        private Image shadeBackground;

        [SerializeField]
        private Color selectedGradeColour;

        [SerializeField]
        private Color textDefaultColour;

        [Header("InputPanel")]
        [SerializeField]
        private ButtonView addNameButton;

        [SerializeField]
        private ButtonView addGradeButton;

        [SerializeField]
        private TMP_InputField nameInputField;

        [SerializeField]
        private GameObject nameErrorMessage;

        [Header("InputGrade")]
        [SerializeField]
        private AccountCreationGradeSelectionView accountCreationGradeSelectionView;

        [Header("UserConsentPrompt")]
        [SerializeField]
        private ButtonView collectDataButton;

        [SerializeField]
        private ButtonView dontCollectDataButton;

        [Header("AgePanel")]
        [SerializeField]
        private Button[] ageDigitButtons;

        [SerializeField]
        private SingleDigitAnswerSlot[] ageDisplayTexts;

        [SerializeField]
        private Button ageBackspaceButton;

        [SerializeField]
        private Button ageConfirmButton;

        [SerializeField]
        public ButtonPosNegFeedback ageDisplayTextsPanelScr;

        [SerializeField]
        private Button ageSkip;

        [Header("GenderPanel")]
        [SerializeField]
        private Button genderFemale;

        [SerializeField]
        private Button genderMale;

        [SerializeField]
        private TMP_InputField genderOther;

        [SerializeField]
        private Button genderConfirm;

        [SerializeField]
        private Button genderSkip;

        [Header("HandoffPanel")]
        [SerializeField]
        private Button handOffConfirm;

        [SerializeField]
        private Button handOffBack;

        [SerializeField]
        private LocalizedTextMeshProUGUI handOffInstructionText;

        [Header("AvatarSelection")]
        [SerializeField]
        private Button confirmAvatar;

        [Header("Virtual Teacher")]
        [SerializeField]
        private GameObject virtualTeacherIntroView;

        [SerializeField]
        private ExerciseCharacterView virtualTeacher;

        [Header("Download Panel")] 
        [SerializeField]
        private GameObject downloadConfirmationPanel;

        [SerializeField]
        private Button downloadBackButton;

        [SerializeField] 
        private Button downloadStartButton;

        [SerializeField] 
        private LocalizedTextMeshProUGUI downloadInfoText;
        
        [Inject]
        private AvatarSelectionView avatarSelectionView;
        
        [Inject]
        private FeatureFlags featureFlags;

        /// <summary>
        /// Index into screens of the screen last targeted by GotoScreen; it starts at 0, matching
        /// the first screen InitializeScreens leaves visible.
        /// </summary>
        private int screen;
        private string playerName;

        public GameObject GridLayoutGroupGO
        {
            get
            {
                return gridLayoutGroup.gameObject;
            }
        }

        public Button BackButton
        {
            get
            {
                return backButton;
            }
        }

        public ButtonView AddNameButton
        {
            get
            {
                return addNameButton;
            }
        }

        public GameObject NameErrorMessage
        {
            get
            {
                return nameErrorMessage;
            }
        }

        public CanvasGroup NameErrorMessageCanvasGroup
        {
            get
            {
                return NameErrorMessage.GetComponent<CanvasGroup>();
            }
        }

        public LocalizedTextMeshProUGUI LocalizedTextErrorMessage
        {
            get
            {
                return NameErrorMessage.GetComponent<LocalizedTextMeshProUGUI>();
            }
        }

        public ButtonView CollectDataButton
        {
            get
            {
                return collectDataButton;
            }
        }

        public ButtonView DontCollectDataButton
        {
            get
            {
                return dontCollectDataButton;
            }
        }

        public Button AgeConfirmButton
        {
            get
            {
                return ageConfirmButton;
            }
        }

        public Button AgeBackspaceButton
        {
            get
            {
                return ageBackspaceButton;
            }
        }

        public Button AgeSkip
        {
            get
            {
                return ageSkip;
            }
        }

        public Button GenderSkip
        {
            get
            {
                return genderSkip;
            }
        }

        public Button GenderFemale
        {
            get
            {
                return genderFemale;
            }
        }

        public Button GenderMale
        {
            get
            {
                return genderMale;
            }
        }

        public TMP_InputField GenderOther
        {
            get
            {
                return genderOther;
            }
        }

        public Button GenderConfirm
        {
            get
            {
                return genderConfirm;
            }
        }

        public Button HandOffConfirm
        {
            get
            {
                return handOffConfirm;
            }
        }

        public Button AvatarConfirm
        {
            get
            {
                return confirmAvatar;
            }
        }

        public Button HandOffBack
        {
            get
            {
                return handOffBack;
            }
        }

        public TMP_InputField NameInputField
        {
            get
            {
                return nameInputField;
            }
        }

        public ButtonView AddeGradeButton
        {
            get
            {
                return addGradeButton;
            }
        }

        public VideoPlayerView VideoPlayerView
        {
            get
            {
                return videoPlayerView;
            }
        }

        public AccountCreationGradeSelectionView AccountCreationGradeSelectionView
        {
            get
            {
                return accountCreationGradeSelectionView;
            }
        }

        public Color SelectedGradeColour
        {
            get
            {
                return selectedGradeColour;
            }
        }

        public Color TextDefaultColour
        {
            get
            {
                return textDefaultColour;
            }
        }

        public GameObject VirtualTeacherIntroView
        {
            get
            {
                return virtualTeacherIntroView;
            }
        }

        public ExerciseCharacterView VirtualTeacher
        {
            get
            {
                return virtualTeacher;
            }
        }

        public Image ShadeBackground
        {
            get
            {
                return shadeBackground;
            }
        }

        public Button DownloadBackButton
        {
            get
            {
                return downloadBackButton;
            }
        }

        public Button DownloadStartButton
        {
            get
            {
                return downloadStartButton;
            }
        }

        public string PlayerName
        {
            set
            {
                playerName = value;
            }
        }

        public void InitializeScreens(IEnumerable<IProgrammeRemoteContentStatus> programmeStatuses)
        {
            // Runs only once: later calls keep the first screen list and do not rebuild the grade
            // options either.
            if (screens.Count > 0) return;
            
            // Enumerating a Transform yields only direct children in sibling order, which fixes
            // each screen's index; children inactive at this point get no index and can never be
            // navigated to.
            foreach(Transform t in GridLayoutGroupGO.transform)
            {
                if(t != GridLayoutGroupGO.transform && t.gameObject.activeInHierarchy)
                {
                    screens.Add(t.gameObject);
                }
            }
            // Each cell covers the whole display in the grid's local units, screen pixels divided
            // by world scale: a 1920x1080 display with lossyScale.x of 2 gives 960x540 cells. The
            // x scale is used for both axes.
            gridLayoutGroup.cellSize = new Vector2(Screen.width / GridLayoutGroupGO.transform.lossyScale.x, Screen.height / GridLayoutGroupGO.transform.lossyScale.x);
            // Lays the grid out immediately so every screen gets its position, then disables the
            // grid so it stops repositioning children while their x positions are tweened.
            LayoutRebuilder.ForceRebuildLayoutImmediate(gridLayoutGroup.GetComponent<RectTransform>());
            gridLayoutGroup.enabled = false;

            // All screens are hidden, then only the first is shown, with no tween.
            foreach(GameObject g in screens)
            {
                g.SetActive(false);
            }
            // Throws if no active child was captured, since the list is then empty.
            screens[0].SetActive(true);
            // Grade options are built from the same programme statuses passed in here.
            accountCreationGradeSelectionView.InitializeGradesForProgrammes(programmeStatuses);
        }

        private void Start()
        {
            videoPlayerView.Init();
            InitAgeKeypadButtons();
            // Names are capped at 20 characters.
            nameInputField.characterLimit = 20;
            // force name input to use default keyboard (esp on mobile) and
            // not use language specific keyboards
            nameInputField.contentType = TMP_InputField.ContentType.Standard;
        }

        private void InitAgeKeypadButtons()
        {
            for (int i = 0; i < ageDigitButtons.Length; i++)
            {
                // Copy of the loop variable so each closure keeps its own index; a for-loop
                // variable is shared across iterations, so capturing i would make all ten of ten
                // buttons report 10.
                int index = i;
                // OnPointerClickAsObservable attaches a click trigger to the button; AddTo
                // disposes the subscription when this view is destroyed.
                ageDigitButtons[i].OnPointerClickAsObservable().Subscribe(x =>
                {
                    OnAgeDigitPressRx.OnNext(index);

                }).AddTo(this);
            }
        }

        /// <summary>
        /// Used to transition on-screen to a certain screen
        /// </summary>
        public void GotoScreen(int screenTarget = 1, bool instant = false)
        {
            Debug.Log($"Go To Screen {screenTarget}");
            // The outgoing index is saved before the field is overwritten; the entry callback
            // later reads the field itself, not a copy.
            int prevScreen = screen;
            screen = screenTarget;
            // Timings derive from 0.5 s: exit slide 0.5 s, exit fade 0.325 s, entry slide 0.425 s
            // and entry fade about 0.276 s. Screens slide in from x = 500 and out to x = -500.
            float tweenDuration = 0.5f;
            int screenSlideOffsetX = 500;

            // Entry tween: From with true places the screen at its start value right away, then
            // moves it to x = 0; with fromSide false start and end are both 0, so only the fade
            // from alpha 0 plays.
            Action<GameObject, float, bool> screenEnterTween = (screenGO, delay, fromSide) =>
            {
                CanvasGroup cg = screenGO.GetComponent<CanvasGroup>();
                screenGO.transform
                    .DOLocalMoveX(0, tweenDuration * 0.85f)
                    .From(fromSide ? screenSlideOffsetX : 0, true)
                    .SetEase(Ease.OutQuad)
                    .SetDelay(delay)
                    .OnStart(() =>
                    {
                        // OnStart fires only after the delay, so the screen is activated and
                        // announced when its tween really begins.
                        screenGO.SetActive(true);
                        // Reads screens[screen] at that moment, so if another GotoScreen ran
                        // during the delay, the event names the newer target rather than this
                        // screen.
                        EnterScreenRx.OnNext(screens[screen].name);
                    });

                cg.DOFade(1, tweenDuration * 0.65f * 0.85f)
                    .From(0, true)
                    .SetEase(Ease.OutQuad)
                    .SetDelay(delay);
            };
            // Exit tween: ExitScreenRx fires at once, the fade ends at 0.325 s and deactivates the
            // screen, before the slide to -500 finishes at 0.5 s.
            Action<GameObject> screenExitTween = (screenGO) =>
            {
                ExitScreenRx.OnNext(screenGO.name);
                screenGO.transform
                    .DOLocalMoveX(-screenSlideOffsetX, tweenDuration)
                    .SetEase(Ease.InSine);

                screenGO.GetComponent<CanvasGroup>().DOFade(0, tweenDuration * 0.65f)
                    .SetEase(Ease.InQuad)
                    .OnComplete(() => { screenGO.SetActive(false); });
            };

            // Target 0 plays only an entry with no delay; no exit tween runs for the previous
            // screen.
            if (screen == 0)
                screenEnterTween(screens[screen], 0f, !instant);
            else
            {
                if (prevScreen != -1)
                    screenExitTween(screens[prevScreen]);
                // Otherwise the entry waits 0.4 s, by which point the outgoing fade (0.325 s) is
                // done; instant mode drops both the delay and the slide, leaving only the fade.
                screenEnterTween(screens[screen], instant ? 0 : 0.4f, !instant);
            }

            // In instant mode the outgoing screen's movement and fade are jumped to their end
            // values in the same call.
            if(instant && prevScreen != -1)
            {
                GameObject currentScreen = screens[prevScreen];
                currentScreen.transform.DOComplete();
                currentScreen.GetComponent<CanvasGroup>().DOComplete();
            }
        }

        /// <summary>
        /// Name-based overload; forwards unchanged to GotoScreenByName.
        /// </summary>
        public void GotoScreen(string name, bool instant = false)
        {
            GotoScreenByName(name, instant);
        }

        /// <summary>
        /// Linear search for the first screen whose GameObject name matches; an unknown name does
        /// nothing. The local screen is separate from the field, which changes only inside
        /// GotoScreen.
        /// </summary>
        public void GotoScreenByName(string name, bool instant = false)
        {
            int screen = -1;
            for (int i = 0; i < screens.Count; i++)
            {
                if (screens[i].name == name)
                {
                    screen = i;
                    break;
                }
            }

            if (screen != -1)
            {
                GotoScreen(screen, instant);
            }
        }

        /// <summary>
        /// Relative move: from screen 2, NextScreen() goes to 3 and NextScreen(-1) to 1. A result
        /// outside the list throws when GotoScreen indexes screens.
        /// </summary>
        public void NextScreen(int next = 1, bool instant = false)
        {
            GotoScreen(screen + next, instant);
        }

        public void SetPlayerName(string name)
        {
            playerName = name;
            // Fills the handoff instruction's localisation parameter with the name, besides
            // storing it.
            handOffInstructionText.SetParameters(new object[] { name });
        }

        public void SetAgeSelectionDisplay(int index, string num)
        {
            // index selects which digit slot of the age display to set and must lie within
            // ageDisplayTexts.
            ageDisplayTexts[index].Set(num);
        }

        /// <summary>
        /// Blacks out the shade, shows the player, and starts playback only after loading finishes.
        /// Being async void, it cannot be awaited, and exceptions from Load or Play do not reach
        /// the caller.
        /// </summary>
        public async void LaunchVideo(string videoPath)
        {
            shadeBackground.color = Color.black;

            videoPlayerView.gameObject.SetActive(true);

            await videoPlayerView.Load(videoPath);

            await videoPlayerView.Play();
        }

        public void ShowDownloadConfirmation(bool show)
        {
            downloadConfirmationPanel.SetActive(show);
        }

        public void UpdateDownloadSize(long size)
        {
            // The size is inserted as its raw number, with no unit conversion.
            downloadInfoText.SetParameters(new object[] { size.ToString() });
        }
    }
}
