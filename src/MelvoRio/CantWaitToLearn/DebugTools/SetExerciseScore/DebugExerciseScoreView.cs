/*
 * One row of the exercise score panel: a label and a slider whose value is shown as text. Slider
 * changes made by the user are exposed through OnValueChanged and also refresh the text, while
 * SetScoreWithoutNotify sets the slider silently.
 */
using System;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace MelvoRio.CantWaitToLearn.DebugTools.SetExerciseScore
{
    public class DebugExerciseScoreView : MonoBehaviour
    {
        [SerializeField]
        protected TextMeshProUGUI exerciseIdText;
        [SerializeField]
        protected Slider scoreSlider;
        [SerializeField]
        protected TextMeshProUGUI scoreText;

        public IObservable<float> OnValueChanged => this.scoreSlider.onValueChanged.AsObservable();

        // MonoBehaviour's

        protected void Start()
        {
            this.OnValueChanged.TakeUntilDestroy(this).Subscribe(value => {
                this.UpdateScoreText();
            });
        }

        // Public

        public void Initialize(string id, string name)
        {
            this.exerciseIdText.text = name != null ? name : id;
        }

        public void SetScoreWithoutNotify(int score)
        {
            // No change event fires here, so listeners that write the score back are not
            // triggered. Because of that, the text has to be refreshed by hand.
            this.scoreSlider.SetValueWithoutNotify(score);
            this.UpdateScoreText();
        }

        // Private

        protected void UpdateScoreText()
        {
            // Formats without decimals, so a slider value of 2.6 displays as 3.
            this.scoreText.text = this.scoreSlider.value.ToString("0");
        }
    }
}
