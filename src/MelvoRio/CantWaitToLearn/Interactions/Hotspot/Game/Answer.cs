/*
 * Runs one clickable answer in a hotspot round. Awake caches the components that Init and the
 * feedback calls rely on, so those calls need an awakened object. Init loads the answer's image,
 * sizes and places it, and resets its scale. The owning view calls ShowAnswer when the player
 * picks the answer, which records the selection and whether it was right, and the feedback
 * component on the same object shows the result.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Interactions.Hotspot.Model;
using MelvoRio.CantWaitToLearn.Utils;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.Hotspot.Game
{
  public class Answer : MonoBehaviour
  {
    [SerializeField] private Image icon;
    [SerializeField] private GameObject indicatorIcon;
    [SerializeField] private Sprite incorrectIcon;
    [SerializeField] private Sprite correctIcon;
    [SerializeField] private GameObject checkMarkIcon;

    /// <summary>
    /// Set true by ShowAnswer with arguments and false by Deselect.
    /// </summary>
    public bool IsSelected { get; private set; }
    public HotspotData.HotspotAnswer AnswerData { get; private set; }
    public Image Image { get; private set; }
    /// <summary>
    /// Deselect leaves this unchanged, so views use it to tell answers already picked correctly
    /// from the rest.
    /// </summary>
    public bool AnsweredCorrect { get; private set; }

    [Inject] protected ExerciseConfigProvider contentProvider;

    private RectTransform rectTransform;
    private RectTransform iconRectTransform;

    private ButtonPosNegFeedback posNegFeedback;

    private void Awake()
    {
      Image = GetComponent<Image>();
      rectTransform = GetComponent<RectTransform>();
      iconRectTransform = icon.GetComponent<RectTransform>();
      posNegFeedback = GetComponent<ButtonPosNegFeedback>();
    }

    public void Init(HotspotData data, HotspotData.HotspotAnswer answer, Vector2 answerPosition)
    {
      var imagePath = contentProvider.GetInteractionImageFullPath(answer.AnswerImage);
      AnswerData = answer;
      // The image load is started but not awaited, so Init returns before the picture appears.
      ImageLoadUtils.GetLoadImage(imagePath, Image).start();
      icon.gameObject.SetActive(false);
      rectTransform.sizeDelta = answer.AnswerSize;
      transform.localPosition = answerPosition;
      // Both scales go back to one, so an answer starts at its configured size whatever scale the
      // prefab had.
      iconRectTransform.localScale = Vector3.one;
      rectTransform.localScale = Vector3.one;
      Image.preserveAspect = true;
      icon.preserveAspect = true;
    }

    /// <summary>
    /// Records the pick and shows positive or negative feedback; AnsweredCorrect takes the value of
    /// the latest call.
    /// </summary>
    public void ShowAnswer(bool correct, Vector2 position)
    {
      IsSelected = true;

      posNegFeedback.ShowFeedback(correct, true, -1f);

      AnsweredCorrect = correct;
    }

    /// <summary>
    /// Changes no state and only shows positive feedback; the controller uses it to reveal correct
    /// answers once no attempts are left.
    /// </summary>
    public void ShowAnswer()
    {
      posNegFeedback.VisualisePositiveFeedback();
    }

    public void Deselect()
    {
      IsSelected = false;
    }

    public void SetCheckmark()
    {
      // Starting from zero scale makes the checkmark pop in, reaching full size in 0.5 seconds
      // with an OutBack overshoot of 2.5.
      checkMarkIcon.transform.localScale = Vector3.zero;
      checkMarkIcon.SetActive(true);
      checkMarkIcon.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack).easeOvershootOrAmplitude = 2.5f;
    }

    public void Animate()
    {
      // Switching the indicator off and on again raises OnDisable and OnEnable on its components,
      // which replays anything that starts on enable.
      indicatorIcon.SetActive(false);
      indicatorIcon.SetActive(true);
    }
  }
}
