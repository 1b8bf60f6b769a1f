/*
 * A clickable answer choice. InitWithData stores an answer and shows its text, and each click is
 * forwarded as true through ButtonClickRx. TurnButtonToText later freezes the button into plain,
 * recolored text and strikes through wrong answers.
 */
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Colors;
using static MelvoRio.CantWaitToLearn.Interactions.ReadingContent.BookData;
using Zenject;
using static MelvoRio.CantWaitToLearn.Interactions.ReadingContent.BookData.PageQuestion;

namespace MelvoRio.CantWaitToLearn.Interactions.RMGBook
{

    [RequireComponent(typeof(Button))]
    public class AnswerButton : MonoBehaviour
    {

        [Inject] private readonly RuntimeColorProvider colorProviderInject = null;

        [SerializeField] private Button button = null;
        [SerializeField] private TMP_Text answerText = null;

        public Answer Answer { get; private set; }



        void Awake()
        {
            // Overwrites any serialized reference with the Button on this object, which
            // RequireComponent guarantees is there.
            button = GetComponent<Button>();
        }

        private void Start()
        {
            this.button.OnClickAsObservable().Subscribe(_ => { ButtonClickRx.OnNext(true); });
        }

        public void InitWithData(Answer answer)
        {
            Answer = answer;
            answerText.text = answer.Text;
        }

        public void TurnButtonToText()
        {
            button.interactable = false;
            if (button.image != default) button.image.enabled = false;
            answerText.color = colorProviderInject.GetColorEntryById("cwtl-quaternary").GetColor();
            answerText.raycastTarget = false;
            // Reads the Answer set by InitWithData, so that must run first. A second call would
            // wrap the text in another strikethrough tag.
            if (!this.Answer.IsCorrect)
            {
                // cross out text if incorrect answer
                this.answerText.text = $"<s>{this.answerText.text}</s>";
            }
        }

        /// <summary>
        /// Subscribers receive true once per click, starting after Start has wired up the button.
        /// </summary>
        public ISubject<bool> ButtonClickRx = new Subject<bool>();

    }
}
