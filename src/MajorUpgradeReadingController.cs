/*
 * Reacts to the first major-reward event from the reading controller. It copies the matching
 * upgrade object from the current story into the view, scales the copy up, then flies it onto the
 * original while particles play, and shows the original in its place. After a 0.6 s pause it
 * publishes the upgrade id on OnMajorUpgradeReceivedRx.
 */
using System.Threading.Tasks;
using DG.Tweening;
using UniRx;
using UnityEngine;
using Cysharp.Threading.Tasks;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Gameworld;
using MelvoRio.CantWaitToLearn.Gameworld.Reading;
using Zenject;

public class MajorUpgradeReadingController : MonoBehaviour
{
    [Inject] private MajorUpgradeReadingView view;

    [Inject] private GameworldReadingController gameworldReadingController;

    private string majorUpgradeId;

    private void Start()
    {
        Subscribe();
    }

    /// <summary>
    /// First() ends the subscription after one value, so later reward events are ignored.
    /// AddTo(this) disposes the subscription when this component's GameObject is destroyed.
    /// </summary>
    public void Subscribe()
    {
        gameworldReadingController.OnOpenedRewardMajorRx
            .First()
            .Subscribe(data => { ShowMajorUpgrade(data); }).AddTo(this);
    }

    /// <summary>
    /// Because the method is async void, exceptions are not returned to the event source. The steps
    /// run in order: showcase, fly back, pause, publish.
    /// </summary>
    private async void ShowMajorUpgrade(MajorUpgradeStruc data)
    {
        majorUpgradeId = data.nextId;
        var upgradeInStoryGO = FindUpgradeGameObjectByName(majorUpgradeId, gameworldReadingController.GetCurrentStory());

        // The copy is placed at the view's center. Its white color and null material make it show
        // with the default UI look, whatever styling the story object has.
        var upgradeGONew = Object.Instantiate(upgradeInStoryGO, view.transform);
        upgradeGONew.transform.localPosition = Vector3.zero;
        upgradeGONew.transform.localScale = Vector3.one;
        upgradeGONew.GetComponent<Image>().color = Color.white;
        upgradeGONew.GetComponent<Image>().material = null;
        upgradeGONew.SetActive(true);

        await showcaseUpgrade(upgradeGONew);

        await AnimateUpgradeToPosition(upgradeGONew, upgradeInStoryGO);

        await UniTask.Delay(System.TimeSpan.FromSeconds(0.6f));

        CompleteFlow();
    }

    private object GetTransformDataBasedOnMajorUpgradeId(string id)
    {
        return new {
            
        };
    }

    private async UniTask showcaseUpgrade(GameObject upgradeGO)
    {
        var scaleTween = upgradeGO.transform.DOScale(1.8f, 1.2f);
        scaleTween.SetEase(Ease.OutBack).easeOvershootOrAmplitude = 0.6f;
        await scaleTween;
    }

    /// <summary>
    /// With animationSpeed 0.9, the sequence grows the copy by 10% (for example 1.8 to 1.98) over
    /// 0.27 s, holds for 0.36 s, then shrinks it to the ratio of widths over 0.27 s. For example, a
    /// story width of 100 and a copy width of 200 give a scale of 0.5. Meanwhile, the move and
    /// rotate onto the original run in parallel over 0.9 s. After 0.9 s the copy is hidden and the
    /// original is shown.
    /// </summary>
    private async UniTask AnimateUpgradeToPosition(GameObject upgradeGO, GameObject upgradeInStoryGO)
    {
        float animationSpeed = 0.9f;

        float initialUpgradeSize = upgradeInStoryGO.GetComponent<RectTransform>().rect.width;
        float upgradeSize = upgradeGO.GetComponent<RectTransform>().rect.width;
        float minScale = Mathf.Min(initialUpgradeSize / upgradeSize);

        Sequence sequence = DOTween.Sequence();
        sequence.Append(upgradeGO.transform.DOScale(upgradeGO.transform.localScale.x * 1.1f, animationSpeed * 0.3f).SetEase(Ease.OutQuad));
        sequence.AppendInterval(animationSpeed * 0.4f);
        sequence.Append(upgradeGO.transform.DOScale(minScale, animationSpeed * 0.3f).SetEase(Ease.InQuart));
        sequence.AppendCallback(() =>
        {
            PlayParticlesFromUpgrade(upgradeInStoryGO, gameworldReadingController.GetCurrentStory());
        });
        sequence.Append(upgradeGO.transform.DOPunchScale(-Vector3.one * 0.05f, 0.5f, 1, 0.3f));
        sequence.Play();

        upgradeGO.transform.DOMove(upgradeInStoryGO.transform.position, animationSpeed).SetEase(Ease.InOutQuad);
        upgradeGO.transform.DORotate(upgradeInStoryGO.transform.rotation.eulerAngles, animationSpeed).SetEase(Ease.InOutQuad);

        await Task.Delay(System.TimeSpan.FromSeconds(animationSpeed));

        upgradeGO.SetActive(false);
        upgradeInStoryGO.SetActive(true);
        upgradeInStoryGO.GetComponent<Image>().color = Color.white;
        upgradeInStoryGO.GetComponent<Image>().material = null;

        await UniTask.CompletedTask;
    }

    /// <summary>
    /// Publishes the stored id so listeners learn that the upgrade was received.
    /// </summary>
    private void CompleteFlow()
    {
        gameworldReadingController.OnMajorUpgradeReceivedRx.OnNext(majorUpgradeId);
    }

    /// <summary>
    /// Matches by substring: the first story object whose name appears inside the id is returned,
    /// so an id of "House2" matches an object named "House". An object with an empty name matches
    /// any id, and null is returned if nothing matches.
    /// </summary>
    private GameObject FindUpgradeGameObjectByName(string name, GameworldStoryView story)
    {
        foreach (var g in story.majorUpgradeObjects)
        {
            if (name.IndexOf(g.name) != -1)
            {
                return g;
            }
        }

        return null;
    }

    /// <summary>
    /// Moves the particle system to the upgrade's x and y while keeping its own z, then plays it.
    /// </summary>
    private void PlayParticlesFromUpgrade(GameObject UpgradeGameObject, GameworldStoryView story)
    {
       var pos = story.UnlockMajorUpgradeParticleSystem.gameObject.transform.position;
       story.UnlockMajorUpgradeParticleSystem.gameObject.transform.position = new Vector3
       (UpgradeGameObject.transform.position.x, UpgradeGameObject.transform.position.y, pos.z);
        story.UnlockMajorUpgradeParticleSystem.Play();
    }
}
