/*
 * Animates one energy token as it arcs from a source to a target transform. On arrival it fires a
 * hit callback and particles, then fades out and hides itself. Initialize stores the index that
 * picks the arc and hides the object, and PlayMoveTo runs the tween sequence and returns a promise
 * that resolves when the sequence completes.
 */
using System.Collections.Generic;
using DG.Tweening;
using ModestTree;
using RSG;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Utils;
using Syvovo.Utils;
using System;

namespace MelvoRio.CantWaitToLearn.Exercise
{
     
    public class ExerciseResultEnergyEffectView : MonoBehaviour
    {
        [SerializeField]
        protected CanvasGroup canvasGroup;
        [SerializeField]
        protected ParticleSystem hitParticles;

        [SerializeField]
        protected float duration = 1f;
        [SerializeField]
        protected List<float> jumpPowers = new List<float> { 10f, -10f };
        [SerializeField]
        protected Ease jumpEase = Ease.InOutSine;
        [SerializeField]
        protected float particleDuration = 0.5f;

        protected int index;
        protected Sequence sequence;

        protected void OnDestroy()
        {
            // Kills the running sequence so it does not keep animating a destroyed object.
            sequence?.Kill();
        }

        public void Initialize(int index)
        {
            this.index = index;
            gameObject.SetActive(false);
        }

        public IPromise PlayMoveTo(Transform source, Transform target, Action onHit)
        {
            // A new call replaces any sequence that is still playing.
            sequence?.Kill();

            transform.position = source.position;
            canvasGroup.alpha = 0f;
            transform.localScale = Vector3.zero;
            gameObject.SetActive(true);

            // The index wraps around jumpPowers. With the defaults {10, -10}, index 0 arcs by 10,
            // index 1 by -10 and index 3 by -10, so neighbouring tokens alternate direction. The
            // list needs at least one entry.
            float jumpPower = jumpPowers[index % jumpPowers.Count];

            // The fade-in and scale-up join the jump and finish in its first 0.25 seconds. The hit
            // callback runs once the jump's duration has passed, and the fade-out starts with the
            // particle interval.
            sequence = DOTween
                .Sequence()
                .Append(transform.DOJump(target.position, jumpPower, 1, duration, false).SetEase(jumpEase))
                .Join(canvasGroup.DOFade(1f, 0.25f).SetEase(Ease.OutCubic))
                .Join(transform.DOScale(1f, 0.25f).SetEase(Ease.OutCubic))
                .AppendCallback(() =>
                {
                    onHit?.Invoke();
                    hitParticles.Play();
                })
                .AppendInterval(particleDuration)
                .Join(canvasGroup.DOFade(0f, 0.25f).SetEase(Ease.OutCubic));

            return sequence.ResolvePromiseOnComplete().Then(() =>
            {
                gameObject.SetActive(false);
            });
        }
    }
}
