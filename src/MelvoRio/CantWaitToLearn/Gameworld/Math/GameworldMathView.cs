/*
 * Drives the math gameworld's building visuals. On initialize it gathers the building view of each
 * segment of the injected gameworld view, and its other methods act on one building, usually the
 * controller's current segment. It shows or hides a building's minor upgrade slots by unlock
 * state, swaps the major upgrade sprite, creates minor upgrade buttons from id strings, and
 * animates a reward graphic into its matching slot before revealing that slot. Slots are matched
 * by substring of their names, so these methods rely on the names set by the building view and by
 * CreateMinorUpgradeGameObjects.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Upgrades;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Gameworld.Math
{
    public class GameworldMathView : GameworldView
    {
        public List<GameworldBuildingView> BuildingViews { get; } = new List<GameworldBuildingView>();

        [SerializeField]
        private GameObject minorUpgradeGameObject;

        [Inject]
        DiContainer container;

        [Inject]
        GameworldController gameworldController;

        [Inject]
        GameworldView gameworldView;

        public override async UniTask Initialize()
        {
            await base.Initialize();

            foreach (GameworldSegmentView segmentView in gameworldView.SegmentViews)
            {
                // GetComponent gives null for a segment without a building view, so the list keeps
                // the order of SegmentViews and can hold null entries.
                BuildingViews.Add(segmentView.GetComponent<GameworldBuildingView>());
            }

            await UniTask.CompletedTask;
        }

        public void SetVisibilityMinorUpgradesOnBuilding(GameworldBuildingView buildingView)
        {
            // Returns the first slot whose name contains the given id, or null when no slot
            // matches.
            GameObject FindMinorUpgradeInBuilding(string name)
            {
                foreach (GameObject gObject in buildingView.minorUpgradesInBuilding)
                {
                    if (gObject.name.IndexOf(name) != -1)
                    {
                        return gObject;
                    }
                }
                return null;
            }

            // Looks up the config whose BuildingId equals the view's Id within the current grade's
            // buildings.
            var buildingConfig = userService.CurrentGradeConfig.Buildings.Find(building => building.BuildingId == buildingView.Id);
            var majorUpgrade = upgradeInfoProvider.GetCurrentMajorUpgrade(buildingConfig);
			foreach (var minorUpgrade in majorUpgrade.MinorUpgrades)
			{
				GameObject UpgradeGameObject = FindMinorUpgradeInBuilding(minorUpgrade.MinorUpgradeId);
				if(UpgradeGameObject != null)
				{
					// A slot is shown exactly when its minor upgrade's progress is unlocked; minor
					// upgrades that have no matching slot are skipped.
					UpgradeGameObject.SetActive(!minorUpgrade.Progress.IsLocked);
				}
			}
		}

		public GameworldBuildingView GetCurrentBuildingView()
		{
			return gameworldController.GetCurrentSegmentView().GetComponent<GameworldBuildingView>();
        }

		public void HideMinorUpgradesOnCurrentBuilding()
		{
			var building = GetCurrentBuildingView();
			// Hides every slot of the current building, whatever its unlock state.
			foreach (var majorOverall in building.minorUpgradesInBuilding)
			{
				majorOverall.SetActive(false);
            }
        }

        public void SwapBuilding(string majorUpgradeId)
        {
            GetCurrentBuildingView().SetMajorUpgradeSprite(majorUpgradeId);
        }

        public List<GameObject> CreateMinorUpgradeGameObjects(List<string> stringList)
        {
            var minorUpgradeGameObjects = new List<GameObject>();

            foreach (var str in stringList)
            {
                // Instantiating through the DI container injects the new prefab instance; it is
                // parented to this view's transform.
                var minorUpgradeButton = container.InstantiatePrefab(minorUpgradeGameObject, this.transform).GetComponent<MinorUpgradeButton>();
                minorUpgradeButton.ProvideSprite(str);


                // Both the graphic and the root object carry the id string, so a later name lookup
                // works on either of them.
                minorUpgradeButton.graphicGO.name = str;
                minorUpgradeButton.gameObject.name = str;

                minorUpgradeGameObjects.Add(minorUpgradeButton.gameObject);
            }
            return minorUpgradeGameObjects;
        }

        public async UniTask AddMinorUpgradeToBuilding(GameObject rewardGraphicGO, GameworldBuildingView building) {

            // retrieve MinorUpgradeGO from Building, can return null
            GameObject UpgradeInBuilding = FindUpgradeGameObjectByName(rewardGraphicGO.name, building);

            // how long should the animation be?
            float popTime = 0.9F;

            // what is the max factor that the cardValue has to be increased so it nearly fits the MinorUpgrade (if it would be larger)
            float maxScaleFactor = UpgradeInBuilding.GetComponent<RectTransform>().rect.width / rewardGraphicGO.GetComponent<RectTransform>().rect.width;
            // With popTime 0.9 the sequence scales up to 1.6 times the current x scale in 0.27 s,
            // holds 0.36 s, scales to maxScaleFactor in 0.27 s, fires the particles at 0.9 s, then
            // plays a 0.5 s punch.
            Sequence s = DOTween.Sequence();
            s.Append(rewardGraphicGO.transform.DOScale(rewardGraphicGO.transform.localScale.x * 1.6f, popTime * 0.3f).SetEase(Ease.OutQuad));
            s.AppendInterval(popTime * 0.4f);
            s.Append(rewardGraphicGO.transform.DOScale(maxScaleFactor, popTime * 0.3f).SetEase(Ease.InQuart));
            s.AppendCallback(() => PlayParticlesFromUpgrade(UpgradeInBuilding, building));
            s.Append(rewardGraphicGO.transform.DOPunchScale(-Vector3.one * 0.05f, 0.5f, 1, 0.3f)); 

            s.Play();
            // Move and rotate run alongside the sequence over the full popTime, so the reward
            // lands on the slot as the scaling ends.
            rewardGraphicGO.transform.DOMove(UpgradeInBuilding.transform.position, popTime).SetEase(Ease.InOutQuad);
            rewardGraphicGO.transform.DORotate(UpgradeInBuilding.transform.rotation.eulerAngles, popTime).SetEase(Ease.InOutQuad);

            // Waiting popTime makes the swap from reward graphic to slot happen as the flight
            // ends.
            await Task.Delay(System.TimeSpan.FromSeconds(popTime));
            rewardGraphicGO.SetActive(false);
            UpgradeInBuilding.SetActive(true);

            await UniTask.CompletedTask;
        }

        private GameObject FindUpgradeGameObjectByName(string name, GameworldBuildingView building) {

			foreach (GameObject gObject in building.minorUpgradesInBuilding)
			{
				if (name.IndexOf(gObject.name) != -1)
				{
					return gObject;
				}
			}
			return null;
        }

        private void PlayParticlesFromUpgrade(GameObject UpgradeGameObject, GameworldBuildingView building) {

            var tempZPos = building.UnlockMinorUpgradeParticleSystem.gameObject.transform.position;
            // Only x and y come from the slot; the particle system keeps its own z.
            building.UnlockMinorUpgradeParticleSystem.gameObject.transform.position = new Vector3(UpgradeGameObject.transform.position.x, UpgradeGameObject.transform.position.y, tempZPos.z);
            building.UnlockMinorUpgradeParticleSystem.Play();
        }
    }
}
