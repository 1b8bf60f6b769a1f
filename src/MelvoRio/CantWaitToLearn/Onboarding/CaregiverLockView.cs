/*
 * Presents the lock's shape buttons, progress toggles, instruction text and cancel button, and
 * turns clicks into Rx streams. Awake links the cancel button to OnCancellationRx and gives each
 * shape button a listener that emits its Shape on OnShapeTapRx. The controller consumes these
 * streams and drives the toggles and the button order through the public methods.
 */
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using TMPro;

namespace MelvoRio.CantWaitToLearn.Onboarding
{
    public class CaregiverLockView : MonoBehaviour
    {
        [SerializeField] private Button cancelButton;
        public Button CancelButton => cancelButton;

        [SerializeField] public ButtonPosNegFeedback displayTextsPanelScr;
        [SerializeField] public List<ShapeButton> shapeButtons;
        /// <summary>
        /// Only as many toggles as the current sequence length are shown.
        /// </summary>
        [SerializeField] public Toggle[] shapeToggles;
        [SerializeField] public TMP_Text instructionText;

        public ISubject<Unit> OnCancellationRx = new Subject<Unit>();
        public ISubject<Shape> OnShapeTapRx = new Subject<Shape>();

        void Awake()
        {
            cancelButton
               .OnPointerClickAsObservable()
               .Subscribe(x => OnCancellationRx.OnNext(Unit.Default))
               .AddTo(this);

            foreach (var shapeButton in shapeButtons)
            {
                // The Shape is built once per button and captured by the listener, so every click
                // on that button emits an equal value.
                ShapeType type = (ShapeType)shapeButton.shapeType;
                ShapeSize size = (ShapeSize)shapeButton.shapeSize;
                var shape = new Shape(type, size);

                shapeButton.button.onClick.AddListener(() =>
                {
                    OnShapeTapRx.OnNext(shape);
                });
            }
        }

        public void AllowCancellation()
        {
            cancelButton.gameObject.SetActive(true);
        }

        public void ForbidCancellation()
        {
            cancelButton.gameObject.SetActive(false);
        }

        private void SetBackButtonBehavior(System.Action behavior)
        {
            cancelButton.OnPointerClickAsObservable()
                .TakeUntilDestroy(this)
                .Subscribe(_ => { }).Dispose();

            // Each call adds a further click subscription, alongside the one made in Awake, bound
            // to this component's lifetime.
            cancelButton.OnPointerClickAsObservable()
                .Subscribe(x =>
                {
                    behavior();
                })
                .AddTo(this);
        }

        public void ChangeBackButtonToTurnOffView()
        {
            SetBackButtonBehavior(() => { TurnOffView(); });
        }

        /// <summary>
        /// Shows the first numberOfToggles toggles, hides the rest and turns all of them off; for
        /// example, 5 with a ten-toggle array leaves five visible and unlit.
        /// </summary>
        public void InitializeToggles(int numberOfToggles)
        {
            for (int i = 0; i < shapeToggles.Length; i++)
            {
                shapeToggles[i].gameObject.SetActive(i < numberOfToggles);
                shapeToggles[i].isOn = false;
            }
        }

        private void TurnOffView()
        {
            this.gameObject.SetActive(false);
        }

        public void UpdateShapesAndInstruction(List<Shape> shapes)
        {
            // The button list itself is shuffled, and the loop below writes that order into
            // sibling indices so the buttons appear in the new order under their parent.
            shapeButtons = shapeButtons.OrderBy(x => UnityEngine.Random.value).ToList();

            for (int i = 0; i < shapeButtons.Count; i++)
            {
                shapeButtons[i].transform.SetSiblingIndex(i);
            }
        }
    }
}
