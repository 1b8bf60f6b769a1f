/*
 * Flies this digit to a target position while it shrinks to nothing.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using MelvoRio.CantWaitToLearn.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace MelvoRio.CantWaitToLearn.Interactions.MG15000
{
    public class AnimatedCarryOver : MonoBehaviour
    {
        public async UniTask Animate(Vector2 finalPosition)
        {
            // Ignoring layout stops a parent layout group from pulling the digit back while it
            // moves.
            this.GetOrAddComponent<LayoutElement>().ignoreLayout = true;
            transform.DOKill();
            // The shrink is not awaited: it ends at 1.2 s, after the 1 s move that the returned
            // task waits for.
            transform.DOScale(new Vector2(0f, 0f), 0.3f).SetDelay(0.9f).SetEase(Ease.OutSine).ToUniTask();
            await transform.DOMove(finalPosition, 1f).ToUniTask();
        }
    }
}
