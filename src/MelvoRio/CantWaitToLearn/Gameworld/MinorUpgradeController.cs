/*
 * Shows the minor upgrade choices whenever the gameworld controller announces them, and reports
 * which choice the player tapped. The controller supplies a function that builds one button
 * GameObject per option. This class wires the buttons' clicks, keeps them disabled while the view
 * animates them in, and then signals that they are shown. The first accepted tap cancels all click
 * handlers, runs the controller's tap callback, waits 0.6 s and then publishes the chosen object's
 * name.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Audio;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Gameworld
{
    public class MinorUpgradeController : MonoBehaviour
    {
        [Inject] private MinorUpgradeOptionsView minorUpgradeOptionsView;
        [Inject] private GameworldController gameworldController;
        [Inject] private AudioController audioController;

        private List<IDisposable> disposableOnClicks = new List<IDisposable>();

        private void Start()
        {
            Subscribe();
        }

        public void Subscribe()
        {
            // The subscription lasts as long as this component, through AddTo.
            gameworldController.OnOpenedRewardMinorRx
                .Subscribe(data => ShowRewardOptions(data))
                .AddTo(this);
        }

        private async void ShowRewardOptions(MinorUpgradeStruc data)
        {
            // Without the builder function no options can be created, so the event is ignored with
            // a warning.
            if (gameworldController.CreateMinorUpgradeGameObjectsFunc == null)
            {
                Debug.LogWarning("[" + GetType().Name + "] gameworldController.CreateMinorUpgradeGameObjectsFunc was not bound");
                return;
            }

            List<GameObject> rewardGameObjects = gameworldController.CreateMinorUpgradeGameObjectsFunc(data.upgradeOptions);
            foreach (var rewardGO in rewardGameObjects)
            {
                var button = rewardGO.GetComponent<Button>();
                // Clicks are dropped while the button is not interactable, which covers the show
                // animation below.
                var disposable = rewardGO.GetComponent<Button>()
                    .OnPointerClickAsObservable()
                    .Where(_ => button.interactable)
                    .Subscribe(async _ => await TappedButton(rewardGO))
                    .AddTo(this);
                disposableOnClicks.Add(disposable);
                button.interactable = false;
            }

            minorUpgradeOptionsView.gameObject.SetActive(true);
            await minorUpgradeOptionsView.ShowRewards(rewardGameObjects);

            foreach (var rewardGO in rewardGameObjects)
            {
                rewardGO.GetComponent<Button>().interactable = true;
            }

            gameworldController.OnMinorRewardsShownRx.OnNext(rewardGameObjects);
        }

        private async UniTask TappedButton(GameObject rewardGO)
        {
            rewardGO.GetComponent<Button>().interactable = false;
            // Disposing every click subscription makes the first tap the only one accepted for
            // this set of options.
            foreach (var disposable in disposableOnClicks)
            {
                disposable.Dispose();
            }

            audioController.PlaySfx(AudioIds.Click, false, 0f, Ease.Linear);
            // The name is read before the awaited callback runs.
            string rewardGOName = rewardGO.name;
            await gameworldController.OnRewardTappedFunc(rewardGO);
            await UniTask.Delay(TimeSpan.FromSeconds(0.6f));
            await CompleteFlow(rewardGOName);
        }

        private async UniTask CompleteFlow(string rewardGOName)
        {
            gameworldController.OnMinorUpgradeReceivedRx.OnNext(rewardGOName);
            await UniTask.CompletedTask;
        }
    }
}
