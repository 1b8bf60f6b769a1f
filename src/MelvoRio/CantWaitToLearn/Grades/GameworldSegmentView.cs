/*
 * Lays out and animates one building segment of the current grade's gameworld strip. Initialize is
 * awaited per segment with its position and Building config. It sets the locked colour, hides the
 * character and animal, records Id, and applies locked and unlockable state through virtual hooks
 * that subclasses fill in. It then loads the grade's five foreground sprites and chooses which
 * foreground and road pieces show, based on whether the segment is first, middle or last. A
 * "coming-soon" segment gets its own layout that depends on its previous sibling. The unlock and
 * zoom sequences scale a parent transform up and back around a callback.
 */
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Cysharp.Threading.Tasks.Linq;
using Polyglot;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using System.Linq;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Colors;
using MelvoRio.CantWaitToLearn.Gameworld;
using MelvoRio.CantWaitToLearn.User.Services;

namespace MelvoRio.CantWaitToLearn.Grades
{
    public class GameworldSegmentView : MonoBehaviour
    {
        [Inject] private readonly RuntimeColorProvider colorProviderInject;
        [SerializeField] protected Material fontMaterial;
        [SerializeField] protected Button button;
        [SerializeField] protected GameObject lockIcon;
        [SerializeField] GameObject emptyforegroundStart;
        [SerializeField] GameObject emptyforegroundEnd;
        [SerializeField] GameObject roadMiddle;
        [SerializeField] GameObject foregroundStart;
        [SerializeField] GameObject foregroundEnd;
        [SerializeField] protected GameObject character;
        [SerializeField] protected GameObject animal;
        [SerializeField] TextMeshProUGUI comingSoonText;
        [SerializeField] ParticleSystem unlockBuildingParticleSystem;
        [Inject] protected AudioController audioController;
        [Inject] protected MajorUpgradesImageProvider majorUpgradesImageProvider;
        [Inject] protected GradeBackgroundsImageProvider backgroundsImageProvider;
        [Inject] protected CharactersImageProvider charactersImageProvider;
        [Inject] protected GradeDataProvider gradeDataProvider;
        [Inject] protected IUserService userService;
        [Inject] protected GameworldView gameworldView;

        /// <summary>
        /// Default only; Initialize may replace it from the colour provider.
        /// </summary>
        protected Color lockedColor = new Color(0.29411766f, 0.6039216f, 0.80784315f); //#4B9ACE 
        protected Color unlockableColor = new Color(0.29411766f, 0.73333335f, 0.80784315f); //#4BBBCE

        public string Id { get; private set; }

        public Button Button => button;
        /// <summary>
        /// activeInHierarchy is false whenever the segment or any parent is inactive, so both flags
        /// read false then, even if the icon's own flag is on.
        /// </summary>
        public bool IsComingSoon => comingSoonText.gameObject.activeInHierarchy;
        public bool IsLocked => lockIcon.activeInHierarchy;
        public virtual async UniTask Initialize(int index, Building buildingConfig)
        {
            // Only when the quaternary entry exists is lockedColor taken from the primary entry;
            // otherwise the hex default stays.
            if (colorProviderInject.GetColorEntryById("cwtl-quaternary") != null)
            {
                ColorEntryRGBA lockedColorSO = colorProviderInject.GetColorEntryById("cwtl-primary");
                lockedColor = lockedColorSO.GetColor();
            }

            if (animal)
            {
                animal.SetActive(false);
            }
            
            if (character)
            {
                character.SetActive(false);
            }

            Id = buildingConfig.BuildingId;

            // Both hooks are empty in this class, so only subclass overrides have any effect. They
            // run before the awaited sprite load.
            SetUnlocked(!buildingConfig.IsLocked);
            SetUnlockable(buildingConfig.IsUnlockable);

            lockIcon.SetActive(buildingConfig.IsLocked);

            // Load User backgrounds
            await SetBackgrounds(userService.CurrentGradeConfig.GradeBackgrounds);

            // Empty foreground
            if (index == 0)
            {
                // Example with Buildings.Count 4: index 0 takes this branch, 1 and 2 the middle
                // one, and 3 the last. The first branch leaves foregroundEnd alone and the last
                // leaves foregroundStart alone, so those keep their previous state.
                emptyforegroundStart.SetActive(true);
                emptyforegroundEnd.SetActive(false);
                foregroundStart.SetActive(true);
                roadMiddle.SetActive(false);
            }
            else if (index < userService.CurrentGradeConfig.Buildings.Count - 1)
            {
                // Middle point without foreground
                emptyforegroundStart.SetActive(false);
                emptyforegroundEnd.SetActive(false);
                foregroundEnd.SetActive(false);
                foregroundStart.SetActive(false);
                roadMiddle.SetActive(true);
            }
            else
            {
                emptyforegroundStart.SetActive(false);
                emptyforegroundEnd.SetActive(true);
                foregroundEnd.SetActive(true);
                roadMiddle.SetActive(false);
            }

            // Coming Soon
            if (buildingConfig.BuildingId == "coming-soon")
            {
                // Reads the previous sibling under the same parent, so this segment must not be
                // the first child, and that sibling needs a GameworldSegmentView that is already
                // initialized. The end piece shows only if the previous segment does not show its
                // own, so it appears once.
                emptyforegroundStart.SetActive(false);
                emptyforegroundEnd.SetActive(true);
                roadMiddle.SetActive(false);

                var prevBuilding = transform.parent.GetChild(transform.GetSiblingIndex() - 1)
                    .gameObject.GetComponent<GameworldSegmentView>();

                if (prevBuilding.foregroundEnd.activeSelf)
                {
                    foregroundEnd.SetActive(false);
                }
                else
                {
                    foregroundEnd.SetActive(true);
                }
            }
        }

        public async UniTask SetUnlockedWithAnimation()
        {
            // Segment exists!
            Transform trans = gameworldView.zoomContent.transform;
            await DOTween.Sequence()
                .Append(trans.DOScale(1.1f, 0.6f).SetEase(Ease.OutBack))
                .AppendCallback(() =>
                {
                    audioController?.PlayOneShot(AudioIds.CorrectFeedback);
                    SetUnlocked(true);
                    PlayUnlockParticles();
                })
                .Append(trans.DOScale(1f, 0.15f).SetEase(Ease.InSine))
                .Play();
        }

        public async UniTask ZoomInInvokeActionZoomOut(Action action)
        {
            // Segment exists!
            var parent = transform.parent;
            await DOTween.Sequence()
                .Append(parent.DOScale(1.1f, 0.6f).SetEase(Ease.OutBack))
                .AppendCallback(() => action())
                .Append(parent.DOScale(1f, 0.15f).SetEase(Ease.InSine))
                .Play()
                .AwaitForComplete();
        }

        public void PlayUnlockParticles()
        {
            unlockBuildingParticleSystem.Play();
        }

        public virtual void SetUnlocked(bool isUnlocked)
        {
        }

        public virtual void SetUnlockable(bool isUnlockable)
        {
        }

        protected virtual void SetColor(Color color, GameObject gameObject)
        {
            // White clears the material; any other colour uses fontMaterial.
            Material material = color == Color.white ? null : fontMaterial;
            gameObject.GetComponent<Image>().color = color;
            // To make sure we use the correct instance of the material we set it directly instead of using mask.material
            gameObject.GetComponent<Image>().material = material;
        }

        protected void SetRectWidth(RectTransform trans, float newSize)
        {
            SetRectSize(trans, new Vector2(newSize, trans.rect.size.y));
        }

        protected void SetRectHeight(RectTransform trans, float newSize)
        {
            SetRectSize(trans, new Vector2(trans.rect.size.x, newSize));
        }

        private void SetRectSize(RectTransform trans, Vector2 newSize)
        {
            Vector2 oldSize = trans.rect.size;
            Vector2 deltaSize = newSize - oldSize;
            // The size change is split by the pivot so the pivot point stays put. Width 100→140
            // with pivot x 0.5 moves offsetMin.x by −20 and offsetMax.x by +20; with pivot x 0,
            // all 40 go to the right edge.
            trans.offsetMin = trans.offsetMin - new Vector2(deltaSize.x * trans.pivot.x, deltaSize.y * trans.pivot.y);
            trans.offsetMax = trans.offsetMax + new Vector2(deltaSize.x * (1f - trans.pivot.x), deltaSize.y * (1f - trans.pivot.y));
        }

        private async UniTask SetBackgrounds(GradeBackgrounds backgrounds)
        {
            // Each sprite is fetched and awaited in turn, one per BackgroundLocationType, using
            // the first matching entry.
            var empty = backgrounds.Foregrounds.FirstOrDefault(x => x.Location.Equals(BackgroundLocationType.ExtendedForegroundStart));
            emptyforegroundStart.GetComponent<Image>().sprite = await backgroundsImageProvider.GetItemImage(empty.ImageReference);
            
            var empty2 = backgrounds.Foregrounds.FirstOrDefault(x => x.Location.Equals(BackgroundLocationType.ExtendedForegroundEnd));
            emptyforegroundEnd.GetComponent<Image>().sprite = await backgroundsImageProvider.GetItemImage(empty2.ImageReference);
            
            var first = backgrounds.Foregrounds.FirstOrDefault(x => x.Location.Equals(BackgroundLocationType.RoadStart));
            foregroundStart.GetComponent<Image>().sprite = await backgroundsImageProvider.GetItemImage(first.ImageReference);
    
            var mid = backgrounds.Foregrounds.FirstOrDefault(x => x.Location.Equals(BackgroundLocationType.RoadMid));
            roadMiddle.GetComponent<Image>().sprite = await backgroundsImageProvider.GetItemImage(mid.ImageReference);
            
            var last = backgrounds.Foregrounds.FirstOrDefault(x => x.Location.Equals(BackgroundLocationType.RoadEnd));
            foregroundEnd.GetComponent<Image>().sprite = await backgroundsImageProvider.GetItemImage(last.ImageReference);
        }

        internal void SetComingSoon()
        {
            // Only shows the label. Nothing in this class hides it again, and IsComingSoon reads
            // it back.
            comingSoonText.gameObject.SetActive(true);
        }
    }
}
