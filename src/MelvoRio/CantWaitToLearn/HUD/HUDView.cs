/*
 * Drives the visible parts of the HUD and exposes its buttons for other code to subscribe to.
 * Start records where each settings menu item sits under the layout group, then disables the group
 * so ShowGameworldSettings can tween items back to those recorded heights and fade them through
 * their CanvasGroup. The diploma button has two phases. ShowDiplomaButton lifts it to a centred,
 * pulsing display behind an interaction blocker with rotating rays. ReturnDiplomaButton puts it
 * back in the bottom navigation and plays the same jump animation as the next-grade button, which
 * kills the pulse.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Zenject;
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Gameworld;
using MelvoRio.CantWaitToLearn.Audio;

namespace MelvoRio.CantWaitToLearn.HUD
{
    public class HUDView : MonoBehaviour
    {
        [Header("TopNav")]
        public GameObject Stars;

        /// <summary>
        /// Upward distance, in local units, of the first jump in AnimatedButton before the bounce
        /// down to the resting height.
        /// </summary>
        [SerializeField]
        private float diplomaHeight = 560f;

        [SerializeField]
        private TMP_Text starsCountText;
        [SerializeField]
        private TMP_Text gradeIndicator;
        [SerializeField]
        private Button caregiverLockBackButton;
        [SerializeField]
        private Button userDashboardBackButton;
        [SerializeField]
        private Image changeGradeHomeImage;
        [SerializeField]
        private Image changeGradeProfileImage;
        [SerializeField]
        private GameObject bottomNavigationContainer;

        [Header("Settings")]
        [SerializeField]
        private Button settingsButton;
        [SerializeField]
        private Button caregiverButton;
        [SerializeField]
        private Button mapButton;
        [SerializeField]
        private Button audioButton;
        [SerializeField]
        private Button switchAccountButton;
        [SerializeField]
        private Button switchProgrammeButton;
        [SerializeField]
        private Button closeSettingsButton;
        [SerializeField]
        private GameObject settingsContainer;
        [SerializeField]
        private TextMeshProUGUI usernameText;

        [Header("BottomNav")]
        [SerializeField]
        private Button emailFlowButton;
        [SerializeField]
        private Button diplomaButton;
        [SerializeField]
        private RectTransform diplomaRect;
        [SerializeField]
        private Button nextGradeButton;
        [SerializeField]
        private GameObject interactionBlocker;
        [SerializeField]
        private Sprite[] mathsGradeSprites;
        [SerializeField]
        private Sprite[] readingGradeSprites;

        [SerializeField]
        private RectTransform raysRect;

        [SerializeField]
        private Vector3 squishedScale = new Vector3(0.5f, 0.5f, 1f);

        [SerializeField]
        private Vector3 expandedScale = new Vector3(1.2f, 1.2f, 1f);

        [SerializeField]
        private float expandDuration = 0.5f;

        [SerializeField]
        private float squishDuration = 0.5f;

        [SerializeField]
        private float resetScaleDuration = 0.5f;

        [SerializeField]
        private ParticleSystem particles;

        [SerializeField]
        private int grade;

        [SerializeField]
        private float diplomaJumpUpDuration = 0.5f;

        [SerializeField]
        private float diplomaJumpDownDuration = 0.5f;

        [SerializeField]
        private float diplomaButtonFlyInDuration = 0.5f;

        [SerializeField]
        private Vector3 diplomaButtonFlyInScale = new Vector3(1.5f, 1.5f, 1f);

        [SerializeField]
        private Vector3 diplomaButtonFloatScale = new Vector3(1.1f, 1.1f, 1f);

        [SerializeField]
        private float diplomaButtonBounceDuration = 0.5f;

        [SerializeField]
        private GameObject gameWorldCanvas;

        /// <summary>
        /// Holds the settings children captured in Start. itemStartPosY holds each child's world Y
        /// at the same index, so both lists must stay in step.
        /// </summary>
        [HideInInspector]
        private List<GameObject> menuItems = new List<GameObject>();

        [HideInInspector]
        private List<float> itemStartPosY = new List<float>();

        /// <summary>
        /// ToggleGameworldSettings flips this value, and every ShowGameworldSettings call
        /// overwrites it at the end.
        /// </summary>
        [HideInInspector]
        private bool showingMenu = false;

        /// <summary>
        /// Looping scale tween created in ShowDiplomaButton. AnimatedButton kills it so it stops
        /// scaling the diploma.
        /// </summary>
        [HideInInspector]
        private Sequence pulsatingSequence;

        [Inject] private AvatarImageProvider avatarImageProvider;
        [Inject] protected AudioController audioController;

        public Button SettingsButton => settingsButton;
        public Button EmailFlowButton => emailFlowButton;
        public Button DiplomaButton => diplomaButton;
        public Button NextGradeButton => nextGradeButton;
        public Button MapButton => mapButton;
        public Button CaregiverLockBackButton => caregiverLockBackButton;
        public Button AudioButton => audioButton;
        public Button SwitchAccountButton => switchAccountButton;
        public Button SwitchProgrammeButton => switchProgrammeButton;
        public Button CaregiverButton => caregiverButton;
        public Button UserDashboardBackButton => userDashboardBackButton;
        public Button CloseSettingsButton => closeSettingsButton;
        public Image ChangeGradeProfileImage => changeGradeProfileImage;
        public Image ChangeGradeHomeImage => changeGradeHomeImage;
        public TMP_Text StarsCountText => starsCountText;
        public GameObject Settings => settingsContainer;
        public TMP_Text GradeIndicator => gradeIndicator;
        public GameObject GameMap => gameWorldCanvas;

        private void Start()
        {
            // Stays hidden until ShowDiplomaButton or ReturnDiplomaButton activates it.
            diplomaButton.gameObject.SetActive(false);

            //Add items to list and move items to initial position
            foreach (Transform child in settingsContainer.transform)
            {
                if (child != settingsContainer.transform)
                {
                    // Only children active when Start runs become menu items; inactive children
                    // are never animated.
                    if (child.gameObject.activeSelf)
                    {
                        menuItems.Add(child.gameObject);
                    }
                }
            }

            //Activate container
            settingsContainer.SetActive(true);

            //Force layout Rebuild to get layout group position
            LayoutRebuilder.ForceRebuildLayoutImmediate(settingsContainer.GetComponent<RectTransform>());

            //Item position and deactivate item
            foreach (GameObject item in menuItems)
            {
                // The layout was rebuilt just above, so these world Y values reflect the layout
                // group's arrangement rather than stale positions.
                itemStartPosY.Add(item.transform.position.y);
                // Items start hidden. ShowGameworldSettings reactivates them before tweening.
                item.SetActive(false);
            }

            //Deactivate, use LayoutGroup in editor
            settingsContainer.GetComponent<VerticalLayoutGroup>().enabled = false;

            //Deactivate settings container
            settingsContainer.SetActive(false);
            // A duration of 0 completes the hide tweens at once. Every item ends faded out, 10
            // units above its recorded Y, and deactivated.
            ShowGameworldSettings(false, 0f);

            SetInteractionBlockerEnabled(false);
        }

        public void ToggleGameworldSettings()
        {
            ShowGameworldSettings(!showingMenu);
        }

        /// <summary>
        /// Staggers items by 0.1 s, so they appear in hierarchy order and vanish in reverse. With 3
        /// items, showing delays them 0, 0.1 and 0.2 s; hiding delays them 0.2, 0.1 and 0 s. Shown
        /// items slide to their recorded Y, and hidden items slide 10 units above it and are
        /// deactivated when the tween ends. The container is activated on show but never
        /// deactivated here.
        /// </summary>
        public void ShowGameworldSettings(bool show, float t = 0.4f)
        {
            if (show)
            {
                settingsContainer.SetActive(true);
            }

            int offsetY = show ? 0 : 10;
            float delayBetweenFade = 0.1f;

            for (int i = 0; i < menuItems.Count; i++)
            {
                GameObject menuItem = menuItems[i];
                // Finishing any earlier fade and move tweens first stops rapid toggles from
                // stacking animations on the same item.
                menuItem.GetComponent<CanvasGroup>().DOKill(true);
                menuItem.transform.DOComplete();
                // Activated even when hiding so the fade and move can play; the OnComplete below
                // deactivates it afterwards.
                menuItem.SetActive(true);

                //Calculate item sibling index by hierarchy position
                float delay = (show ? i : (menuItems.Count - 1) - i) * delayBetweenFade;

                //Fade in/out
                menuItem.GetComponent<CanvasGroup>().DOFade(show ? 1 : 0, t).SetEase(show ? Ease.OutQuad : Ease.OutQuint).SetDelay(delay);

                //Move item in Y Axis.
                menuItem.transform.DOMoveY(itemStartPosY[i] + offsetY, t).SetDelay(delay).SetEase(show ? Ease.OutBack : Ease.OutQuint, 4.2f).OnComplete(
                () =>
                {
                    //Deactivate Menu Items
                    if (!show)
                    {
                        menuItem.SetActive(false);
                    }
                });

                // With zero duration the tweens are forced to finish now, callbacks included, so
                // each item reaches its final state in the same frame.
                if (t == 0)
                {
                    menuItem.GetComponent<CanvasGroup>().DOComplete(true);
                    menuItem.transform.DOComplete(true);
                }
            }

            closeSettingsButton.gameObject.SetActive(show);
            showingMenu = show;
        }

        public void SetUsernameText(string text)
        {
            usernameText.text = text;
        }

        /// <summary>
        /// If the provider returns no sprite, the profile image keeps its current sprite.
        /// </summary>
        public void SetProfileAvatar(string avatarId)
        {
            var sprite = avatarImageProvider.GetAvatarSpriteById(avatarId);

            if (sprite != null)
            {
                ChangeGradeProfileImage.sprite = sprite;
            }
        }

        /// <summary>
        /// Uses the maths sprites only for the exact label ua-uk-math and the reading sprites for
        /// any other label. Grade 1 shows sprite 0. A grade of 0 or below, or one not below the
        /// array length, leaves the button's current sprite unchanged.
        /// </summary>
        public void ShowNextGradeButton(string programmeLabel, int currentGrade)
        {
            Sprite[] gradeSprites = programmeLabel == "ua-uk-math" ? mathsGradeSprites : readingGradeSprites;
            RectTransform rect = nextGradeButton.GetComponent<RectTransform>();

            Image image = nextGradeButton.GetComponent<Image>();
            Debug.Log("Programme label: " + programmeLabel);
            //set grade
            if (currentGrade > 0 && currentGrade < gradeSprites.Length)
            {
                image.sprite = gradeSprites[currentGrade - 1];
            }
            nextGradeButton.gameObject.SetActive(true);
            AnimatedButton(rect);
        }

        /// <summary>
        /// Drops the button to -280 on anchored Y, jumps it up by diplomaHeight, then bounces it
        /// down to local Y equal to half its height plus 60; a 200-high rect rests at 160. In
        /// parallel, the scale goes from squishedScale up to expandedScale, back to squishedScale,
        /// then to its entry scale.
        /// </summary>
        private void AnimatedButton(RectTransform rect)
        {
            // Stops the diploma's looping pulse so it cannot keep overriding the scale tweens
            // started below.
            pulsatingSequence?.Kill();

            float offsetScreen = -280f;
            float targetheightPosition = rect.rect.height * 0.5f + 60f;

            rect.gameObject.SetActive(false);
            // Read before the scale is set to squishedScale, so the last squish step restores the
            // scale the button had on entry.
            var startScale = rect.localScale;

            rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, offsetScreen);
            rect.gameObject.SetActive(true);

            rect.localScale = squishedScale;

            audioController.PlayOneShot(AudioIds.Pop2);

            Sequence jumpUpSequence = DOTween.Sequence();
            jumpUpSequence.Append(rect.DOLocalMoveY(rect.localPosition.y + diplomaHeight, diplomaJumpUpDuration).SetEase(Ease.OutQuad))
                        .Append(rect.DOLocalMoveY(targetheightPosition, diplomaJumpDownDuration).SetEase(Ease.OutBounce));

            Sequence squishSequence = DOTween.Sequence();
            squishSequence.Append(rect.DOScale(expandedScale, expandDuration).SetEase(Ease.InOutQuad))
                   .Append(rect.DOScale(squishedScale, squishDuration))
                   .Append(rect.DOScale(startScale, resetScaleDuration));

            jumpUpSequence.Play();
            squishSequence.Play();
        }

        /// <summary>
        /// Reparents the diploma one level up, keeping its world position, and turns the blocker
        /// and rays on. The diploma grows from zero to diplomaButtonFlyInScale with a punch, and
        /// only then pulses between that scale and 1.2 times it. The rays fade in, start the
        /// particles once fully visible, and rotate.
        /// </summary>
        public void ShowDiplomaButton()
        {
            SetInteractionBlockerEnabled(true);

            raysRect.gameObject.SetActive(true);
            var parent = diplomaButton.gameObject.transform.parent;

            //Moving above other canvas not protected
            diplomaButton.gameObject.transform.SetParent(parent.parent.transform, true);
            CanvasGroup canvasGroupRays = raysRect.gameObject.GetComponent<CanvasGroup>();

            diplomaButton.gameObject.SetActive(true);

            // Centre anchors with zero offset place it in the middle of the new parent; zero scale
            // is the starting point of the fly-in.
            diplomaRect.localScale = Vector3.zero;
            diplomaRect.anchorMin = new Vector2(0.5f, 0.5f);
            diplomaRect.anchorMax = new Vector2(0.5f, 0.5f);
            diplomaRect.anchoredPosition = Vector2.zero;

            audioController.PlayOneShot(AudioIds.Trumpet);

            // Built paused and looping forever with Yoyo, so it swings between the two scales; the
            // fly-in below starts it.
            pulsatingSequence = DOTween.Sequence()
                                        .Append(diplomaRect.DOScale(diplomaButtonFlyInScale * 1.2f, 0.5f).SetEase(Ease.InOutSine))
                                        .Append(diplomaRect.DOScale(diplomaButtonFlyInScale, 0.5f).SetEase(Ease.InOutSine))
                                        .SetLoops(-1, LoopType.Yoyo);
            pulsatingSequence.Pause();

            DOTween.Sequence()
                .Append(diplomaRect.DOScale(diplomaButtonFlyInScale, diplomaButtonFlyInDuration).SetEase(Ease.InQuad))
                .Append(diplomaRect.DOPunchScale(diplomaButtonFlyInScale, diplomaButtonBounceDuration, 5, 0.5f).SetEase(Ease.InOutSine))
             .OnComplete(() =>
             {
                 //Prevent the sequence that started the pulsation from interrupting other animations, like claim diploma.
                 pulsatingSequence.Play();
             });

            DOTween.Sequence().Append(canvasGroupRays.DOFade(1f, diplomaButtonFlyInDuration))
                .AppendCallback(() =>
                {
                    particles.Play();
                });
            RotateRayContainer();
        }

        /// <summary>
        /// The rays are switched together with the blocker, so disabling the blocker also hides the
        /// rays of a diploma display.
        /// </summary>
        public void SetInteractionBlockerEnabled(bool enable = false)
        {
            interactionBlocker.SetActive(enable);
            raysRect.gameObject.SetActive(enable);
        }

        /// <summary>
        /// One full turn every 15 seconds at constant speed, repeated with no end. FastBeyond360
        /// makes it rotate the whole 360 degrees instead of the shortest path to an equal angle.
        /// </summary>
        private void RotateRayContainer()
        {
            Vector3 rotationAngle = new Vector3(0, 0, 360);
            raysRect.DORotate(rotationAngle, 15, RotateMode.FastBeyond360).SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart);
        }

        /// <summary>
        /// Undoes ShowDiplomaButton. The rays are hidden and the button goes back under the bottom
        /// navigation at normal scale with bottom-left anchors. It then replays the jump animation,
        /// which also kills the pulse.
        /// </summary>
        public void ReturnDiplomaButton()
        {
            raysRect.gameObject.SetActive(false);
            diplomaButton.gameObject.SetActive(false);
            //Returning diploma to initial parent.
            diplomaButton.gameObject.transform.SetParent(bottomNavigationContainer.transform, true);

            diplomaRect.localScale = Vector3.one;
            //Set anchors on bottom left
            diplomaRect.anchorMin = Vector2.zero;
            diplomaRect.anchorMax = Vector2.zero;

            // The diploma sits at x 470 when the container holds any other child and at x 140 when
            // it is alone. The Y of 140 is replaced by AnimatedButton's start position.
            float diploma_pos_x = diplomaRect.transform.parent.childCount > 1 ? 470f : 140f;
            diplomaRect.anchoredPosition = new Vector3(diploma_pos_x, 140f, 1f);

            diplomaButton.gameObject.SetActive(true);
            AnimatedButton(diplomaRect);
        }

    }
}
