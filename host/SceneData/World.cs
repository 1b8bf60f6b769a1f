// Scene data of the world: the gameworlds (map, building segments, cards), the lessons page, the caregiver
// dashboard, the grade downloads and the end-of-year celebration.
using System.Collections.Generic;
using System.Linq;
using MelvoRio.CantWaitToLearn.Celebration;
using MelvoRio.CantWaitToLearn.Gameworld;
using MelvoRio.CantWaitToLearn.Gameworld.Math;
using MelvoRio.CantWaitToLearn.Gameworld.Math.Upgrade;
using MelvoRio.CantWaitToLearn.Gameworld.Reading;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Interactions.Shared.View;
using MelvoRio.CantWaitToLearn.Scenes.GamesPerBuilding;
using MelvoRio.CantWaitToLearn.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace CantWaitToLearn.Host
{
    public static partial class SceneData
    {
        private static void World()
        {
            // The gameworld's background layers are images; its page swiper moves the segments' panel and lights its dots.
            Holds<GameworldView>(world =>
            {
                foreach (var layer in new[] { "skyBackground", "backgroundBackground", "cloudBackground", "foregroundBackground" })
                    Has<Image>(Field<GameObject>(world, layer));
                Swiper(Child<PageSwiper>(world, "PageSwiper"), Field<RectTransform>(world, "draggablePanel"), Field<RectTransform>(world, "dotContent"));
            });

            // Each gameworld view lays out its programme's segment for each building: the math one a building, the reading
            // one a story. The math view copies its minor upgrade prefab for each option of a minor gift; the options
            // show in a panel, whose parent the chosen option's graphic moves to.
            Holds<GameworldMathView>(world =>
            {
                Set(world, "SegmentPrefab", Placeholders.MakePrefab(typeof(GameworldBuildingView), "GameworldBuildingView").GetComponent<GameworldBuildingView>());
                Set(world, "minorUpgradeGameObject", Placeholders.MakePrefab(typeof(MinorUpgradeButton), "MinorUpgradeButton"));
            });
            Holds<GameworldReadingView>(world =>
                Set(world, "SegmentPrefab", Placeholders.MakePrefab(typeof(GameworldStoryView), "GameworldStoryView").GetComponent<GameworldStoryView>()));
            Holds<MinorUpgradeButton>(option =>
            {
                Has<Button>(option);
                Set(option, "image", Has<Image>(option.graphicGO));
            });
            Holds<MinorUpgradeOptionsView>(options => options.transform.SetParent(new GameObject("MinorUpgradeOptions", typeof(RectTransform)).transform, false));

            // The gameworld's HUD: its settings menu is laid out by a vertical layout group; the next-grade button is an
            // image; the diploma button sits in a panel of the HUD, and the rays behind an awarded diploma fade in.
            Holds<MelvoRio.CantWaitToLearn.HUD.HUDView>(hud =>
            {
                hud.DiplomaButton.transform.SetParent(Child<RectTransform>(hud, "DiplomaPanel"), false);
                Has<VerticalLayoutGroup>(Field<GameObject>(hud, "settingsContainer"));
                Has<Image>(hud.NextGradeButton);
                Has<CanvasGroup>(Field<RectTransform>(hud, "raysRect"));
            });

            // A building's segment is a page a screen wide (the swiper's page width): its road and foreground layers,
            // character and animal are images; "coming soon" shows only on the extra segment.
            Holds<GameworldSegmentView>(segment =>
            {
                ((RectTransform)segment.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
                foreach (var layer in new[] { "emptyforegroundStart", "emptyforegroundEnd", "roadMiddle", "foregroundStart", "foregroundEnd", "character", "animal" })
                    Has<Image>(Field<GameObject>(segment, layer));
                Field<TextMeshProUGUI>(segment, "comingSoonText").gameObject.SetActive(false);
            });

            // A math building shows its stage as an image and holds a place for each of a stage's five minor upgrades;
            // a reading story holds an image for each of its three stages, named as its major upgrade's id ends. The
            // places and stages are hidden until shown.
            Holds<GameworldBuildingView>(building =>
            {
                Has<Image>(Field<GameObject>(building, "majorUpgradeObject"));
                building.minorUpgradesInBuilding = HiddenImages(building, "minor-", 5);
            });
            Holds<GameworldStoryView>(story => story.majorUpgradeObjects = HiddenImages(story, "major-", 3));

            // A page dot is a button; its first child marks the current page.
            Holds<DotView>(dot =>
            {
                Has<Button>(dot);
                Child<RectTransform>(dot, "Marker").SetAsFirstSibling();
            });

            // The lessons page: page colours, a canvas a screen in size (each page's size), and the scene's page swiper
            // on its pages and dots.
            Holds<GamesPerBuildingView>(view =>
            {
                Set(view, "panelColours", new[] { Color.white });
                Has<Canvas>(view);
                Field<RectTransform>(view, "canvas").sizeDelta = new Vector2(Screen.width, Screen.height);
            });
            Holds<PageSwiper>(swiper =>
            {
                var view = Object.FindObjectsOfType<GamesPerBuildingView>(true).FirstOrDefault(v => v.gameObject.scene == swiper.gameObject.scene);
                if (view != null) Swiper(swiper, Field<RectTransform>(view, "content"), Field<RectTransform>(view, "dotContent"));
            });

            // A lesson's page is an image holding its buttons in a grid; the assessment prefab is an assessment button.
            Holds<GamesPageView>(page =>
            {
                Has<Image>(page);
                Has<Beardy.GridLayoutGroup>(Field<Transform>(page, "buttonsParent"));
                Has<AssessmentButton>(Field<GameObject>(page, "assessmentPrefab"));
            });

            // An exercise's button: a button with feedback, its lock's inner image first; the offline icon shows only when needed.
            Holds<GameButton>(button =>
            {
                Has<Button>(button);
                Has<ButtonPosNegFeedback>(button);
                button.offlineIcon.gameObject.SetActive(false);
                Child<Image>(button.lockedImage, "Inner").transform.SetAsFirstSibling();
            });
            Holds<AssessmentButton>(button => Set(button, "fruitGameobjects",
                Enumerable.Range(0, 3).Select(n => Child<Image>(button, "Fruit" + n).gameObject).ToArray()));

            // An upgrade's gift: its graphic, copied into the showcase when the gift is given, is an image and a button
            // with feedback.
            Holds<UpgradeButtonGiftPulse>(gift =>
            {
                Has<Image>(gift.graphicGO);
                Has<Button>(gift.graphicGO);
                Has<ButtonFeedback>(gift.graphicGO);
            });

            // The card rewards: three stack places, five card slots, a stack is a button, a card its programme's picture.
            Holds<CardRewardView>(view =>
            {
                Set(view, "stackPositions", Enumerable.Range(0, 3)
                    .Select(n => (Transform)Child<RectTransform>(Field<RectTransform>(view, "StackPositionsRectTransform"), "StackPosition" + n)).ToList());
                foreach (var slot in Enumerable.Range(0, 5))
                    Child<RectTransform>(Field<RectTransform>(view, "CardPositionsRectTransform"), "CardSlot" + slot);
                var card = view.gameObject.scene.name == "GameworldReading" ? typeof(CardReward) : typeof(CardPolaroid);
                Set(view, "cardRewardPrefab", Placeholders.MakePrefab(card, "Card").GetComponent(card));
            });
            Holds<CardRewardStack>(stack => Has<Button>(stack));
            Holds<CardBase>(card =>
            {
                Has<Image>(card);
                Has<Button>(card);
                Has<ButtonFeedback>(card);
            });
            Holds<CardReward>(card => Has<RandomButtonFeedback>(card));

            // The celebration's close button fades in.
            Holds<CelebrationView>(celebration => Has<CanvasGroup>(Field<Button>(celebration, "closeButton")));
        }

        /// <summary>Images under the owner, numbered from 1 after the prefix, hidden until shown.</summary>
        private static List<GameObject> HiddenImages(Component owner, string prefix, int count) => Enumerable.Range(1, count).Select(n =>
        {
            var image = Child<Image>(owner, prefix + n).gameObject;
            image.SetActive(false);
            return image;
        }).ToList();

        private static void Swiper(PageSwiper swiper, RectTransform content, RectTransform dots)
        {
            Set(swiper, "content", content);
            Set(swiper, "dotsContainer", dots);
        }
    }
}
