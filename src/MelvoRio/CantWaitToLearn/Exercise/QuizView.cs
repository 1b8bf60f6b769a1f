/*
 * Builds and animates the quiz screen. Init turns on only the wrapper for the data's variant, sets
 * the question text and clones that variant's answer prefab once per answer into Answers, in data
 * order; a variant outside the three handled leaves every wrapper off and creates no answers.
 * ToggleZoom moves the question picture between an inline parent and a full-screen parent above a
 * fading shade, and QuizController calls it on taps on the shade or the picture.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UniRx.Triggers;
using Zenject;
using DG.Tweening;
using MelvoRio.CantWaitToLearn.Interactions.Shared.QuestionPanel;
using MelvoRio.CantWaitToLearn.Quiz;
using MelvoRio.CantWaitToLearn.Utils;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.Exercise {
  public class QuizView : MonoBehaviour {
    [HideInInspector] public List<BaseQuizAnswer> Answers = new List<BaseQuizAnswer>();

    [Header("Shared")]
    [SerializeField] Image background;
    [SerializeField] Image shade;

    [Header("Shared - Question Panel")]
    [SerializeField] QuestionPanelView questionPanelView;
    [SerializeField] Transform pictureQuestionZoomOutParent;
    [SerializeField] Transform pictureQuestionZoomInParent;

    [Header("Variant A - Picture Question")]
    [SerializeField] GameObject wrapperVariantA;
    [SerializeField] QuizAnswerText answerPrefabVariantA;
    [SerializeField] Image questionPicture;
    [SerializeField] RectTransform questionRT;
    [SerializeField] Canvas pictureCanvas;
    [SerializeField] Transform zoomIcon;

    [Header("Variant B - Picture Answers")]
    [SerializeField] GameObject wrapperVariantB;
    [SerializeField] QuizAnswerPicture answerPrefabVariantB;

    [Header("Variant C - Textual")]
    [SerializeField] GameObject wrapperVariantC;
    [SerializeField] QuizAnswerText answerPrefabVariantC;

    [Inject] protected ExerciseConfigProvider configProvider;
    [Inject] protected DiContainer diContainer;

    public Image Background => background;
    public Image Shade => shade;
    public Image QuestionPicture => questionPicture;

    bool isPictureZoomedIn;

    /// <summary>
    /// All variant wrappers start hidden until Init turns one on.
    /// </summary>
    void Awake() {
      wrapperVariantA.SetActive(false);
      wrapperVariantB.SetActive(false);
      wrapperVariantC.SetActive(false);
    }

    public void Init(QuizData data) {
      InitShared(data);

      switch (data.Variant) {
        case QuizVariant.PictureQuestion:
          InitVariantA(data);
          break;

        case QuizVariant.PictureAnswers:
          InitVariantB(data);
          break;

        case QuizVariant.Textual:
          InitVariantC(data);
          break;
      }
    }

    void InitShared(QuizData data) {
      wrapperVariantA.SetActive(data.Variant == QuizVariant.PictureQuestion);
      wrapperVariantB.SetActive(data.Variant == QuizVariant.PictureAnswers);
      wrapperVariantC.SetActive(data.Variant == QuizVariant.Textual);

      questionPanelView.SetQuestion(data.Question);
    }

    void InitVariantA(QuizData data) {
      // The picture loads only when a reference is set, and Init does not wait for it before
      // building answers.
      if (data.QuestionImage != null)
        ImageLoadUtils.GetLoadImage(configProvider.GetInteractionImageFullPath(data.QuestionImage), questionPicture).start();
      InitCorrectAnswers(answerPrefabVariantA, data);
    }

    void InitVariantB(QuizData data) {
      InitCorrectAnswers(answerPrefabVariantB, data);
    }

    void InitVariantC(QuizData data) {
      InitCorrectAnswers(answerPrefabVariantC, data);
    }

    void InitCorrectAnswers(BaseQuizAnswer prefab, QuizData data) {
      int index = 0;
      foreach (QuizData.QuizAnswer answerData in data.Answers) {
        // Clones are made through the DI container so their injected fields are filled, and sit
        // beside the prefab under its parent; the index passed matches the answer's position in
        // both data.Answers and Answers.
        BaseQuizAnswer answer = diContainer.InstantiatePrefabForComponent<BaseQuizAnswer>(prefab, prefab.transform.parent);
        answer.Init(data, answerData, index);
        Answers.Add(answer);
        index++;
      }

      // The prefab is a template living in the scene, so it is hidden once its clones exist.
      prefab.gameObject.SetActive(false);
    }

    public void ShowQuestionPanel(bool isFirstInteraction) {
      questionPanelView.PlayShowAnimation(isFirstInteraction);
    }

    // Zoom buttons functionality
    public void ToggleZoom() {
      // The flag flips after the tweens start, so it records the state just entered.
      if (isPictureZoomedIn)
        ZoomOutPicture();
      else
        ZoomInPicture();

      isPictureZoomedIn = !isPictureZoomedIn;
    }

    void ZoomInPicture() {
      pictureCanvas.sortingOrder = 10; //So zoomed in image overlaps the shade

      // DOKill stops any running scale tween first so it cannot overwrite the reset to zero.
      zoomIcon.DOKill();
      zoomIcon.localScale = Vector3.zero;

      questionRT.DOKill();
      // Reparenting with worldPositionStays keeps the picture where it is on screen; stretching
      // the anchors and tweening sizeDelta and anchored position to zero then grows it to fill the
      // new parent over 0.3 s.
      questionRT.SetParent(pictureQuestionZoomInParent, true);
      questionRT.anchorMin = Vector2.zero;
      questionRT.anchorMax = Vector2.one;
      questionRT.DOSizeDelta(Vector2.zero, .3f).SetEase(Ease.OutBack);
      questionRT.DOAnchorPos(Vector2.zero, .3f).SetEase(Ease.OutBack);

      shade.DOFade(.8f, .3f);
      // While zoomed in the shade catches taps, which is what lets a tap outside the picture zoom
      // back out.
      shade.raycastTarget = true;
    }

    void ZoomOutPicture() {
      // Sorting order 1 drops the picture back below the level used when zoomed.
      pictureCanvas.sortingOrder = 1;

      questionRT.DOKill();
      questionRT.SetParent(pictureQuestionZoomOutParent, true);
      questionRT.anchorMin = Vector2.zero;
      questionRT.anchorMax = Vector2.one;
      questionRT.DOSizeDelta(Vector2.zero, .3f).SetEase(Ease.OutBack);
      // Local position rather than anchored position is tweened here, moving the pivot to the
      // parent's origin.
      questionRT.DOLocalMove(Vector2.zero, .3f).SetEase(Ease.OutBack);

      shade.DOFade(0, .3f);
      shade.raycastTarget = false;

      zoomIcon.DOKill();
      // The icon grows back from zero only after a 0.3 s delay, once the picture has settled.
      zoomIcon.DOScale(Vector3.one, .3f).From(Vector3.zero, true).SetDelay(.3f).SetEase(Ease.OutBack);
    }
  }
}
