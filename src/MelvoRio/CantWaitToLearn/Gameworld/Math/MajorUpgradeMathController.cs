/*
 * Shows the major upgrade reward screen in the math gameworld. It reacts to the first gift opening
 * from the gameworld controller by showing the current and next building images. When the upgrade
 * button is tapped, it runs a timed sequence: it takes a polaroid of the current building, adds it
 * to the card stacks, swaps the building during the flower animation, and finally emits the next
 * upgrade id on OnMajorUpgradeReceivedRx. GameworldMathController then places that upgrade's minor
 * upgrades.
 */
using Cysharp.Threading.Tasks;
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Gameworld.Math
{
    public class MajorUpgradeMathController : MonoBehaviour
    {
        [Inject] MajorUpgradeMathView view;
        [Inject] User.Services.IUserService userService;
        [Inject] Audio.AudioController audioController;
        [Inject] GameworldController gameworldController;
        [Inject] GameworldMathController gameworldMathController;
        [Inject] GameworldMathView gameworldMathView;
        [Inject] CardRewardView cardRewardView;

        /// <summary>
        /// Both ids are kept here because the button handler and the animation callback run later
        /// and need them.
        /// </summary>
        private string majorUpgradeIdCur;
        private string majorUpgradeIdNext;

        void Start()
        {
            Subscribe();
            view.AssignCardRewardPool(cardRewardView.CardRewardsPool);
        }

        public void Subscribe()
        {
            // First() means only the first gift opening is handled for the lifetime of this
            // component.
            gameworldController.OnOpenedRewardMajorRx
                .First()
                .Subscribe((data) => 
                {
                    ShowMajorUpgrade(data);
                }).AddTo(this);
        }

        private async void ShowMajorUpgrade(MajorUpgradeStruc data)
        {
            majorUpgradeIdCur = data.currentId;
            majorUpgradeIdNext = data.nextId;
            await view.ProvideBuildingImages(data.currentId, data.nextId);

            view.ShowReward();

            // Taps count only while the button is interactable, and ExecuteMajorUpgrade disables
            // it straight away, so later taps are ignored.
            view.UpgradeButton
                .OnPointerClickAsObservable()
                .Where(_ => view.UpgradeButton.interactable)
                .Subscribe(_ => 
                {
                    ExecuteMajorUpgrade();

                }).AddTo(this);

            view.gameObject.SetActive(true);
        }

        private async UniTaskVoid ExecuteMajorUpgrade()
        {
            view.UpgradeButton.interactable = false;   
            await view.TweenDown();

            await view.InitMajorUpgradesAssets();
            await UniTask.Delay(TimeSpan.FromSeconds(0.15f));

            var polaroidPicture = await view.TakePolaroidPicture(majorUpgradeIdCur);
            await UniTask.Delay(TimeSpan.FromSeconds(0.95f));

            await cardRewardView.AddCardToStack(cardRewardView.GetFirstEmptyStack(), polaroidPicture);

            // Minor upgrades are hidden and the building swapped at the moment the animation calls
            // back, not after the animation finishes.
            await view.PlayFlowerAnimation(() =>
            {
                HideMinorUpgradesAndSwapBuilding();
            });

            await UniTask.Delay(TimeSpan.FromSeconds(0.85f));
            await CompleteFlowAsync();
        }

        private void HideMinorUpgradesAndSwapBuilding()
        {
            gameworldMathView.HideMinorUpgradesOnCurrentBuilding();
            gameworldMathView.SwapBuilding(majorUpgradeIdNext);
        }

        private async UniTask CompleteFlowAsync()
        {
            // Emitting the next id hands control back to
            // GameworldMathController.OnMajorUpgradeReceived, which places that upgrade's minor
            // upgrades.
            gameworldController.OnMajorUpgradeReceivedRx.OnNext(majorUpgradeIdNext);

            await UniTask.CompletedTask;
        }
    }
}
