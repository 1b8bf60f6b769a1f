/*
 * Serializable diploma data: avatar id, player name, programme label and grade number. It is built
 * by EndOfYearCelebrationCommand or set in the inspector as the scene's fallback.
 */
using System;
using DG.Tweening;

using Syvovo.Events;
using TMPro;
using Newtonsoft.Json;

using UnityEngine;
using UnityEngine.UI;

using Zenject;

using UniRx;
using UnityEngine.SceneManagement;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Gameworld;
using MelvoRio.CantWaitToLearn.Localization;

namespace MelvoRio.CantWaitToLearn.Celebration
{
    [Serializable]
    public class CelebrationViewData
    {
        public string playerAvatarId;
        public string playerName;
        public string programmeLabel;
        public int gradeNumber;
    }
}
