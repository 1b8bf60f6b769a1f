/*
 * Builds the answer grids for one round and reports taps. Each answer value is drawn as that many
 * copies of an item sprite in its own grid. Clicking a grid pushes that value into
 * SubmittedAnswerRx, which the controller subscribes to.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Rendering;
using UniRx;
using UniRx.Triggers;
using Zenject;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Helper;

namespace MelvoRio.CantWaitToLearn.Interactions.MG1000b
{
    public class MG1000bInteractionView : BaseInteractionView
    {
        [Inject] InteractionItemProvider imageHelper;
        [SerializeField]
        private GridLayoutGroup[] answerGrids;

        public ISubject<int> SubmittedAnswerRx = new Subject<int>();

        public async UniTask Init(MG1000bInteractionData data)
        {
            // Set all grids inactive
            foreach (var grid in answerGrids)
            {
                grid.gameObject.SetActive(false);
            }
            
            // Grid i shows Answers[i] using ItemAssetNames[i], so answerGrids needs at least
            // Answers.Count entries. Grids beyond that count stay hidden.
            for (int i = 0; i < data.Answers.Count; i++)
            {
                int answer = data.Answers[i];
                GridLayoutGroup grid = answerGrids[i];
                // The first child is the template image. It is read before any clones are appended
                // after it.
                Transform objectiveImagePrefab = grid.transform.GetChild(0);
                Sprite objectiveSprite = await imageHelper.GetItemSprite(data.ItemAssetNames[i]);
                grid.gameObject.SetActive(true);
                // For example, Answers [3, 5] gives grid 0 three images and grid 1 five. An answer
                // of 0 leaves a grid with no visible images.
                for (int j = 0; j < answer; j++)
                {
                    Image itemImg = GameObject.Instantiate(objectiveImagePrefab, grid.transform).GetComponent<Image>();
                    itemImg.sprite = objectiveSprite;
                }

                // answer is a per-iteration local, so each grid emits its own value.
                // lastClickedButton is set before OnNext runs the controller's check and feedback.
                grid.GetComponent<Button>().OnPointerClickAsObservable().Subscribe((eventData) => {
                    lastClickedButton = grid.GetComponent<ButtonPosNegFeedback>();
                    SubmittedAnswerRx.OnNext(answer);
                }).AddTo(this);
                // The template is hidden only after cloning, so the clones copy its active state
                // and stay visible.
                objectiveImagePrefab.gameObject.SetActive(false);
            }
        }
    }
}
