/*
 * Shows one two-sided book spread, holding either content from a PageData or a multiple-choice
 * question. The PageData overloads pick a layout from which text, image and license fields are set
 * and toggle the matching containers. They then load images through the given media provider, fill
 * and rewrap the text, and prepare the sound buttons. The question overload fills up to three
 * AnswerButtons and republishes their clicks on AnswerClickedRx; after TurnQuestionButtonsToText,
 * next-button clicks arrive on nextButtonClickAfterTextConversion. AnimateOut followed by
 * AnimateIn turns a page by rotating one half edge-on and bringing the other half back flat.
 */
using System;
using System.Collections.Generic;
using UniRx;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;
using MelvoRio.CantWaitToLearn.Audio;
using TMPro;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using System.Linq;
using static MelvoRio.CantWaitToLearn.Interactions.ReadingContent.BookData;
using MelvoRio.CantWaitToLearn.Interactions.Shared.ReadingMiniGames;
using MelvoRio.CantWaitToLearn.Content;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.RMGBook
{

	public class BookPageView : MonoBehaviour
	{

		#region Book page elements

		[SerializeField] private Transform leftSide;
		[SerializeField] private Transform rightSide;

		/// <summary>
		/// Active for every page type except QuestionAnswers. The questionAnswersElementsContainers
		/// are the reverse, and ShowCorrectContainers sets both.
		/// </summary>
		[SerializeField] private List<GameObject> bookPageElementsContainer;
		[SerializeField] private List<GameObject> questionAnswersElementsContainers;

		[SerializeField] private Button nextButton;
		[SerializeField] private Button prevButton;
		[SerializeField] private FitImageToParent fitImageToParent = null;

		#endregion


		#region Book page elements - Book text

		[Header("Page elements ImageText")]

		[SerializeField] private Image leftPageImage;
		[SerializeField] private Image rightPageImage;

		[SerializeField] private GameObject leftImagePageMask;
		[SerializeField] private GameObject rightImagePageMask;

		[SerializeField] private TMP_Text leftPageText;
		[SerializeField] private TMP_Text rightPageText;

		[SerializeField] private TMP_Text licenseUpperText;
		[SerializeField] private TMP_Text licenseBottomText;

		[SerializeField] private SoundButton leftSoundButton;
		[SerializeField] private SoundButton rightSoundButton;

		[SerializeField] private TMP_Text pageNumberLeftText;
		[SerializeField] private TMP_Text pageNumberRightText;

		#endregion


		#region Book page elements - Question Answers

		[Header("Page elements QuestionAnswers")]

		[SerializeField] private TMP_Text questionText;
		[SerializeField] private AnswerButton answerButton1;
		[SerializeField] private AnswerButton answerButton2;
		[SerializeField] private AnswerButton answerButton3;
		/// <summary>
		/// Emits the clicked AnswerButton, whose Answer tells the listener which choice was made
		/// and whether it is correct.
		/// </summary>
		public ISubject<AnswerButton> AnswerClickedRx = new Subject<AnswerButton>();
		public Subject<Unit> nextButtonClickAfterTextConversion = new Subject<Unit>();
        #endregion

        /// <summary>
        /// Decides which containers, image masks and texts are used. It is set from pageData by
        /// GetPageTypeByData, or forced to QuestionAnswers by the question overload.
        /// </summary>
        private BookPageType pageType;
        private PageData pageData;

        private AnswerButton[] answerButtons;
        /// <summary>
        /// Holds the forwarding subscriptions to the answer buttons, so a new question can drop the
        /// old ones.
        /// </summary>
        private readonly CompositeDisposable answerSubscriptions = new CompositeDisposable();
        private IDisposable nextButtonSubscription;

        


        public Button NextButton { get => nextButton; }
        public Button PrevButton { get => prevButton; }

        [Inject, HideInInspector] public AudioController audioController;

        /// <summary>
        /// Texts are cleared first so a reused view never shows the previous page's words. Sprites
        /// are only replaced when the page has an image on that side; the image masks control
        /// whether they are seen. Sound buttons are started without awaiting, so this returns
        /// before they finish loading.
        /// </summary>
        public async UniTask InitWithData(PageData pageData, BooksMediaProvider mediaProvider)
        {
            this.pageData = pageData;
            this.pageType = GetPageTypeByData(pageData);

            this.rightPageText.text = "";
            this.leftPageText.text = "";
            this.licenseUpperText.text = "";
            this.licenseBottomText.text = "";

            ShowCorrectContainers();

            // The left image is only used for the ImageImage and ImageText layouts. Because
            // GetPageTypeByData falls back to ImageText, a page with neither a text pair nor a
            // license also comes here.
            if (this.pageType == BookPageType.ImageImage || this.pageType == BookPageType.ImageText)
            {
                if (pageData.LeftImage != null) // LeftImage
                {
                    this.leftPageImage.sprite = await mediaProvider.GetBookImage(pageData.LeftImage);
                    this.leftPageImage.enabled = true;
                    var imageTransform = this.leftPageImage.gameObject.GetComponent<RectTransform>();
                    this.fitImageToParent.FitImage(imageTransform);
                }
            }

            if (this.pageType == BookPageType.ImageImage || this.pageType == BookPageType.TextImage)
            {
                if (pageData.RightImage != null) // RightImage
                {
                    this.rightPageImage.sprite = await mediaProvider.GetBookImage(pageData.RightImage);
                    this.rightPageImage.enabled = true;
                    var imageTransform = this.rightPageImage.gameObject.GetComponent<RectTransform>();
                    this.fitImageToParent.FitImage(imageTransform);
                }
            }

            // Figure out which text to show based on PageType
            if (this.pageType == BookPageType.TextText)
            {
                leftPageText.text = pageData.LeftText; // LEFT text
                this.PreventWidows(leftPageText);
                // The text's bottom edge is raised from 100 to 200 when that side has an audio id.
                // That is also the case in which InitBookAudioButtons shows that side's sound
                // button.
                leftPageText.rectTransform.offsetMin = new Vector2(leftPageText.rectTransform.offsetMin.x, string.IsNullOrEmpty(pageData.LeftAudioId) ? 100 : 200);
                rightPageText.text = pageData.RightText; // RIGHT text
                this.PreventWidows(rightPageText);
                rightPageText.rectTransform.offsetMin = new Vector2(rightPageText.rectTransform.offsetMin.x, string.IsNullOrEmpty(pageData.RightAudioId) ? 100 : 200);
            }
            else if (this.pageType == BookPageType.ImageText)
            {
                this.rightPageText.text = this.pageData.RightText; // RIGHT text
                this.PreventWidows(rightPageText);
                this.rightPageText.rectTransform.offsetMin = new Vector2(rightPageText.rectTransform.offsetMin.x, string.IsNullOrEmpty(pageData.RightAudioId) ? 100 : 200);
            }
            else if (this.pageType == BookPageType.TextImage)
            {
                this.leftPageText.text = this.pageData.LeftText; // LEFT text
                this.PreventWidows(leftPageText);
                this.leftPageText.rectTransform.offsetMin = new Vector2(leftPageText.rectTransform.offsetMin.x, string.IsNullOrEmpty(pageData.LeftAudioId) ? 100 : 200);
            }
            else if (this.pageType == BookPageType.License)
            {
                this.licenseUpperText.text = this.pageData.licenseUpperText;
                this.PreventWidows(licenseUpperText);
                this.licenseBottomText.text = this.pageData.licenseBottomText;
                // Both license texts are rewrapped, while the page texts stay blank from the
                // clearing above.
                this.PreventWidows(licenseBottomText);
            }

            InitBookAudioButtons();

        }

        /// <summary>
        /// Follows the same flow as the book overload, but takes images from the words provider,
        /// builds word audio entries and uses other bottom offsets. It has no TextText branch, so
        /// such a page keeps both texts empty.
        /// </summary>
        public async UniTask InitWithData(PageData pageData, WordsPhonicsLettersMediaProvider mediaProvider) // Init for WordView
        {
            this.pageData = pageData;
            this.pageType = GetPageTypeByData(pageData);

            this.rightPageText.text = "";
            this.leftPageText.text = "";
            this.licenseUpperText.text = "";
            this.licenseBottomText.text = "";

            ShowCorrectContainers();

            if (this.pageType == BookPageType.ImageImage || this.pageType == BookPageType.ImageText)
            {
                if (pageData.LeftImage != null) // LeftImage
                {
                    this.leftPageImage.sprite = await mediaProvider.GetWordImage(pageData.LeftImage);
                    this.leftPageImage.enabled = true;
                    var imageTransform = this.leftPageImage.gameObject.GetComponent<RectTransform>();
                    this.fitImageToParent.FitImage(imageTransform);
                }
            }

            if (this.pageType == BookPageType.ImageImage || this.pageType == BookPageType.TextImage)
            {
                if (pageData.RightImage != null) // RightImage
                {
                    this.rightPageImage.sprite = await mediaProvider.GetWordImage(pageData.RightImage);
                    this.rightPageImage.enabled = true;
                    var imageTransform = this.rightPageImage.gameObject.GetComponent<RectTransform>();
                    this.fitImageToParent.FitImage(imageTransform);
                }
            }


            if (this.pageType == BookPageType.ImageText)
            {
                this.rightPageText.text = this.pageData.RightText; // RIGHT text
                this.PreventWidows(rightPageText);
                // For example, with a right audio id the bottom offset is 310, and without one it
                // is 120. The left side below uses 240 and 60.
                this.rightPageText.rectTransform.offsetMin = new Vector2(rightPageText.rectTransform.offsetMin.x, string.IsNullOrEmpty(pageData.RightAudioId) ? 120 : 310);
            }
            else if (this.pageType == BookPageType.TextImage)
            {
                this.leftPageText.text = this.pageData.LeftText; // LEFT text
                this.PreventWidows(leftPageText);
                this.leftPageText.rectTransform.offsetMin = new Vector2(leftPageText.rectTransform.offsetMin.x, string.IsNullOrEmpty(pageData.LeftAudioId) ? 60 : 240);
            }
            else if (this.pageType == BookPageType.License)
            {
                this.licenseUpperText.text = this.pageData.licenseUpperText;
                this.PreventWidows(licenseUpperText);
                this.licenseBottomText.text = this.pageData.licenseBottomText;
                this.PreventWidows(licenseBottomText);
            }

            InitWordAudioButtons();

        }

        /// <summary>
        /// Only as many buttons as there are answers are set up, capped at three. Each call replaces
        /// the subscriptions from the previous call, so reusing the view for a second question
        /// forwards each click once.
        /// </summary>
        public UniTask InitWithData(PageQuestion pageQuestion)
        {
            // Set before ShowCorrectContainers so only the question containers show. pageData is
            // left as it was.
            pageType = BookPageType.QuestionAnswers;

            ShowCorrectContainers();

            this.questionText.text = pageQuestion.Text;

            // Clear disposes the previous question's forwarding subscriptions before new ones are
            // added.
            answerSubscriptions.Clear();
            this.answerButtons = new[] { answerButton1, answerButton2, answerButton3 };
            // With two answers, only buttons 1 and 2 are initialised and button 3 keeps whatever
            // it had. With five answers, the extra two are ignored.
            for (int i = 0; i < Mathf.Min(pageQuestion.Answers.Count, answerButtons.Length); i++)
            {
                var answerButton = this.answerButtons[i];
                var answer = pageQuestion.Answers[i];
                answerButton.InitWithData(answer);
                // answerButton is declared inside the loop, so each lambda forwards its own
                // button.
                answerButton.ButtonClickRx.Subscribe(_ => { AnswerClickedRx.OnNext(answerButton); }).AddTo(answerSubscriptions);
            }
            // Completes synchronously.
            return UniTask.CompletedTask;

        }

        /// <summary>
        /// Must be called after InitWithData(PageQuestion); answerButtons is null until then. Each
        /// call replaces the previous subscription to the next button.
        /// </summary>
        public UniTask TurnQuestionButtonsToText()
        {
            foreach (var ab in answerButtons)
            {
                ab.TurnButtonToText();
            }
            nextButtonSubscription?.Dispose();
            // The event keeps firing on every next click until this method runs again.
            nextButtonSubscription = this.nextButton.OnClickAsObservable().Subscribe(_ => { nextButtonClickAfterTextConversion.OnNext(Unit.Default); });
            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Turn out and set to default state
        /// </summary>
        public async UniTask AnimateOut(bool nextPage) // nextPage or previousPage: determined by value in parameter
        {
            // For the next page, the right half is reset to flat and swings to -90 degrees about
            // Y, so it ends edge-on and disappears. For the previous page, the left half does the
            // same at +90. Each turn takes 0.3 seconds.
            if (nextPage)
            {
                this.rightSide.eulerAngles = new Vector3(0, 0, 0);
                await this.rightSide.DORotate(new Vector3(0, -90, 0), 0.3f).Play();
            }
            else
            {
                this.leftSide.eulerAngles = new Vector3(0, 0, 0);
                await this.leftSide.DORotate(new Vector3(0, 90, 0), 0.3f).Play();
            }
            // add sound effect
            this.audioController?.PlayOneShot(AudioIds.BookFlip);
        }

        /// <summary>
        /// Animate a page turn into page
        /// </summary>
        public async UniTask AnimateIn(bool nextPage) // nextPage or previousPage: determined by value in parameter
        {
            if (nextPage)
            {
                // Mirrors AnimateOut: after a forward turn, the left half starts edge-on at 90
                // degrees and opens to flat. Together the two calls look like one page turning
                // from right to left.
                this.leftSide.eulerAngles = new Vector3(0, 90, 0);
                await this.leftSide.DORotate(new Vector3(0, 0, 0), 0.3f).Play();
            }
            else
            {
                this.rightSide.eulerAngles = new Vector3(0, -90, 0);
                await this.rightSide.DORotate(new Vector3(0, 0, 0), 0.3f).Play();
            }
        }

        /// <summary>
        /// Plays at most one side, and the left audio wins when both sides have an id. Uses the
        /// pageData from the last PageData init.
        /// </summary>
        public void PlayAudioOnPage()
        {
            if (!string.IsNullOrEmpty(pageData.LeftAudioId))
            {
                leftSoundButton.PlayAudio();
                return;
            }
            if (!string.IsNullOrEmpty(pageData.RightAudioId))
            {
                rightSoundButton.PlayAudio();
            }
        }

        /// <summary>
        /// Because this is async void, callers cannot await it. The right button is only set up
        /// after the left one's Init completes.
        /// </summary>
        private async void InitBookAudioButtons()
        {
            bool isLeftActive = !string.IsNullOrEmpty(pageData.LeftAudioId);
            leftSoundButton.gameObject.SetActive(isLeftActive);
            if (isLeftActive)
            {
                BookAudioEntry leftBookAudioEntry = GetBookAudioEntry(pageData.LeftAudioId);
                await leftSoundButton.Init(leftBookAudioEntry);
            }

            bool isRightActive = !string.IsNullOrEmpty(pageData.RightAudioId);
            rightSoundButton.gameObject.SetActive(isRightActive);
            if (isRightActive)
            {
                BookAudioEntry rightBookAudioEntry = GetBookAudioEntry(pageData.RightAudioId);
                await rightSoundButton.Init(rightBookAudioEntry);
            }
        }

        private async void InitWordAudioButtons()
        {
            bool isLeftActive = !string.IsNullOrEmpty(pageData.LeftAudioId);
            leftSoundButton.gameObject.SetActive(isLeftActive);
            if (isLeftActive)
            {
                WordEntry leftWordAudioEntry = GetWordAudioEntry(pageData.LeftAudioId);
                await leftSoundButton.Init(leftWordAudioEntry);
            }

            bool isRightActive = !string.IsNullOrEmpty(pageData.RightAudioId);
            rightSoundButton.gameObject.SetActive(isRightActive);
            if (isRightActive)
            {
                WordEntry rightWordAudioEntry = GetWordAudioEntry(pageData.RightAudioId);
                await rightSoundButton.Init(rightWordAudioEntry);
            }
        }

        private BookAudioEntry GetBookAudioEntry(string audioId)
        {
            // The audio id is used as the reference hash, always with the .ogg extension;
            // GetWordAudioEntry below builds the same reference.
            var bookAudioEntry = new BookAudioEntry() { AudioReference = new AudioReference() { hash = audioId, ext = ".ogg" } };
            return bookAudioEntry;
        }

        private WordEntry GetWordAudioEntry(string audioId)
        {
            var wordAudioEntry = new WordEntry(new WordData() { Audio = new AudioReference() { hash = audioId, ext = ".ogg" } });
            return wordAudioEntry;
        }

        private void ShowCorrectContainers()
        {
            // The left image area shows for ImageImage and ImageText, and the right one for
            // ImageImage and TextImage. A question page hides both.
            leftImagePageMask.SetActive(pageType == BookPageType.ImageImage || pageType == BookPageType.ImageText);
            rightImagePageMask.SetActive(pageType == BookPageType.ImageImage || pageType == BookPageType.TextImage);
            foreach (var mContainer in bookPageElementsContainer)
            {
                mContainer.SetActive(pageType != BookPageType.QuestionAnswers);
            }
            foreach (var qacContainer in this.questionAnswersElementsContainers)
            {
                qacContainer.SetActive(pageType == BookPageType.QuestionAnswers);
            }
        }
        
        private BookPageType GetPageTypeByData(PageData pageData)
        {
            // Checks run in priority order: license text beats everything, then text on both
            // sides, then images on both sides, then left text with a right image. For example, a
            // left image with right text matches none and stays ImageText, as does left text with
            // no right image.
            BookPageType pageType = BookPageType.ImageText;

            if (!string.IsNullOrEmpty(pageData.licenseUpperText) || !string.IsNullOrEmpty(pageData.licenseBottomText))
            {
                pageType = BookPageType.License;
            }
            else if (!string.IsNullOrEmpty(pageData.LeftText) && !string.IsNullOrEmpty(pageData.RightText)) // LeftText + RightText
            {
                pageType = BookPageType.TextText;
            }
            else if (pageData.LeftImage != null && pageData.RightImage != null) // LeftImage + RightImage
            {
                pageType = BookPageType.ImageImage;
            }
            else if (!string.IsNullOrEmpty(pageData.LeftText) && pageData.RightImage != null) // LeftText + RightImage
            {
                pageType = BookPageType.TextImage;
            }
            

            return pageType;
        }

        public void SetPageNumbers(int pageNumberLeft, int pageNumberRight)
        {
            this.pageNumberLeftText.text = pageNumberLeft.ToString();
            // Both labels are switched on here, so both numbers show once this has been called.
            this.pageNumberLeftText.gameObject.SetActive(true);
            this.pageNumberRightText.text = pageNumberRight.ToString();
            this.pageNumberRightText.gameObject.SetActive(true);
        }

        public void PreventWidows(TMP_Text textComponent)
        {
            if (textComponent == null || string.IsNullOrEmpty(textComponent.text))
            {
                return;
            }

            //Force an update of the texts mesh info
            textComponent.ForceMeshUpdate();
            var textInfo = textComponent.textInfo;
            var firstInc = textInfo.lineCount;

            // If there is only one line there cannot be widows...
            if (firstInc <= 1)
            {
                return;
            }

            // Process all lines starting with the second to see if they might be widows.
            for (var i = 1; i < firstInc; i++)
            {
                // lineCount is re-read after each change, so the loop bound follows the rewrapped
                // text rather than the original line count.
                var firstCharacterIndex = textInfo.lineInfo[i].firstCharacterIndex;
                var lastCharacterIndex = textInfo.lineInfo[i].lastCharacterIndex;

                // The inclusive range counts every character on the line, spaces included, which
                // is the length compared against 20.
                var lastLineText = textComponent.text.Substring(firstCharacterIndex, lastCharacterIndex - firstCharacterIndex + 1);

                if (lastLineText.Length < 20)
                {
                    // Find the last space character on the line above the current line (starting to look at the last character of the above line).
                    var separatorIndex = textComponent.text.LastIndexOfAny(new[] { ' ', '\n' }, firstCharacterIndex - 1);

                    if (separatorIndex != -1)
                    {
                        // Replace that space character with a non-breaking space.
                        textComponent.text = textComponent.text.Remove(separatorIndex, 1).Insert(separatorIndex, "\u00A0");

                        // Force another update of the mesh info as the line count may have changed
                        // and we want to know about any further widows that might have been created.
                        textComponent.ForceMeshUpdate();
                        textInfo = textComponent.textInfo;
                        firstInc = textInfo.lineCount;
                    }
                }
            }
        }

        /// <summary>
        /// Only page texts that currently hold text are returned; the license and question texts
        /// are never included.
        /// </summary>
        public List<TMP_Text> GetTextComponents()
        {
            var componentsList = new List<TMP_Text>();
            if (this.leftPageText != null && !string.IsNullOrEmpty(this.leftPageText.text))
            {
                componentsList.Add(this.leftPageText);
            }
            if (this.rightPageText != null && !string.IsNullOrEmpty(this.rightPageText.text))
            {
                componentsList.Add(this.rightPageText);
            }
            return componentsList;
        }

    }
}
