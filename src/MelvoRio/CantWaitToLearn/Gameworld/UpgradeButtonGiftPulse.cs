using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MelvoRio.CantWaitToLearn.Gameworld
{
    /// <summary>
    /// The gift button of a minor or major upgrade: pulses while shown; graphicGO is the gift
    /// graphic that is copied into the reward showcase when the gift is opened.
    /// </summary>
    public class UpgradeButtonGiftPulse : MonoBehaviour
    {
        public Button button;
        public GameObject graphicGO;

        [SerializeField] private float pulseScale = 1.1f;
        [SerializeField] private float pulseDuration = 0.5f;

        private Tween pulseTween;

        private void OnEnable()
        {
            transform.localScale = Vector3.one;
            pulseTween = transform.DOScale(pulseScale, pulseDuration)
                .SetEase(Ease.InOutSine)
                .SetLoops(-1, LoopType.Yoyo)
                .SetLink(gameObject);
        }

        private void OnDisable()
        {
            pulseTween?.Kill();
            pulseTween = null;
            transform.localScale = Vector3.one;
        }
    }
}
