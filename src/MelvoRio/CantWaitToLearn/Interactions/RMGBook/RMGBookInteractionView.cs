/*
 * Renders an interactive picture book: a front cover, a stack of two-sided page spreads built from
 * book data, and a back cover, with animated transitions between them. Init starts InitAsync
 * without awaiting it; InitAsync clears old pages, fills the cover, then instantiates one
 * BookPageView per supported page in book order and numbers them. Page views report navigation and
 * answers only through the NextPageRx, PreviousPageRx and SubmittedAnswerRx subjects, so page
 * turning is left to whoever subscribes. Once all pages exist, the font size of the longest text
 * is copied to every other text so the book reads at one size.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using IEnumerableExtensions;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using MelvoRio.CantWaitToLearn.Interactions.Shared.ReadingMiniGames;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.RMGBook
{
    public class RMGBookInteractionView : BaseInteractionView
    {
        [Inject] protected DiContainer diContainer;
        [Inject] protected WordsPhonicsLettersMediaProvider wordsMediaProvider;
        [Inject] protected BooksMediaProvider booksMediaProvider;
        [Inject][HideInInspector] public AudioController audioController;

        [Header("Book general")]
        [SerializeField] private Button bookStartButton;
        [SerializeField] private GameObject bookFront;
        [SerializeField] private GameObject bookBack;
        [SerializeField] private TMP_Text bookTitle;
        [SerializeField] private TMP_Text bookAuthor;
        [SerializeField] private Image bookCoverImage;
        [SerializeField] private SoundButton coverSoundButton;

        [Header("Book pages")]
        [SerializeField] private BookPageView booPagePrefab;
        [SerializeField] private Transform pagesContainer;
        [SerializeField] private Transform bookContainer;
        [SerializeField] private CanvasGroup CoverCanvasGroup;
        [SerializeField] private CanvasGroup spreadCanvasGroup;
        [SerializeField] private CanvasGroup BackCanvasGroup;
        [SerializeField] private Image bookContainerImage;

        [Header("other")]
        [SerializeField] private Sprite backgroundImageMiddle;
        [SerializeField] private Sprite backgroundImageStart;
        [SerializeField] private Sprite backgroundImageEnd;

        [SerializeField] private FitImageToParent fitImageToParent;

        /// <summary>
        /// Emits the Answer of whichever answer button is clicked on any question page; that
        /// button's feedback component is stored in lastClickedButton just before the emit.
        /// </summary>
        public ISubject<MelvoRio.CantWaitToLearn.Interactions.ReadingContent.BookData.PageQuestion.Answer> SubmittedAnswerRx =
            new Subject<MelvoRio.CantWaitToLearn.Interactions.ReadingContent.BookData.PageQuestion.Answer>();
        /// <summary>
        /// Both navigation subjects emit 1 on every click, whichever page's previous or next
        /// control was pressed.
        /// </summary>
        public ISubject<int> PreviousPageRx = new Subject<int>();
        public ISubject<int> NextPageRx = new Subject<int>();

        /// <summary>
        /// Instance-level flag: only the first ShowFrontCover call on this view bounces the book,
        /// and later calls, including those made when re-initialising, slide the covers instead.
        /// </summary>
        private bool firstTimeBookOpen = true;

        private List<BookPageView> bookPages;
        public List<BookPageView> BookPages => bookPages;
        public Button BookStartButton => bookStartButton;

        // for uniform font size for all texts in the book
        private TMP_Text largestTextComponent;
        /// <summary>
        /// Character count of largestTextComponent's text; it is reset to 0 on each init so a
        /// previous book's text cannot win.
        /// </summary>
        private int largestTextLength;

        /// <summary>
        /// Returns an already-completed task while InitAsync is still running, so awaiting Init
        /// does not guarantee that BookPages is filled or that the cover image has loaded.
        /// </summary>
        public UniTask Init(BookData data)
        {
            // Fire-and-forget the async work
            InitAsync(data).Forget();
            return UniTask.CompletedTask;
        }

        private async UniTask InitAsync(BookData data)
        {
            // A fresh list replaces the old one, so page views and their numbering start from zero
            // on each init.
            bookPages = new List<BookPageView>();
            // for uniform font size for all texts in the book
            largestTextComponent = null;
            largestTextLength = 0;

            ShowFrontCover();

            // Unity's Destroy takes effect at the end of the frame, so old page objects can still
            // be children while the new ones are instantiated.
            foreach (Transform pageObj in pagesContainer)
            {
                Destroy(pageObj.gameObject);
            }
            bookTitle.text = data.Title;
            bookAuthor.text = data.FrontCredits;
            // When there is no cover audio, the cover sound button is hidden and not initialised.
            bool audioAvailable = data.CoverAudio != null;
            coverSoundButton.gameObject.SetActive(audioAvailable);
            if (audioAvailable)
            {
                await coverSoundButton.Init(new BookAudioEntry()
                {
                    AudioReference = data.CoverAudio,
                });
            }

            // With a cover illustration, the author credit is hidden and the image stays off until
            // its sprite has loaded, then it is shown along with the title; without one, only the
            // credit is shown and the image is cleared.
            if (data.CoverIllustration != null)
            {
                bookAuthor.enabled = false;
                bookCoverImage.enabled = false;
                bookCoverImage.sprite = await booksMediaProvider.GetBookImage(data.CoverIllustration);
                bookTitle.enabled = true;
                bookCoverImage.enabled = true;
                bookCoverImage.gameObject.SetActive(true);
            }
            else
            {
                bookAuthor.enabled = true;
                bookCoverImage.enabled = false;
                bookCoverImage.sprite = null;
            }

            // Pages are processed one at a time in book order, and each render is awaited, so
            // creation order equals reading order.
            foreach (var page in data.Pages)
            {
                switch (page)
                {
                    // A text page puts its illustration on the left and its text and audio on the
                    // right; if there is no audio, RightAudioId is null.
                    case BookData.PageText pageText:
                        {
                            var pageData = new PageData()
                            {
                                LeftImage = pageText.Illustration,
                                RightText = pageText.Text,
                                RightAudioId = pageText.Audio?.hash,
                            };

                            await RenderTextPage(pageData);
                            break;
                        }
                    case BookData.DoubleText doubleText:
                        {
                            var pageData = new PageData()
                            {
                                LeftText = doubleText.FirstText,
                                RightText = doubleText.SecondText,
                                LeftAudioId = doubleText.FirstAudio?.hash,
                                RightAudioId = doubleText.SecondAudio?.hash,
                            };
                            await RenderTextPage(pageData);
                            break;
                        }
                    case BookData.PageQuestion pageQuestion:
                        {
                            await RenderQuestionPage(pageQuestion);
                            break;
                        }
                    // Word-list pages use the word's picture, spelling and audio and are rendered
                    // with the words media provider rather than the books one; a null Word leaves
                    // all three null.
                    case BookData.PageWordList pageWordList:
                        {
                            var pageData = new PageData()
                            {
                                LeftImage = pageWordList.Word?.Illustration,
                                RightText = pageWordList.Word?.Spelling,
                                RightAudioId = pageWordList.Word?.Audio?.hash,
                            };
                            await RenderWordListPage(pageData);
                            break;
                        }
                    case BookData.PageLicense pageLicense:
                        {
                            // show the attribution as a page with two text components
                            var pageData = new PageData()
                            {
                                licenseUpperText = pageLicense.LicenseUpperText,
                                licenseBottomText = pageLicense.LicenseBottomText,
                            };
                            await RenderTextPage(pageData);
                            break;
                        }
                    default:
                        // Unknown page types create no view, so they get no page numbers and do
                        // not count toward page names.
                        Debug.LogWarning($"[{GetType().Name}] Unhandled page type for page with id: {page.Id}");
                        break;
                }
            }

            // Until a question answer is clicked, lastClickedButton points at the book container's
            // feedback component.
            lastClickedButton = bookContainer.GetComponent<ButtonPosNegFeedback>();

            // Set page numbers
            foreach (var (pageView, index) in bookPages.WithIndex())
            {
                // Each view is one spread carrying two numbers: index 0 gets 2 and 3, index 1 gets
                // 4 and 5.
                int pageNumberLeft = 2 * index + 2;
                int PageNumberRight = pageNumberLeft + 1;
                pageView.SetPageNumbers(pageNumberLeft, PageNumberRight);
            }

            // for uniform font size for all texts in the book
            foreach (var page in bookPages)
            {
                foreach (var textComponent in page.GetTextComponents())
                {
                    int currentLength = textComponent.text.Length;
                    // Length is counted in characters, and only a strictly longer text replaces
                    // the current one, so on a tie the first text found wins.
                    if (currentLength > largestTextLength)
                    {
                        largestTextLength = currentLength;
                        largestTextComponent = textComponent;
                    }
                }
            }

            // Apply uniform font size to all other text components
            ApplyUniformFontSizeToAllPages();
        }

        public void SetBackgroundImage(string pageLocation)
        {
            // Any value other than the three known names, including null, falls back to the middle
            // background.
            switch (pageLocation)
            {
                case "first":
                    bookContainerImage.sprite = backgroundImageStart; break;
                case "middle":
                    bookContainerImage.sprite = backgroundImageMiddle; break;
                case "last":
                    bookContainerImage.sprite = backgroundImageEnd; break;
                default:
                    bookContainerImage.sprite = backgroundImageMiddle; break;
            }
        }

        public void ShowFirstPage()
        {
            // The covers start sliding at once, while the alpha switches happen instantly after
            // 0.5 s because duration is 0 and delay is 0.5; each Move also queues a slide sound,
            // so three sounds play here.
            Move(true, bookFront, 0f);
            Move(false, bookBack, 0f);
            AnimateAlpha(CoverCanvasGroup, 0f, 0f, 0.5f);
            AnimateAlpha(spreadCanvasGroup, 1f, 0f, 0.5f);
            AnimateAlpha(BackCanvasGroup, 0f, 0f, 0.5f);
            PlaySoundAsync(0.5f, AudioIds.CloseBook).Forget();
        }

        public void ShowBackCover()
        {
            // Here the slides wait 0.5 s, but the canvas switch and the close sound happen
            // immediately.
            Move(true, bookBack, 0.5f);
            Move(false, bookFront, 0.5f);
            AnimateAlpha(CoverCanvasGroup, 0f, 0f, 0f);
            AnimateAlpha(spreadCanvasGroup, 0f, 0f, 0f);
            AnimateAlpha(BackCanvasGroup, 1f, 0f, 0f);
            PlaySoundAsync(0f, AudioIds.CloseBook).Forget();

        }

        public void ShowFrontCover()
        {
            AnimateAlpha(CoverCanvasGroup, 1f, 0f, 0f);
            AnimateAlpha(spreadCanvasGroup, 0f, 0f, 0f);
            AnimateAlpha(BackCanvasGroup, 0f, 0f, 0f);

            // Move offsets are relative to the current position, so each slide here reverses one
            // made by ShowFirstPage; where the covers rest depends on the order in which these
            // methods are called.
            if (firstTimeBookOpen)
            {
                BounceBook();
                PlaySoundAsync(0f, AudioIds.FlipBookPages).Forget();
                firstTimeBookOpen = false;
            }
            else
            {
                Move(false, bookFront, 0.5f);
                Move(true, bookBack, 0.5f);
                PlaySoundAsync(0f, AudioIds.CloseBook).Forget();
            }

        }

        private async UniTask RenderTextPage(PageData pageData)
        {
            // Instantiating through the DI container lets the page's injected fields be filled.
            var pageView = diContainer.InstantiatePrefab(booPagePrefab, pagesContainer);
            // The name uses Count + 1 before the view is added, so the first page is named Book
            // Page 1.
            pageView.name = $"Book Page {bookPages.Count + 1}";
            // Moving each new page to the front of the sibling list places later pages behind
            // earlier ones, since Unity UI draws later siblings on top; the first page ends up
            // drawn topmost.
            pageView.transform.SetAsFirstSibling();
            var newBookPageView = pageView.GetComponent<BookPageView>();
            await newBookPageView.InitWithData(pageData, booksMediaProvider);
            newBookPageView.NextButton.OnClickAsObservable().Subscribe(_ =>
            {
                NextPageRx.OnNext(1);
            });
            newBookPageView.PrevButton.OnClickAsObservable().Subscribe(_ =>
            {
                PreviousPageRx.OnNext(1);
            });
            bookPages.Add(newBookPageView);
        }


        private async UniTask RenderWordListPage(PageData pageData)
        {
            var pageView = diContainer.InstantiatePrefab(booPagePrefab, pagesContainer);
            pageView.name = $"Book Page {bookPages.Count + 1}";
            pageView.transform.SetAsFirstSibling();
            var newBookPageView = pageView.GetComponent<BookPageView>();
            // Only word-list pages load their media through wordsMediaProvider.
            await newBookPageView.InitWithData(pageData, wordsMediaProvider);
            newBookPageView.NextButton.OnClickAsObservable().Subscribe(_ =>
            {
                NextPageRx.OnNext(1);
            });
            newBookPageView.PrevButton.OnClickAsObservable().Subscribe(_ =>
            {
                PreviousPageRx.OnNext(1);
            });
            bookPages.Add(newBookPageView);
        }

        private async UniTask RenderQuestionPage(BookData.PageQuestion pageQuestion)
        {
            var pageView = diContainer.InstantiatePrefab(booPagePrefab, pagesContainer);
            pageView.name = $"Question Page {bookPages.Count + 1}";
            pageView.transform.SetAsFirstSibling();
            var newBookPageView = pageView.GetComponent<BookPageView>();
            // Question pages initialise from the question itself, without a media provider.
            await newBookPageView.InitWithData(pageQuestion);

            // The feedback component is stored before the answer is emitted, so subscribers
            // reacting to the answer already find it in lastClickedButton.
            newBookPageView.AnswerClickedRx.Subscribe(button =>
            {
                lastClickedButton = button.GetComponent<ButtonPosNegFeedback>();
                SubmittedAnswerRx.OnNext(button.Answer);
            });
            // Forward navigation on a question page comes from nextButtonClickAfterTextConversion
            // rather than the NextButton click used on other pages.
            newBookPageView.nextButtonClickAfterTextConversion.Subscribe(_ =>
            {
                NextPageRx.OnNext(1);
            });
            newBookPageView.PrevButton.OnClickAsObservable().Subscribe(_ =>
            {
                PreviousPageRx.OnNext(1);
            });

            bookPages.Add(newBookPageView);
        }

        private void AnimateAlpha(CanvasGroup targetCanvas, float targetAlpha, float duration, float delay = 0)
        {
            targetCanvas.DOFade(targetAlpha, duration).SetDelay(delay).SetEase(Ease.InOutSine);
            // Raycast blocking changes at once, not when the fade ends: a group fading out stops
            // taking input immediately, and a group fading in takes input during its delay.
            targetCanvas.blocksRaycasts = targetAlpha != 0;
        }

        private void Move(bool moveRight, GameObject targetObject, float delay = 0.5f)
        {
            // Each slide moves the object by half its rect width; for a rect 800 wide, that is 400
            // along x.
            float movementUnit = 0.5f * targetObject.GetComponent<RectTransform>().rect.width;
            Vector3 currentPosition = targetObject.transform.position;

            Vector3 newPosition = moveRight
                ? currentPosition + new Vector3(movementUnit, 0, 0)
                : currentPosition - new Vector3(movementUnit, 0, 0);
            // The tween lasts 0.5 s after the delay, and a slide sound is queued with the same
            // delay.
            targetObject.transform.DOMove(newPosition, 0.5f).SetDelay(delay).SetEase(Ease.OutQuad);
            PlaySoundAsync(delay, AudioIds.SlideBook).Forget();
        }

        public async UniTask PlaySoundAsync(float delay, AudioIds audioID)
        {
            // The delay is given in seconds and converted to milliseconds: 0.5 becomes 500.
            await UniTask.Delay((int)(delay * 1000));

            // No sound plays if no AudioController was injected.
            audioController?.PlayOneShot(audioID);
        }

        private void BounceBook()
        {
            float bounceUp = 1.5f;
            float duration = 0.5f;
            // The front cover jumps to 1.5 times its current scale and then bounces to Vector3.one
            // over 0.5 s, so it ends at unit scale whatever its starting scale.
            Vector3 newScale = bookFront.transform.localScale*bounceUp;
            bookFront.transform.localScale = newScale;
            bookFront.transform.DOScale(Vector3.one, duration).SetEase(Ease.OutBounce);
        }

        //uniform font size for all pages
        private void ApplyUniformFontSizeToAllPages()
        {
            // Nothing happens for a book with no text components.
            if (largestTextComponent == null) return;

            // fort size of the largest text component from that calculated through auto font size adjustment:
            float uniformFontSize = largestTextComponent.fontSize;

            foreach (var page in bookPages)
            {
                foreach (var textComponent in page.GetTextComponents())
                {
                    // The longest text keeps auto-sizing, so its size stays the one the others
                    // copy.
                    if (textComponent != largestTextComponent)
                    {
                        // Auto-sizing is turned off first; otherwise it would recompute the size
                        // and override the copied value.
                        textComponent.enableAutoSizing = false;
                        textComponent.fontSize = uniformFontSize;


                        // Rebuilds the text mesh now so the new size shows without waiting for the
                        // next layout update.
                        textComponent.ForceMeshUpdate();
                    }
                }
            }
        }
    }
}
