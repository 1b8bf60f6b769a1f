/*
 * Builds the counting scene and reports which number was picked. Init waits for the item sprite,
 * adds one copy of the item image for each unit of the objective, and creates a button for each
 * choice. A click passes the button's number to SubmittedAnswerRx.
 */
using Cysharp.Threading.Tasks;
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.Shared.QuestionPanel;
using MelvoRio.CantWaitToLearn.Interactions.Shared.View;
using MelvoRio.CantWaitToLearn.Utils;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.MG1000a
{
  public class MG1000aInteractionView : BaseInteractionView
  {
    [Inject] private InteractionItemProvider imageHelper;

    /// <summary>
    /// Emits the number on the clicked button; the controller subscribes to check it.
    /// </summary>
    public ISubject<int> SubmittedAnswerRx = new Subject<int>();

    [SerializeField]
    private QuestionPanelView questionPanelView;
    [SerializeField]
    private Image objectiveImagePrefab;
    [SerializeField]
    private NumberAnswerButton numberAnswerButtonPrefab;

    public async UniTask Init(MG1000aInteractionData data)
    {
      var sprite = await imageHelper.GetItemSprite(data.ItemAssetName);

      // One image per unit of the objective, so an objective of 3 shows three items.
      for (var i = 0; i < data.Objective; i++)
      {
        var image = Instantiate(objectiveImagePrefab, objectiveImagePrefab.transform.parent);
        image.sprite = sprite;
      }

      for (var i = 0; i < data.Answers.Count; i++)
      {
        var answer = data.Answers[i];
        var button = Instantiate(numberAnswerButtonPrefab, numberAnswerButtonPrefab.transform.parent);
        button.Init(answer);

        button.OnPointerClickAsObservable().Subscribe((_) =>
        {
          // Stored before emitting, because the controller's feedback runs during OnNext and needs
          // to know which button was clicked.
          lastClickedButton = button.GetComponent<ButtonPosNegFeedback>();
          SubmittedAnswerRx.OnNext(answer);
        }).AddTo(this);
      }

      // The templates are hidden after cloning, so only the copies show.
      objectiveImagePrefab.gameObject.SetActive(false);
      numberAnswerButtonPrefab.gameObject.SetActive(false);
    }
  }
}
