/*
 * Holds the two animation names that ExerciseCharacterView passes to PlayAnimation for the idle
 * and talking states.
 */
using UniRx;
using UnityEngine;
using DG.Tweening;
using Zenject;
using Cysharp.Threading.Tasks;
using UnityEngine.UI;

namespace MelvoRio.CantWaitToLearn.Interactions.Shared.Feedback
{
    class CharacterAnim
    {
        public static string Idle = "CharacterIdle";
        public static string Talk = "CharacterTalk";
    }
}
