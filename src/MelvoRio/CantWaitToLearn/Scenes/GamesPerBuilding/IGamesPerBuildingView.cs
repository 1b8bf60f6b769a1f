/*
 * Declares the building map view. It shows a Building config, updates progress, animates the intro
 * and unlocks for a lesson index, and places and fills minigame buttons by panel and exercise id.
 * It also exposes the back button with its callback and switches for interactivity and multitouch.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Grades;

namespace MelvoRio.CantWaitToLearn.Scenes.GamesPerBuilding
{
    public interface IGamesPerBuildingView
    {
        Action OnBackButtonPressed { get; set; }
        Button BackButton { get; }
        Transform CanvasTransform { get; }

        UniTask ShowMap(Building config);
        void UpdateProgress(Building progressData);
        void Initialize();
        UniTask AnimateIntro(int lesson);
        /// <summary>
        /// The unlock methods LockJustUnlockedButtons, ButtonsReadyToUnlock, UnlockButtonsAnimation
        /// and PulseFirstButton all take the same lesson index.
        /// </summary>
        void LockJustUnlockedButtons(int lesson);
        UniTask UnlockButtonsAnimation(int lesson);
        void PulseFirstButton(int lesson);
        bool ButtonsReadyToUnlock(int lesson);
        UniTask SetMinigameProgress(int panel, string exerciseId, float progress, int currentIndex);
        Vector3 GetMinigamePosition(int panel, string exerciseId, int currentIndex = 0);
        void SetInteractivity(bool interactive);
        void SetMultitouch(bool allow);
        void ShowNotification();
        GameButton[] GetAllGameButtons();
    }

    public interface IGameButton
    {
        string Id { get; }
        void Initialize(bool lessonLocked, ButtonConfig config);
        void StopAnimation();
        UniTask SetProgress(float progress, int currentIndex);
    }
}
