/*
 * Onboarding page that collects a name: the add button submits the page through the base stream,
 * and each edit to the input fades the error message out and strips leading whitespace. Callers
 * read the typed name with GetName.
 */
using DG.Tweening;
using TMPro;
using UniRx;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Generic;

namespace MelvoRio.CantWaitToLearn.Onboarding
{
    public class OnboardingNamePage : OnboardingPage
    {
        [SerializeField]
        private ButtonView addNameButton;

        [SerializeField]
        private TMP_InputField nameInputField;

        [SerializeField]
        private GameObject nameErrorMessage;

        /// <summary>
        /// Looked up on every access, so the error object must carry a CanvasGroup.
        /// </summary>
        private CanvasGroup nameErrorMessageCanvasGroup
        {
            get
            {
                return nameErrorMessage.GetComponent<CanvasGroup>();
            }
        }

        private void Start()
        {
            addNameButton.Button.onClick.AddListener(OnSubmitClicked);
            nameInputField.onValueChanged.AsObservable().Subscribe(x =>
            {
                nameErrorMessageCanvasGroup.DOFade(0f, 0.3f);
                // Assigning the trimmed text back can raise onValueChanged again; that second pass
                // finds nothing more to trim. AddTo ends the subscription when this page is
                // destroyed.
                nameInputField.text = nameInputField.text.TrimStart();
            }).AddTo(this);
        }

        public string GetName()
        {
            return nameInputField.text;
        }

        public void ShowError()
        {
        }
    }
}
