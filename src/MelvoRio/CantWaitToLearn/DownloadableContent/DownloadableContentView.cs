/*
 * Drives a Unity download screen: it switches between loading, choose, confirm and progress
 * panels, builds one selection row and separator per programme status, and shows download size and
 * step-specific progress text. When the QuickPlay feature flag is on, Start also builds a minigame
 * on the progress screen. Presses make a sheep jump while parallax world layers and a flock of
 * sheep scroll. Per-layer state is kept in parallel lists indexed like worldContainers. Completion
 * is awaited once ShouldReachFlock has been called and the sheep comes within range of the flock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Polyglot;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.BuildPipeline;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.RemoteContent;
using Zenject;
using Random = UnityEngine.Random;

namespace MelvoRio.CantWaitToLearn.DownloadableContent
{
    /// <summary>
    /// Implements IPointerDownHandler so the EventSystem reports presses on this object, which
    /// start a jump.
    /// </summary>
    public class DownloadableContentView : MonoBehaviour, IPointerDownHandler
    {
        /// <summary>
        /// Scene references assigned in the inspector; ShowPanel toggles the four main panels,
        /// while interactiveDownloadPanel is only set in Start and InitiateInteractiveDownload.
        /// </summary>
        [Header("Panels")]
        [SerializeField] private GameObject chooseContentPanel;
        [SerializeField] private GameObject downloadConfirmationPanel;
        [SerializeField] private GameObject downloadProgressPanel;
        [SerializeField] private GameObject loadingPanel;
        [SerializeField] private GameObject interactiveDownloadPanel;

        [Header("Content Choose")]
        [SerializeField] private LocalizedTextMeshProUGUI downloadSizeText;
        [SerializeField] private Button cancelButton;
        [SerializeField] private Button confirmButton;
        [SerializeField] private ProgrammeDownloadSelectionView downloadSelectionTemplate;
        [SerializeField] private GameObject downloadSelectionSeparatorTemplate;

        [Header("Download Confirmation")]
        [SerializeField] private LocalizedTextMeshProUGUI downloadSizeConfirmText;
        [SerializeField] private Button cancelConfirmButton;
        [SerializeField] private Button startDownloadButton;

        [Header("Download Progress")]
        [SerializeField] private LocalizedTextMeshProUGUI downloadProgrammeTitleText;
        [SerializeField] private LocalizedTextMeshProUGUI downloadSizeProgressText;
        [SerializeField] private LocalizedTextMeshProUGUI downloadMessageText;
        [SerializeField] private LocalizedTextMeshProUGUI interactiveDownloadSizeProgressText;
        [SerializeField] private LocalizedTextMeshProUGUI interactiveDownloadMessageText;
        [SerializeField] private Image progressBarFill;

        [Header("Interactive Download")]
        [SerializeField] private RectTransform[] worldContainers;
        [SerializeField] private Rigidbody2D jumpingObject;
        [SerializeField] private Collider2D jumpingObjectCollider;
        [SerializeField] private Collider2D shadowCollider;
        [SerializeField] private EdgeCollider2D groundCollider;
        [SerializeField] private RectTransform sheepRect;
        [SerializeField] private RectTransform shadowRect;
        [SerializeField] private RectTransform sheepsContainer;
        /// <summary>
        /// Magnitude of the upward impulse given to jumpingObject on each jump.
        /// </summary>
        [SerializeField] private float force;
        [SerializeField] private RectTransform dust;
        [SerializeField] private Canvas canvas;

        public Button CancelButton => cancelButton;
        public Button ConfirmButton => confirmButton;
        public Button CancelConfirmButton => cancelConfirmButton;
        public Button StartDownloadButton => startDownloadButton;
        public GameObject ChooseContentPanel => chooseContentPanel;
        public GameObject DownloadConfirmationPanel => downloadConfirmationPanel;
        public GameObject DownloadProgressPanel => downloadProgressPanel;
        public GameObject LoadingPanel => loadingPanel;
        /// <summary>
        /// Rebuilt by InitToggleStatusesForProgrammes, with one entry per programme status in list
        /// order.
        /// </summary>
        public List<ProgrammeDownloadSelectionView> DownloadSelectionViews { get; } = new();
        /// <summary>
        /// Starts at 1920 but is replaced by the canvas width in InitiateInteractiveDownload. It is
        /// both the tile spacing and the leftward distance after which a layer recycles a tile.
        /// </summary>
        private float offsetDistance = 1920;
        /// <summary>
        /// Canvas-local distance at or below which the jumping sheep counts as having reached the
        /// flock.
        /// </summary>
        private float sheepDistanceRange = 200;
        /// <summary>
        /// Every RectTransform below sheepsContainer, excluding the container itself.
        /// moveSheepsAway reads index 1 and WaitForMinigameCompletionAsync reads index 0.
        /// </summary>
        private RectTransform[] sheeps;
        /// <summary>
        /// Holds the front layer's step only during setup; it is multiplied down per layer, so the
        /// per-layer values live in moveDistances.
        /// </summary>
        private float moveDistance;
        /// <summary>
        /// totalMovedDistance, moveDistances, lastPositions and hasMoved are parallel to
        /// worldContainers and share its indices.
        /// </summary>
        private List<float> totalMovedDistance;
        private List<float> moveDistances;
        private List<Vector2> lastPositions;
        private bool isGrounded;
        private List<bool> hasMoved;
        private bool shouldReachFlock;
        /// <summary>
        /// Time.time of the latest press. TouchedTheGround starts another jump when a landing
        /// follows a press within 0.2 s.
        /// </summary>
        private float lastClickTimer;
        /// <summary>
        /// Amount added to the y scale at the peak of the looping idle bob.
        /// </summary>
        private const float idleAnimDistance = 0.08f;
        private Vector3[] initialWorldContainerPositions;
        private List<Vector3> initialSheepPositions;
        private Vector3 initialSheepContainerPosition;
        /// <summary>
        /// Separators created alongside the selection rows, kept so they can be destroyed on
        /// rebuild.
        /// </summary>
        private readonly List<GameObject> downloadSelectionSeparators = new();
        /// <summary>
        /// Text colours captured before the minigame starts, restored by ResetView after
        /// EndMinigameOnDownloadComplete turns the texts green.
        /// </summary>
        private Color originalDownloadMessageTextColor;
        private Color originalDownloadSizeProgressTextColor;

        #region Zenject
        /// <summary>
        /// Injected by Zenject. Used for jump, landing and completion sounds and for background
        /// music.
        /// </summary>
        [Inject] protected AudioController audioController;
        #endregion
        
        /// <summary>
        /// Read once in Start to decide whether the minigame is built.
        /// </summary>
        [Inject] private readonly FeatureFlags featureFlags;

        /// <summary>
        /// Starts hidden on the loading panel with zeroed progress. Because this object deactivates
        /// itself here, Unity runs Start only when Show first activates it.
        /// </summary>
        private void Awake()
        {
            Hide();
            ShowConfirmButton(false);
            ShowPanel(loadingPanel);

            progressBarFill.fillAmount = 0;
            downloadSizeProgressText.SetParameters(0, 0);
            downloadProgrammeTitleText.gameObject.SetActive(false);
            downloadMessageText.Key = "download-content-progress-initializing";
            
            // Templates stay inactive so only their clones appear in the list.
            downloadSelectionTemplate.gameObject.SetActive(false);
            downloadSelectionSeparatorTemplate.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Reads the QuickPlay flag once, when the view is first shown.
        /// </summary>
        private void Start()
        {
            if (featureFlags.EnableQuickPlay)
            {
                // Runs before the text fields are swapped, so the colours it captures come from
                // the original progress texts.
                InitiateInteractiveDownload();
                // From here on, every write to downloadMessageText and downloadSizeProgressText,
                // including in UpdateDownloadProgress, ResetView and
                // EndMinigameOnDownloadComplete, goes to the interactive panel's texts.
                downloadMessageText = interactiveDownloadMessageText;
                downloadSizeProgressText = interactiveDownloadSizeProgressText;
            }
            else
            {
                interactiveDownloadPanel.SetActive(false);
            }
        }
        
        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Replaces the whole selection list, destroying earlier rows and separators first so
        /// repeated calls don't accumulate clones. An empty list leaves no rows.
        /// </summary>
        public void InitToggleStatusesForProgrammes(List<IProgrammeRemoteContentStatus> programmeStatuses, Func<string, Programme.Model.Programme, bool> gradeIdInProgrammeNeedsDownload)
        {
            foreach (var item in downloadSelectionSeparators)
            {
                Destroy(item.gameObject);
            }
            foreach (var item in DownloadSelectionViews)
            {
                Destroy(item.gameObject);
            }
            downloadSelectionSeparators.Clear();
            DownloadSelectionViews.Clear();

            foreach (var programmeStatus in programmeStatuses)
            {
                InitToggleStatusForProgramme(programmeStatus, gradeIdInProgrammeNeedsDownload);
            }
            // Hides only the final separator so none trails the last row; for example, three
            // statuses give three rows and three separators with the third hidden.
            if (downloadSelectionSeparators.Count > 0)
            {
                downloadSelectionSeparators.Last().gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Clones both templates under their own parents with worldPositionStays false and names
        /// the row after the programme id. When called directly, its separator stays visible, since
        /// only the batch method hides the last one.
        /// </summary>
        public void InitToggleStatusForProgramme(IProgrammeRemoteContentStatus programmeStatus, Func<string, Programme.Model.Programme, bool> gradeIdInProgrammeNeedsDownload)
        {
            var selectionSection = Instantiate(downloadSelectionTemplate, downloadSelectionTemplate.transform.parent,
                false);
            var selectionSeparator = Instantiate(downloadSelectionSeparatorTemplate,
                downloadSelectionSeparatorTemplate.transform.parent, false);
            selectionSection.Populate(programmeStatus, gradeIdInProgrammeNeedsDownload);
            selectionSection.gameObject.name = "selection-view-" + programmeStatus.Programme.Id;
            selectionSection.gameObject.SetActive(true);
            selectionSeparator.SetActive(true);

            downloadSelectionSeparators.Add(selectionSeparator);
            DownloadSelectionViews.Add(selectionSection);
        }

        /// <summary>
        /// Passes the same size to the choose text, to the progress text as "0 of size", and to the
        /// confirm text as a string.
        /// </summary>
        public void UpdateDownloadSize(long size)
        {
            downloadSizeText.SetParameters(size);
            downloadSizeProgressText.SetParameters(0, size);
            downloadSizeConfirmText.SetParameters(size.ToString());
        }

        /// <summary>
        /// Fills the bar from the overall fraction and shows sizes divided by 1024 * 1024, i.e. in
        /// megabytes. The text key is then chosen from the progress step.
        /// </summary>
        public void UpdateDownloadProgress(IRemoteContentService.IContentProgress progress, string programmeLabel, string downloadText)
        {
            progressBarFill.fillAmount = progress.TotalProgress01;
            var downloadedSize = progress.DownloadedSizeBytes / (1024 * 1024);
            var totalSize = progress.TotalDownloadSizeBytes / (1024 * 1024);
            downloadSizeProgressText.SetParameters(downloadedSize, totalSize);
            downloadProgrammeTitleText.SetParameters(programmeLabel);
            downloadProgrammeTitleText.gameObject.SetActive(true);
            downloadSizeProgressText.gameObject.SetActive(true);

            switch (progress.Step)
            {
                case IRemoteContentService.IContentProgress.ProgressStep.Extraction:
                    // Shown extraction amount is the total scaled by the extraction fraction and
                    // rounded up; for example, total 200 with 0.421 gives 84.2, shown as 85.
                    var extractedSize = Math.Ceiling(totalSize * progress.ExtractionProgress01);
                    downloadMessageText.Key = "download-content-progress-extracting";
                    downloadMessageText.SetParameters(downloadText);
                    downloadSizeProgressText.SetParameters(extractedSize, totalSize);
                    break;
                case IRemoteContentService.IContentProgress.ProgressStep.Finish:
                    downloadMessageText.Key = "download-content-progress-finished";
                    // On finish only the message remains; the size line is hidden.
                    downloadSizeProgressText.gameObject.SetActive(false);
                    break;
                case IRemoteContentService.IContentProgress.ProgressStep.Initial:
                    downloadMessageText.Key = "download-content-progress-initializing";
                    break;
                case IRemoteContentService.IContentProgress.ProgressStep.Removal:
                    downloadMessageText.Key = "download-content-progress-removing";
                    downloadMessageText.SetParameters(downloadText);
                    break;
                case IRemoteContentService.IContentProgress.ProgressStep.Download:
                    downloadMessageText.Key = "download-content-progress-downloading";
                    downloadMessageText.SetParameters(downloadText);
                    break;
                // Any step not listed above is shown as downloading.
                default:
                    downloadMessageText.Key = "download-content-progress-downloading";
                    downloadMessageText.SetParameters(downloadText);
                    break;
            }
        }

        /// <summary>
        /// Marks completion by tinting both progress texts green (0, 171, 79 out of 255) and
        /// playing a bell; ResetView restores the captured colours.
        /// </summary>
        public void EndMinigameOnDownloadComplete()
        {
            downloadMessageText.Text.color = new Color(0, 171f / 255, 79f / 255);
            downloadSizeProgressText.Text.color = new Color(0, 171f / 255, 79f / 255);
            audioController.PlayOneShot(AudioIds.Bell);
        }
        
        public void ShowConfirmButton(bool show)
        {
            confirmButton.gameObject.SetActive(show);
        }

        public void ShowCancelButton(bool show)
        {
            cancelButton.gameObject.SetActive(show);
        }

        public void ShowCancelConfirmationButton(bool show)
        {
            cancelConfirmButton.gameObject.SetActive(show);
        }

        /// <summary>
        /// Activates the matching panel and deactivates the other three. An object that is none of
        /// them, such as null, leaves all four hidden.
        /// </summary>
        public void ShowPanel(GameObject panel)
        {
            chooseContentPanel.SetActive(panel == chooseContentPanel);
            downloadConfirmationPanel.SetActive(panel == downloadConfirmationPanel);
            downloadProgressPanel.SetActive(panel == downloadProgressPanel);
            loadingPanel.SetActive(panel == loadingPanel);
        }

        /// <summary>
        /// Sizes the minigame to the canvas. The ground edge collider's first and last points move
        /// to plus and minus half the width; for example, width 1920 gives x = 960 and -960, and a
        /// front-layer step of 1920 / 6 = 320.
        /// </summary>
        private void InitiateInteractiveDownload()
        {
            originalDownloadMessageTextColor = downloadMessageText.Text.color;
            originalDownloadSizeProgressTextColor = downloadSizeProgressText.Text.color;
            
            interactiveDownloadPanel.SetActive(true);
            offsetDistance = canvas.GetComponent<RectTransform>().rect.width;
            float minX = offsetDistance * 0.5f;
            float maxX = -offsetDistance * 0.5f;
            var points = groundCollider.points;
            points[0] = new Vector2(minX, points[0].y);
            points[points.Length - 1] = new Vector2(maxX, points[points.Length - 1].y);
            groundCollider.points = points;
            moveDistance = offsetDistance / 6;

            // Each copy is offset by one and two widths to the right of the original tile, so
            // scrolling left always has a tile ready.
            for (int i = 0; i < worldContainers.Length; i++)
            {
                RectTransform worldContainer = worldContainers[i].transform.GetChild(0).GetComponent<RectTransform>();
                for (int j = 0; j < 2; j++)
                {
                    RectTransform copy = Instantiate(worldContainer, worldContainer.parent);
                    copy.name = worldContainer.name + "_Duplicate" + (j + 1);
                    copy.anchorMin = worldContainer.anchorMin;
                    copy.anchorMax = worldContainer.anchorMax;
                    copy.pivot = worldContainer.pivot;
                    copy.anchoredPosition = new Vector2(worldContainer.anchoredPosition.x + offsetDistance * (j + 1), worldContainer.anchoredPosition.y);
                }
            }
            initialWorldContainerPositions = new Vector3[worldContainers.Length];
            for (int i = 0; i < worldContainers.Length; i++)
            {
                initialWorldContainerPositions[i] = worldContainers[i].anchoredPosition;
            }
            StartIdleAnimation(sheepRect);
            hasMoved = new List<bool>();
            totalMovedDistance = new List<float>();
            lastPositions = new List<Vector2>();
            moveDistances = new List<float>();
            float backgroundMovementMultiplier = 0.6f;
            // Each deeper layer steps 0.6 times the previous one, giving parallax; with width 1920
            // that is 320, 192, 115.2 and so on.
            foreach (RectTransform layer in worldContainers)
            {
                hasMoved.Add(false);
                totalMovedDistance.Add(0f);
                lastPositions.Add(layer.anchoredPosition);
                moveDistances.Add(moveDistance);

                moveDistance *= backgroundMovementMultiplier;
            }

            // Stops the sheep's collider from hitting its shadow's collider.
            if (jumpingObjectCollider != null && shadowCollider != null)
            {
                Physics2D.IgnoreCollision(jumpingObjectCollider, shadowCollider, true);
            }

            initialSheepContainerPosition = sheepsContainer.anchoredPosition;
            sheeps = sheepsContainer.GetComponentsInChildren<RectTransform>();
            sheeps = Array.FindAll(sheeps, child => child != sheepsContainer);
            initialSheepPositions = new List<Vector3>();
            // Recorded in GetComponentsInChildren order; ResetView restores by walking the
            // hierarchy in the same order, so the children must not be reordered or changed in
            // count in between.
            foreach (RectTransform child in sheepsContainer.GetComponentsInChildren<RectTransform>())
            {
                if (child != sheepsContainer.transform)
                {
                    initialSheepPositions.Add(child.anchoredPosition);
                }
            }
            foreach (var sheep in sheeps)
            {
                StartIdleAnimation(sheep);
            }
        }

        /// <summary>
        /// Puts the flock back at its recorded positions and clears the flock-reaching flag, then
        /// restores the text colours and restarts ambience. It depends on lists that
        /// InitiateInteractiveDownload builds.
        /// </summary>
        public void ResetView()
        {
            sheepsContainer.anchoredPosition = initialSheepContainerPosition;
            shouldReachFlock = false;
            RectTransform[] sheepChildren = sheepsContainer.GetComponentsInChildren<RectTransform>();
            int index = 0;
            foreach (RectTransform child in sheepChildren)
            {
                if (child != sheepsContainer.transform)
                {
                    child.anchoredPosition = initialSheepPositions[index];
                    index++;
                }
            }
            downloadMessageText.Text.color = originalDownloadMessageTextColor;
            downloadSizeProgressText.Text.color = originalDownloadSizeProgressTextColor;
            audioController.PlayBackgroundMusic(AudioIds.Ambience);
        }

        /// <summary>
        /// Switches to another canvas and rebuilds the sheep list; offsetDistance and the ground
        /// collider keep the values set from the previous canvas.
        /// </summary>
        public void SetUpReferences(Canvas newCanvas)
        {
            canvas = newCanvas;
            sheeps = sheepsContainer.GetComponentsInChildren<RectTransform>();
            sheeps = Array.FindAll(sheeps, child => child != sheepsContainer);
        }
        
        /// <summary>
        /// Once set, presses move the flock toward the sheep instead of driving it away, and
        /// WaitForMinigameCompletionAsync starts polling for contact.
        /// </summary>
        public void ShouldReachFlock()
        {
            this.shouldReachFlock = true;
        }

        /// <summary>
        /// The press time is always recorded, even mid-air, so a landing soon after can trigger a
        /// jump. Grounded is cleared before anything else so further presses can't start a second
        /// jump until the landing logic sets it again.
        /// </summary>
        public async void OnPointerDown(PointerEventData eventData)
        {
            lastClickTimer = Time.time;
            if (isGrounded)
            {
                SetGroundedStatus(false);
                MoveWorldContainer();
                await moveSheepsAway();
            }
        }
        
        /// <summary>
        /// Called on landing. A press less than 0.2 s before the landing chains straight into the
        /// next jump, without requiring isGrounded.
        /// </summary>
        public async void TouchedTheGround()
        {
            if (Time.time - lastClickTimer < 0.2f)
            {
                SetGroundedStatus(false);
                MoveWorldContainer();
                await moveSheepsAway();
            }
        }

        /// <summary>
        /// Plays a squash, then on its completion the impulse, shrunken shadow, sound and a
        /// stretch-and-settle. Meanwhile the dust and each layer slide left by that layer's step
        /// over one second.
        /// </summary>
        private void MoveWorldContainer()
        {
            sheepRect.DOScale(new Vector3(1.2f, 0.8f, 1f), 0.1f).OnComplete(
                () =>
                {
                    jumpingObject.AddForce(Vector2.up * force, ForceMode2D.Impulse);
                    shadowRect.localScale = new Vector3(0.6f, 0.6f, 1f);
                    audioController.PlayOneShot(AudioIds.Grass);

                    sheepRect.DOScale(new Vector3(0.8f, 1.2f, 1f), 0.2f).SetEase(Ease.OutQuad).OnComplete(() =>
                    {
                        // Scale back to original size
                        sheepRect.DOScale(new Vector3(1f, 1f, 1f), 0.2f);
                    });
                }
            );
            
            // Dust is repositioned beside the sheep only when it is not already showing; otherwise
            // the running dust keeps going from where it is.
            if (!dust.gameObject.activeSelf)
            {
                dust.DOKill();
                dust.gameObject.SetActive(false);
                dust.anchoredPosition = new Vector2(sheepRect.anchoredPosition.x + 26, sheepRect.anchoredPosition.y);
                dust.gameObject.SetActive(true);
            }
            
            dust.DOAnchorPos(dust.anchoredPosition - new Vector2(moveDistances[0], 0),
                    1);

            for (int i = 0; i < worldContainers.Length; i++)
            {
                var worldLayer = worldContainers[i];
                // A per-iteration copy is needed because every lambda would otherwise share the
                // loop variable and see its final value.
                int index = i;
                worldLayer.DOAnchorPos(worldLayer.anchoredPosition - new Vector2(moveDistances[i], 0),
                        1)
                    .OnUpdate(() =>
                    {
                        Vector2 currentPosition = worldLayer.anchoredPosition;
                        // Sums leftward motion frame by frame. Because the total is only reset on
                        // recycling, it builds up across jumps; for example, at width 1920 and
                        // step 320, the front layer recycles during the sixth jump.
                        Vector2 movementDelta = lastPositions[index] - currentPosition;
                        totalMovedDistance[index] += movementDelta.x;
                        lastPositions[index] = currentPosition;

                        // hasMoved allows at most one recycle per tween and is cleared when that
                        // tween completes.
                        if (totalMovedDistance[index] >= offsetDistance && !hasMoved[index])
                        {
                            MoveAndRearrangeChildren(worldLayer);
                            totalMovedDistance[index] = 0f;
                            hasMoved[index] = true;
                        }
                    }).OnComplete(() => hasMoved[index] = false);
            }
        }
        
        /// <summary>
        /// Takes the leftmost tile and places it one width beyond the last tile, then makes it the
        /// last sibling. For example, tiles at 0, 1920 and 3840 move the first to 5760. Layers with
        /// fewer than two children are left as they are.
        /// </summary>
        private void MoveAndRearrangeChildren(RectTransform worldLayer)
        {
            if (worldLayer.childCount > 1)
            {
                var child1 = worldLayer.GetChild(0).GetComponent<RectTransform>();
                var child2 = worldLayer.GetChild(1).GetComponent<RectTransform>();
                var lastChild = worldLayer.GetChild(worldLayer.childCount - 1).GetComponent<RectTransform>();
            
                var newPosition = new Vector2(lastChild.anchoredPosition.x + offsetDistance, child1.anchoredPosition.y);
                child1.anchoredPosition = newPosition;
                child1.SetAsLastSibling();
                child2.SetAsFirstSibling();
            }
        }

        public void SetGroundedStatus(bool status)
        {
            isGrounded = status;
        }

        public void ResetShadowSize()
        {
            shadowRect.localScale = Vector3.one;
        }

        /// <summary>
        /// Landing feedback: sound, dust restarted at the sheep, and a bouncing squash that eases
        /// back to normal scale.
        /// </summary>
        public void Squash()
        {
            audioController.PlayOneShot(AudioIds.Grass);
            dust.DOKill();
            dust.gameObject.SetActive(false);
            dust.anchoredPosition = sheepRect.anchoredPosition;
            dust.gameObject.SetActive(true);
            sheepRect.DOScale(new Vector3(1.2f, 0.8f, 1f), 0.2f)
                .SetEase(Ease.OutBounce)
                .OnComplete(() =>
                {
                    sheepRect.DOScale(new Vector3(1f, 1f, 1f), 0.2f);
                    return;
                });
        }
        
        /// <summary>
        /// Loops forever, yoyoing the y scale up by idleAnimDistance every half second. The random
        /// 0 to 1 s delay keeps the sheep from bobbing in unison.
        /// </summary>
        private void StartIdleAnimation(RectTransform rect)
        {
            float animDistance = idleAnimDistance;
            float randomDelay = Random.Range(0f, 1f);
            
            rect.DOBlendableScaleBy(new Vector3(0, animDistance, 0), 0.5f)
            .SetDelay(randomDelay)
            .SetEase(Ease.InOutSine)
                .SetLoops(-1, LoopType.Yoyo);
        }

        /// <summary>
        /// Measures, in canvas space, how far the second flock entry is from the right edge. For
        /// example, width 1920 and x 600 give 960 - 600 = 360, and each sheep then hops that far
        /// right over 1 to 2 s.
        /// </summary>
        private async UniTask moveSheepsAway()
        {
            List<UniTask> tasks = new();
            RectTransform sheepTransform = sheeps[1];
            Vector2 localPoint =
                canvas.GetComponent<RectTransform>().InverseTransformPoint(sheepTransform.position);
            float distanceToMove = (offsetDistance / 2) - localPoint.x;
            // When the flock should be reached or is under 150 units from the edge, the whole
            // container shifts left by the front layer's step and the method returns without
            // waiting.
            if (shouldReachFlock || distanceToMove < 150)
            {
                sheepsContainer.DOAnchorPos(sheepsContainer.anchoredPosition - new Vector2(moveDistances[0], 0), 1);
                    return;
            }

            foreach (RectTransform sheep in sheeps)
            {
                float baseTime = Random.Range(1f, 2f);
                float maxRandomDelay = Random.Range(0f, 0.3f);
                Vector2 movement = new Vector2(distanceToMove, 0f);

                UniTaskCompletionSource<bool> completionSource = new UniTaskCompletionSource<bool>();

                Sequence sheepSequence = DOTween.Sequence();
                Tween sheepMove = sheep.DOBlendableMoveBy(movement, baseTime).SetEase(Ease.Linear);
                sheepSequence.Insert(0f, sheepMove);
                float jumpFrequency = 0.1f;
                float jumpHeight = 20f;
                // Loop count is always even, so each sheep ends at its starting height; for
                // example, baseTime 1.5 gives (int)(1.5 / 0.2) = 7, times 2 is 14 half-hops of 0.1
                // s, or 1.4 s.
                Tween sheepJump = sheep.DOBlendableMoveBy(new Vector2(0f, jumpHeight), jumpFrequency)
                    .SetLoops((int)(baseTime / (jumpFrequency * 2)) * 2, LoopType.Yoyo)
                    .SetEase(Ease.InOutQuad);
                sheepSequence.Insert(0f, sheepJump);
                // Each sheep's sequence completes its own source, so the await below finishes only
                // when every sheep has stopped.
                sheepSequence.SetDelay(maxRandomDelay).OnComplete(() => completionSource.TrySetResult(true));
                tasks.Add(completionSource.Task);
            }

            await UniTask.WhenAll(tasks);
        }

        /// <summary>
        /// Converts both world positions to screen points and then into the canvas's local space,
        /// so the range is measured in canvas units rather than world units.
        /// </summary>
        private bool IsSheepInRange(RectTransform rect1, RectTransform rect2, Canvas canvas, float range)
        {
            Vector3 screenPoint1 = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, rect1.position);
            Vector3 screenPoint2 = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, rect2.position);

            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.transform as RectTransform, screenPoint1,
                canvas.worldCamera, out Vector2 localPoint1);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.transform as RectTransform, screenPoint2,
                canvas.worldCamera, out Vector2 localPoint2);

            float distance = Vector2.Distance(localPoint1, localPoint2);
            return distance <= range;
        }

        /// <summary>
        /// Polls every half second while the flock should be reached; on contact it stops the music
        /// and completes the source. If the flag is false on entry or gets cleared, it simply waits
        /// for the source to be completed elsewhere.
        /// </summary>
        public async UniTask WaitForMinigameCompletionAsync(UniTaskCompletionSource<bool> minigameCompletionSource)
        {
            while (shouldReachFlock)
            {
                await UniTask.Delay(TimeSpan.FromSeconds(0.5));
                if (IsSheepInRange(sheepRect, sheeps[0], canvas, sheepDistanceRange))
                {
                    StopMusic();
                    minigameCompletionSource.TrySetResult(true);
                    break;
                }
            }
            await minigameCompletionSource.Task;
        }
        
        /// <summary>
        /// Stops the background music, for example the ambience started by ResetView.
        /// </summary>
        public void StopMusic()
        {
            audioController.StopBackgroundMusic();
        }
    }
}
