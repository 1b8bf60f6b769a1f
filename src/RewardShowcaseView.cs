/*
 * Presents a reward object in a showcase. Show reparents the reward, flies the showcase from the
 * reward's spot to its own origin, grows the holder and the reward with punch effects, plays a
 * sound and starts particles. ShowStretched runs Show, then resizes the reward elastically and
 * stretches the holder wide and flat. Hide and HideWithReward shrink the view away, while Update
 * spins the rays every frame and, during Hide, keeps the view on the reward.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using Zenject;
using MelvoRio.CantWaitToLearn.Audio;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;

public class RewardShowcaseView : MonoBehaviour
{
    [Inject] protected AudioController audioController = default;

    [SerializeField] protected ParticleSystem myParticleSystem = default;
    [SerializeField] protected GameObject showcase = default;
    [SerializeField] protected GameObject showcaseLines = default;
    [SerializeField] public GameObject holder;

    [HideInInspector] public GameObject rewardGO;

    public float a = 0.1f;
    public float p = 1.14f;

    /// <summary>
    /// True only while Hide runs, so Update keeps the view on the reward during the shrink.
    /// </summary>
    private bool followRewardPosition = false;

    private Sequence particleSequence;

    public async Cysharp.Threading.Tasks.UniTask Show(
        GameObject reward,
        float t = 0.76f,
        float period = -1f,
        bool skipAnimation = false,
        bool isFruit = false)
    {
        this.transform.localScale = Vector3.one;
        rewardGO = reward;
        gameObject.SetActive(true);

        followRewardPosition = false;

        // Keeps the reward's world pose when reparenting, then centres it on this view.
        rewardGO.transform.SetParent(transform, true);
        rewardGO.transform.localPosition = Vector3.zero;

        if (!skipAnimation)
        {
            if (isFruit)
            {
                audioController.PlayOneShot(AudioIds.Trumpet, 1);
            }
            else
            {
                audioController.PlayOneShot(AudioIds.BadgeVictory, 1);
            }

            // Starting at the reward's world position and tweening local position to zero over
            // t*0.65 (0.494s by default) makes the showcase fly from the reward to its own place.
            transform.position = reward.transform.position;
            transform.DOKill();
            transform.DOLocalMove(Vector3.zero, t * 0.65f).SetEase(Ease.OutQuad);

            holder.transform.localScale = Vector3.zero;
            holder.transform.DOKill();

            Sequence sequence = DOTween.Sequence();

            // The holder grows from zero over t-0.2 (0.56s by default), then punches by 0.2 for
            // 0.9s.
            sequence.Append(
                holder.transform.DOScale(1f, t - 0.2f).SetEase(Ease.InQuad)
            );
            sequence.Append(
                holder.transform.DOPunchScale(Vector3.one * 0.2f, 0.9f, 3, 0.7f)
            );
            sequence.Play();

            particleSequence = DOTween.Sequence();
            // Particles start after t-0.6, which is 0.16s by default.
            particleSequence.AppendInterval(t - 0.6f);
            particleSequence.AppendCallback(() =>
            {
                myParticleSystem.Play();
            });
            particleSequence.Play();
        }

        // Both scales are set to one only while measuring and are restored before any tween
        // advances, so the sizes do not depend on how far the tweens have run.
        Vector3 holderOriginalScale = holder.transform.localScale;
        Vector3 rewardOriginalScale = rewardGO.transform.localScale;
        holder.transform.localScale = Vector3.one;
        rewardGO.transform.localScale = Vector3.one;
        float showcaseWidth =
            showcase.GetComponent<RectTransform>().rect.width * showcase.transform.lossyScale.x;
        float rewardWidth =
            rewardGO.GetComponent<RectTransform>().rect.width * rewardGO.transform.lossyScale.x;
        float showcaseHeight =
            showcase.GetComponent<RectTransform>().rect.height * showcase.transform.lossyScale.y;
        float rewardHeight =
            rewardGO.GetComponent<RectTransform>().rect.height * rewardGO.transform.lossyScale.y;

        // Fits the reward to 41% of the showcase on its tighter axis; e.g. a 1000x800 showcase and
        // a 200x100 reward give min(5, 8) * 0.41 = 2.05.
        float targetScale = Mathf.Min(showcaseWidth / rewardWidth, showcaseHeight / rewardHeight) * 0.41f;

        holder.transform.localScale = holderOriginalScale;
        rewardGO.transform.localScale = rewardOriginalScale;

        if (!skipAnimation)
        {
            rewardGO.transform.DOKill();

            Sequence sequence = DOTween.Sequence();

            sequence.Append(
                rewardGO.transform.DOScale(targetScale, t - 0.2f).SetEase(Ease.InQuad)
            );
            sequence.Append(
                rewardGO.transform.DOPunchScale(Vector3.one * 1f, 0.9f, 3, 0.7f)
            );
            sequence.Play();
        }
        else
        {
            // Skipping the animation plays a different sound and sets the final scale at once.
            audioController.PlayOneShot(AudioIds.RewardAvailable, 1);

            rewardGO.transform.localScale = new Vector3(targetScale, targetScale, targetScale);
        }

        // Returns after the grow phase (560ms by default) while the punch may still be playing;
        // the delay is cut to whole milliseconds.
        await Task.Delay((int)((t - 0.2f) * 1000f));
    }


    public async Cysharp.Threading.Tasks.UniTask ShowStretched(GameObject reward, float t = 4f, float period = -1f)
    {
        // Show runs with its own defaults; this method's t only sets the length of the elastic
        // tweens below.
        await Show(reward);

        Vector3 holderOriginalScale = holder.transform.localScale;
        Vector3 rewardOriginalScale = rewardGO.transform.localScale;
        holder.transform.localScale = Vector3.one;
        rewardGO.transform.localScale = Vector3.one;
        float showcaseWidth =
            showcase.GetComponent<RectTransform>().rect.height * showcase.transform.lossyScale.y;
        float rewardWidth =
            rewardGO.GetComponent<RectTransform>().rect.height * rewardGO.transform.lossyScale.y;
        // Unlike Show, only heights are compared here, at 29% of the showcase.
        float targetScale = showcaseWidth / rewardWidth * 0.29f;
        holder.transform.localScale = holderOriginalScale;
        rewardGO.transform.localScale = rewardOriginalScale;

        rewardGO.transform.DOKill();
        TweenerCore<Vector3,Vector3,VectorOptions> targetRewardSizeTween1 = rewardGO.transform
            .DOScale(targetScale, t)
            .SetEase(Ease.OutElastic);
        targetRewardSizeTween1.easeOvershootOrAmplitude = a;
        targetRewardSizeTween1.easePeriod = p;

        holder.transform.localScale = Vector3.one;
        // The width is measured with the reward at its target scale, so stretchFactor is the
        // holder x scale that makes the reward 38% of the showcase width; y gets half of it.
        rewardGO.transform.localScale = Vector3.one * targetScale;
        float targetStretchScale = showcase.GetComponent<RectTransform>().rect.width * showcase.transform.lossyScale.x * 0.38f;
        float rewardStretchScale = rewardGO.GetComponent<RectTransform>().rect.width * rewardGO.transform.lossyScale.x;
        float stretchFactor = targetStretchScale / rewardStretchScale;
        holder.transform.localScale = holderOriginalScale;
        rewardGO.transform.localScale = rewardOriginalScale;

        holder.transform.localScale = Vector3.zero;
        holder.transform.DOKill();
        TweenerCore<Vector3,Vector3,VectorOptions> stretchTween = holder.transform
            .DOScaleX(stretchFactor, t)
            .SetEase(Ease.OutElastic);
        stretchTween.easeOvershootOrAmplitude = a;
        stretchTween.easePeriod = p;
        TweenerCore<Vector3,Vector3,VectorOptions> squeezeTween = holder.transform
            .DOScaleY(stretchFactor * 0.5f, t)
            .SetEase(Ease.OutElastic);
        squeezeTween.easeOvershootOrAmplitude = a;
        squeezeTween.easePeriod = p;

        // Only the reward tween is awaited; the holder tweens have the same duration t, so they
        // all end together.
        await targetRewardSizeTween1.ToUniTask();
    }

    public void HideRays()
    {
        showcaseLines.SetActive(false);
    }

    public void HideParticles()
    {
        myParticleSystem.gameObject.SetActive(false);
    }

    public async UniTask Hide()
    {
        followRewardPosition = true;

        // On completion the view is deactivated and following stops, so Update no longer reads
        // rewardGO.
        await holder.transform.DOScale(0f, 0.24f).SetEase(Ease.OutQuad).OnComplete(() =>
        {
            gameObject.SetActive(false);
            followRewardPosition = false;
        }).ToUniTask();
    }

    public void HideWithReward()
    {
        // Shrinks the whole view rather than only the holder, then destroys the reward, which Show
        // made a child of this view.
        this.transform.DOScale(0f, 0.3f).SetEase(Ease.OutQuad).OnComplete(() =>
        {
            gameObject.SetActive(false);
            Destroy(rewardGO);
        });
    }

    private void Update()
    {
        // A fixed -0.3 degrees per frame, so the rays turn faster at higher frame rates.
        showcaseLines.transform.Rotate(new Vector3(0, 0, -0.3f));

        if (followRewardPosition)
        {
            this.transform.position = rewardGO.transform.position;
        }
    }

    public Rect GetWorldRect(RectTransform rt, Vector2 scale)
    {
        // The origin is the bottom-left world corner, while the size is the local rect size times
        // the caller's scale rather than the span of the world corners.
        Vector3[] corners = new Vector3[4];
        rt.GetWorldCorners(corners);

        // Get the bottom left corner.
        Vector3 v0 = corners[0];

        // Compute the size in UI/canvas coordinates
        // using _your_ scaling factor
        Vector2 size = new Vector2(
            scale.x * rt.rect.size.x,
            scale.y * rt.rect.size.y);

        // Make then into a rectangle
        Rect rect = new Rect(v0, size);

        return rect;
    }
}
