/*
 * Builds the scrollable gameworld for the user's current grade. It loads four background layers,
 * creates one segment per building on the draggable panel, then adds one page dot per panel child
 * and starts the page swiper. Initialize runs these steps in that order, and the dots depend on it
 * because they are counted from the children CreateSegments adds. Dot clicks are forwarded to the
 * swiper, and HideDots and ShowDots slide the dots down and back up with tweens.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Syvovo.ScreenTransition;
using MelvoRio.CantWaitToLearn.App;
using MelvoRio.CantWaitToLearn.Upgrades;
using MelvoRio.CantWaitToLearn.User.Services;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Shared;
using System;
using MelvoRio.CantWaitToLearn.Scenes.GamesPerBuilding;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Score;

namespace MelvoRio.CantWaitToLearn.Gameworld
{
    public class GameworldView : MonoBehaviour
    {
        #region Fields
        
        /// <summary>
        /// Original y of the dot row, captured on the first HideDots call; 0 means it has not been
        /// captured yet.
        /// </summary>
        private float dotContentOrigY;

        public List<GameworldSegmentView> SegmentViews { get; } = new List<GameworldSegmentView>();
        [SerializeField] protected GameworldSegmentView SegmentPrefab;
        [SerializeField] protected RectTransform draggablePanel;
        [SerializeField] protected RectTransform backgroundPanel;
        [SerializeField] protected RectTransform gameworldBackground;
        [SerializeField] private DotView pageDot;
        [SerializeField] private RectTransform dotContent;
        [SerializeField] public GameObject zoomContent;
        /// <summary>
        /// Dot transforms in panel-child order, so index i belongs to page i; the list is only ever
        /// appended to.
        /// </summary>
        private List<Transform> dots = new List<Transform>();
        
        [SerializeField] private BackgroundRepeater backgroundRepeater;
        [SerializeField] private GameObject skyBackground;
        [SerializeField] private GameObject backgroundBackground;
        [SerializeField] private GameObject cloudBackground;
        [SerializeField] private GameObject foregroundBackground;

        [Inject(Id = "MinorUpgradeButton")] protected UpgradeButtonGiftPulse minorUpgradePresent;
		public Button minorUpgradePresentButton => minorUpgradePresent.button;
        [Inject(Id = "MajorUpgradeButton")] protected UpgradeButtonGiftPulse majorUpgradePresent;
		public Button majorUpgradePresentButton => majorUpgradePresent.button;
        public GameObject minorUpgradePresentGO => minorUpgradePresent.gameObject;
        public GameObject majorUpgradePresentGO => majorUpgradePresent.gameObject;

        [Inject] protected IScoreService scoreService;
        [Inject] protected IUserService userService;
        [Inject] public IPageSwiper swiper;
        [Inject(Id = LoaderInstances.GlobalLoader)] protected FadeLoaderView globalLoaderView;
        [Inject] private AudioController audioController;
        [Inject] private DiContainer container;
        [Inject] private GradeBackgroundsImageProvider backgroundsImageProvider;

        [Inject] protected IUpgradeInfoProvider upgradeInfoProvider;
        [Inject] protected GradeDataProvider gradeDataProvider;
        #endregion

        #region MonoBehaviour

        public virtual async UniTask Initialize()
        {
            Grade gradeDataConfig = userService.CurrentGradeConfig;

            // Each step is awaited so every segment exists before the dots are counted.
            await CreateBackgroundsAsync(gradeDataConfig);
            await CreateSegments(gradeDataConfig);
            InitDotsAndSwiper();
        }

        public async UniTask CreateBackgroundsAsync(Grade gradeConfig)
        {
            GradeBackgrounds gradeBackgrounds = gradeConfig.GradeBackgrounds;

            // All four locations must be present: FirstOrDefault gives null when one is missing,
            // and the ImageReference read below would then throw.
            Background itemSkies = gradeBackgrounds.Backgrounds.FirstOrDefault(x => x.Location.Equals(BackgroundLocationType.Sky));
            Background itemBackgrounds = gradeBackgrounds.Backgrounds.FirstOrDefault(x => x.Location.Equals(BackgroundLocationType.Backgrounds));
            Background itemClouds = gradeBackgrounds.Backgrounds.FirstOrDefault(x => x.Location.Equals(BackgroundLocationType.Clouds));
            Background itemForegrounds = gradeBackgrounds.Backgrounds.FirstOrDefault(x => x.Location.Equals(BackgroundLocationType.Foregrounds));

            Image skyBackgroundImage = skyBackground.GetComponent<Image>();
            // Sprites load one after another, and each layer gets its sprite as soon as that load
            // finishes.
            Sprite img = await backgroundsImageProvider.GetItemImage(itemSkies.ImageReference);
            skyBackgroundImage.sprite = img;

            Image backgroundImage = backgroundBackground.GetComponent<Image>();
            img = await backgroundsImageProvider.GetItemImage(itemBackgrounds.ImageReference);
            backgroundImage.sprite = img;

            Image cloudImage = cloudBackground.GetComponent<Image>();
            img = await backgroundsImageProvider.GetItemImage(itemClouds.ImageReference);
            cloudImage.sprite = img;

            Image foregroundImage = foregroundBackground.GetComponent<Image>();
            img = await backgroundsImageProvider.GetItemImage(itemForegrounds.ImageReference);
            foregroundImage.sprite = img;

            RectTransform result = gameworldBackground;
            // Made first sibling so the background renders behind everything else under the same
            // parent.
            result.transform.SetAsFirstSibling();

            backgroundRepeater.Initialize();
            // Inactive parallax layers are included so they track the panel once enabled; each
            // layer uses draggablePanel as its reference.
            Parallax[] parallaxes = result.GetComponentsInChildren<Parallax>(includeInactive: true);
            foreach (Parallax parallax in parallaxes)
            {
                parallax.reference = draggablePanel;
            }
        }

        public async UniTask CreateSegments(Grade gradeConfig)
        {
            for (int i = 0; i < gradeConfig.Buildings.Count; i++)
            {
                // Segments are built in building order and each Initialize is awaited before the
                // next, so segment i matches building i and later dot i.
                GameObject go = container.InstantiatePrefab(SegmentPrefab, draggablePanel);
                SegmentViews.Add(go.GetComponent<GameworldSegmentView>());

                await SegmentViews[i].Initialize(i, gradeConfig.Buildings[i]);
            }

            // One extra locked segment is appended when any building lists a coming-soon lesson
            // reference; it takes the index after the last real building.
            bool containsComingSoon = gradeConfig.Buildings.SelectMany(building => building.LessonReferences).Any(lessonReference => lessonReference == "coming-soon");
            if (containsComingSoon)
            {
	            GameObject go = container.InstantiatePrefab(SegmentPrefab, draggablePanel);
	            SegmentViews.Add(go.GetComponent<GameworldSegmentView>());
				Building comingSoonBuilding = new Building();
				comingSoonBuilding.BuildingId = "coming-soon";
				comingSoonBuilding.IsLocked = true;
				await go.GetComponent<GameworldSegmentView>().Initialize(gradeConfig.Buildings.Count, comingSoonBuilding);
	            go.GetComponent<GameworldSegmentView>().SetComingSoon();
            }
        }

        public void InitDotsAndSwiper()
        {
            // Dots
            for (int i = 0; i < draggablePanel.childCount; i++)
            {
                // One dot per panel child, which includes the coming-soon segment; the first dot
                // starts enlarged.
                DotView dot = Instantiate(pageDot, dotContent);
                dot.Init(i);
                dot.OnDotClick += OnDotClick;
                if (i == 0)
                {
                    dot.gameObject.GetComponent<DotView>().EnlargeDot(true);
                }
                dots.Add(dot.transform);
            }

            Grade gradeDataConfig = userService.CurrentGradeConfig;
            // Completion is set only for real buildings, so a trailing coming-soon dot keeps its
            // default state. Neither SetCompleted call is awaited.
            for (int i = 0; i < gradeDataConfig.Buildings.Count; i++)
            {
                if (userService.CheckIfAllAssessmentsCompletedInBuilding(i))
                {
                    dots[i].GetComponent<DotView>().SetCompleted(true).Forget();
                }
                else
                {
                    dots[i].GetComponent<DotView>().SetCompleted(false).Forget();
                }
            }

            // Swiper
            swiper.Initialize();
        }

        public void HideDots()
        {
            // Capturing only while the value is 0 keeps the first reading; if the row's y really
            // is 0, it is read again on each call and stays 0.
            if (dotContentOrigY == 0)
            {
	            dotContentOrigY = dotContent.localPosition.y;
			}

            float animDurationMultiplier = 0.5f;

            // 0.5 × 0.5 gives 0.25 s. With dotAnimDelay at 0, every dot moves at once, 170 units
            // down in local y.
            float animDuration = 0.5f * animDurationMultiplier;
            int dotAnimDelay = 0;

            for (int i = 0; i < dots.Count; i++)
            {
                dots[i].DOLocalMoveY(-170, animDuration).SetEase(Ease.OutQuad).SetDelay(i * dotAnimDelay);
            }
        }

        public void ShowDots()
        {
            float animDurationMultiplier = 0.5f;

            // 0.4 × 0.5 gives 0.2 s back to local y 0, with all dots moving together.
            float animDuration = 0.4f * animDurationMultiplier;
            int dotAnimDelay = 0;

            for (int i = 0; i < dots.Count; i++)
            {
                dots[i].DOLocalMoveY(0, animDuration).SetEase(Ease.OutQuad).SetDelay(i * dotAnimDelay);
            }
        }

        void OnDotClick(int dot)
        {
            // The dot index equals the page index because the dots were created in panel-child
            // order.
            swiper.MovePanelToIndex(dot);
        }

        #endregion
    }
}
