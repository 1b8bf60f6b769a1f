/*
 * Drives the visuals of a major upgrade: it loads the flower and minor-upgrade images through
 * injected providers, animates the upgrade button and the flower with DOTween, and sets the
 * current and next building sprites. Zenject fills the [Inject] fields. AssignCardRewardPool must
 * be called before TakePolaroidPicture, which reads the stored pool.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Gameworld;
using MelvoRio.CantWaitToLearn.Gameworld.Math.Upgrade;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Upgrades;
using MelvoRio.CantWaitToLearn.User.Services;
using Zenject;
using DG.Tweening;

public class MajorUpgradeMathView : MonoBehaviour
{
    [SerializeField] private Button upgradeButton;
    [SerializeField] private Image flowerImage;

    [SerializeField] private Image currentBuilding;
    [SerializeField] private Image nextBuilding;

    [SerializeField] private CardPolaroid cardPolaroidPrefab;

    public Button UpgradeButton => upgradeButton;

    private List<CardBase> cardRewardsPool;
    private GameObject flower => flowerImage.gameObject;

    [Inject] private MajorUpgradesImageProvider majorUpgradesImageProvider;
    [Inject] private CachedImageProvider cachedImageProvider;
    [Inject] private GameworldController gameworldController;
    [Inject] private IUserService userService;
    [Inject] private IGradeDataProvider gradeDataProvider;
    [Inject] private MinorUpgradesImageProvider minorUpgradesImageProvider;
    [Inject] private UpgradeInfoProvider upgradeInfoProvider;

    /// <summary>
    /// The flower sprite is requested from the cache by hash and extension. After that, each minor
    /// upgrade of the current major upgrade is loaded in turn, so the loads run one after another
    /// rather than in parallel.
    /// </summary>
    public async UniTask InitMajorUpgradesAssets()
    {
        flowerImage.sprite = await cachedImageProvider.GetSprite(new ImageReference()
        {
            hash = "Flower",
            ext = ".png"
        }, "flower");
        flowerImage.preserveAspect = true;

        var major = upgradeInfoProvider.GetCurrentMajorUpgrade();

        foreach (var minor in major.MinorUpgrades)
        {
            var minorUpgrade = await minorUpgradesImageProvider.GetItemImage(minor.MinorUpgradeId);
        }
    }

    /// <summary>
    /// Stores a reference to the caller's list, so any later changes the caller makes to it are
    /// seen here.
    /// </summary>
    public void AssignCardRewardPool(List<CardBase> cardRewardsPool)
    {
        this.cardRewardsPool = cardRewardsPool;
    }

    /// <summary>
    /// The button starts at scale 0 and grows to 1 over 0.9 s with OutBack and an overshoot of 0.6,
    /// so it passes 1 slightly before settling. The method does not wait for the tween.
    /// </summary>
    public void ShowReward()
    {
        upgradeButton.gameObject.SetActive(true);
        upgradeButton.transform.localScale = Vector3.zero;

        upgradeButton.transform
            .DOScale(1, 0.9f)
            .SetEase(Ease.OutBack)
            .easeOvershootOrAmplitude = 0.6f;
    }

    /// <summary>
    /// DOKill first stops any scale tween still running from ShowReward, so the two do not fight.
    /// The caller resumes after the 0.33 s shrink.
    /// </summary>
    public async UniTask TweenDown()
    {
        upgradeButton.transform.DOKill();
        await upgradeButton.transform.DOScale(0, 0.33f).SetEase(Ease.InBack);
    }

    /// <summary>
    /// Uses the last card in the pool, so the pool must not be empty. Reparenting keeps the card's
    /// world position, and its local scale is then set to 8. The id becomes both the card's data
    /// name and its GameObject name.
    /// </summary>
    public async UniTask<CardPolaroid> TakePolaroidPicture(string majorUpgradeId)
    {
        var g = cardRewardsPool[cardRewardsPool.Count - 1];

        var card = g.GetComponent<CardPolaroid>();
        card.gameObject.SetActive(true);
        card.transform.SetParent(this.transform, true);

        card.SetData(new CardRewardData()
        {
            name = majorUpgradeId
        });

        card.name = majorUpgradeId;
        card.transform.localScale = (Vector3.one * 8);

        return card;
    }

    /// <summary>
    /// The flower grows to scale 1 over 0.3 s while rotating on z over 1.2 s, and the callback runs
    /// when that rotation ends. A second 0.6 s rotation then starts without being awaited, and one
    /// frame later a 0.6 s shrink to 0 is awaited, so both end at about the same time.
    /// </summary>
    public async UniTask PlayFlowerAnimation(Action actionToExecuteMidAnimation)
    {
        flower.SetActive(true);
        flower.transform.localScale = Vector3.zero;

        flower.transform.DOScale(1, 0.3f);
        await flower.transform.DORotate(Vector3.forward * 180, 1.2f, RotateMode.FastBeyond360).SetEase(Ease.Linear);

        actionToExecuteMidAnimation();

        flower.transform.DORotate(Vector3.forward * 170, 0.6f, RotateMode.FastBeyond360).SetEase(Ease.Linear);

        await UniTask.DelayFrame(1);
        await flower.transform.DOScale(0, 0.6f);
    }

    /// <summary>
    /// Both sprites are loaded before either is assigned, so the two images change together. If
    /// either load throws, neither image is changed.
    /// </summary>
    public async UniTask ProvideBuildingImages(string currentId, string nextId)
    {
        var currentBuildingSprite = await majorUpgradesImageProvider.GetItemImage(currentId);
        var nextBuildingSprite = await majorUpgradesImageProvider.GetItemImage(nextId);

        currentBuilding.sprite = currentBuildingSprite;
        nextBuilding.sprite = nextBuildingSprite;

        await UniTask.CompletedTask;
    }
}
