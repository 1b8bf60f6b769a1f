/*
 * Init stores an integer answer and shows it as text, and the button's pointer clicks are exposed
 * as an observable.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

namespace MelvoRio.CantWaitToLearn.Interactions.Shared.View
{
    public class NumberAnswerButton : MonoBehaviour
    {
        public int Answer { get; private set; }
        [SerializeField] TMP_Text answerText;
        [SerializeField] protected Button button;

        public IObservable<PointerEventData> OnPointerClickAsObservable()
        {
            // The UniRx trigger extension adds a trigger component to the button's GameObject and
            // emits each pointer click on it.
            return button.OnPointerClickAsObservable();
        }

        public void Init(int answer)
        {
            Answer = answer;
            answerText.text = Answer.ToString();
        }
    }
}
