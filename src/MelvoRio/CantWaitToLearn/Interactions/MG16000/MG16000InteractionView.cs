/*
 * Builds the counting exercise on screen from the generated data. It loads one item sprite, places
 * one copy per unit of each operand in a left and a right group, and creates one number button per
 * candidate answer. Clicks reach the controller as numbers through SubmittedAnswerRx.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.Shared.View;
using MelvoRio.CantWaitToLearn.Interactions.Shared.QuestionPanel;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.MG16000
{
    public class MG16000InteractionView : BaseInteractionView
    {
        public ISubject<int> SubmittedAnswerRx = new Subject<int>();
        [Inject] private InteractionItemProvider imageHelper;
        
        [SerializeField] private QuestionPanelView questionPanelView;
        [SerializeField] private Image leftEquationImagePrefab;
        [SerializeField] private Image rightEquationImagePrefab;
        [SerializeField] private NumberAnswerButton numberAnswerButtonPrefab;

        public async UniTask Init(MG16000InteractionData data)
        {
            var itemSprite = await imageHelper.GetItemSprite(data.ItemAssetName);
            
            for (int i = 0; i < 2; i++)
            {
                // At least two EquationNumbers are needed. For example, [3, 4] places 3 images in
                // the left group and 4 in the right, all sharing the one sprite and each cloned
                // under its template's parent.
                for (int j = 0; j < data.EquationNumbers[i]; j++)
                {
                    var imagePrefab = i == 0 ? leftEquationImagePrefab : rightEquationImagePrefab;
                    var image = Instantiate(imagePrefab, imagePrefab.transform.parent);
                    image.sprite = itemSprite;
                }
            }
            
            for (int i = 0; i < data.Answers.Count; i++)
            {
                // Copying into a local on each pass gives each click handler its own answer value.
                int answer = data.Answers[i];
                var numberAnswerButton = Instantiate(numberAnswerButtonPrefab, numberAnswerButtonPrefab.transform.parent);
                numberAnswerButton.Init(answer);
                
                numberAnswerButton.OnPointerClickAsObservable().Subscribe(_ =>
                {
                    // The clicked button's feedback component is stored before the answer is
                    // emitted, so it is already set when the controller reacts to the emission.
                    lastClickedButton = numberAnswerButton.GetComponent<ButtonPosNegFeedback>();
                    SubmittedAnswerRx.OnNext(answer);
                }).AddTo(this);
            }

            // Templates are hidden only after cloning, because clones of an inactive template
            // would also start inactive.
            leftEquationImagePrefab.gameObject.SetActive(false);
            rightEquationImagePrefab.gameObject.SetActive(false);
            numberAnswerButtonPrefab.gameObject.SetActive(false);
        }
    }
}
