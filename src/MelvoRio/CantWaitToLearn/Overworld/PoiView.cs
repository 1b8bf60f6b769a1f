/*
 * Places a point of interest's situation and exercise-state views under it and drives their reveal
 * and clear timelines. AddSituation must run first, because the other methods use the views and
 * infected area it stores. Each Prepare method binds animators, sets the look shown before the
 * effect and evaluates the first frame. The matching Play method switches to the final look when
 * the timeline's first signal fires. It returns a promise that resolves when the director
 * completes.
 */
using System;
using RSG;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UniRx;

using MelvoRio.CantWaitToLearn.Utils;

namespace MelvoRio.CantWaitToLearn.Overworld
{
  public class PoiView : MonoBehaviour
  {

    [SerializeField] protected bool isBakedPoi = false;
    [SerializeField] protected string poiId;
    [SerializeField] protected string poiType;
    [SerializeField] protected Transform exerciseSituationParent;

    protected SituationView situationView = null;
    protected ExerciseStateView stateView = null;
    protected InfectedAreaPosition infectedArea = null;
    protected SignalReceiver signalReceiver;

    public string Id => poiId;
    public string PoiType => poiType;
    public Transform ExerciseSituationTransform => exerciseSituationParent;
    public bool IsBakedPoi => isBakedPoi;
    private bool IsNotBakedPoi => !isBakedPoi;

    /// <summary>
    /// Baked points keep their scene name; other points are renamed "type#id", so type "shop" with
    /// id "7" gives "shop#7".
    /// </summary>
    public void Initialize(string id)
    {
      poiId = id;

      if (IsNotBakedPoi)
      {
        this.name = this.poiType + "#" + id;
      }
    }

    public void AddSituation(SituationView situationView, ExerciseStateView stateView, bool isCompleted, float areaRadius)
    {
      this.situationView = situationView;

      this.stateView = stateView;
      // SetParent zeroes local position, so the offset below places the state view relative to the
      // situation's origin.
      SetParent(this.situationView, exerciseSituationParent);
      SetParent(this.stateView, this.situationView.transform);

      this.stateView.transform.localPosition = situationView.ExerciseStateOffset;

      // The infected area sits on the situation's object and starts active only while the exercise
      // is incomplete.
      this.infectedArea = situationView.GetOrAddComponent<InfectedAreaPosition>();
      this.infectedArea.Active = !isCompleted;
      this.infectedArea.OriginalRadius = areaRadius;
    }

    public void PrepareNewlyCompleted()
    {
      PlayableDirector director = situationView.ClearEffectDirector;

      Animator animator = infectedArea.GetOrAddComponent<Animator>();
      director.SetGenericBinding("InfectedAreaAnimator", animator);

      Animator stateAnimator = stateView.GetOrAddComponent<Animator>();
      director.SetGenericBinding("ExerciseStateAnimator", stateAnimator);

      // Shows the incomplete look with zero stars and an active infected area, then evaluates time
      // zero so the first frame is posed before playback.
      infectedArea.Active = true;
      situationView.SetState(isUnlocked: true, isCompleted: false);
      stateView.SetState(isUnlocked: true, starsScore: 0, isCompleted: false);
      director.time = 0;
      director.Evaluate();
    }

    public IPromise PlayNewlyCompleted(int score)
    {
      PlayableDirector director = situationView.ClearEffectDirector;

      // First() takes a single signal emission, and TakeUntilDestroy drops the subscription if
      // this view is destroyed before the signal arrives.
      situationView.ClearEffectSignalReceiver
          .GetReactionAtIndex(0)
          .AsObservable()
          .First()
          .TakeUntilDestroy(this)
          .Subscribe(_ =>
          {
            situationView.SetState(isUnlocked: true, isCompleted: true);
            stateView.SetState(isUnlocked: true, starsScore: score, isCompleted: true);
          });

      director.Evaluate();
      director.Play();

      return director
          .OnCompletePromise()
          .Then(() =>
          {
            // Prepare switched the infected area on for the clear effect, so it is turned off only
            // after the timeline completes.
            infectedArea.Active = false;
          });
    }

    public void PrepareNewlyUnlocked()
    {
      PlayableDirector director = situationView.ShowEffectDirector;

      Animator animator = infectedArea.GetOrAddComponent<Animator>();
      director.SetGenericBinding("InfectedAreaAnimator", animator);

      Animator stateAnimator = stateView.GetOrAddComponent<Animator>();
      director.SetGenericBinding("ExerciseStateAnimator", stateAnimator);

      infectedArea.Active = true;
      // newlyUnlocked hides both the infected and cleared objects until the timeline signal
      // restores the infected look.
      situationView.SetState(isUnlocked: true, isCompleted: false, newlyUnlocked: true);
      stateView.SetState(isUnlocked: true, starsScore: 0, isCompleted: false);

      director.time = 0;
      director.Evaluate();
    }

    public IPromise PlayNewlyUnlocked(Action onSignalReceived = null)
    {
      PlayableDirector director = situationView.ShowEffectDirector;
      situationView.ShowEffectSignalReceiver
          .GetReactionAtIndex(0)
          .AsObservable()
          .First()
          .TakeUntilDestroy(this)
          .Subscribe(_ =>
          {
            onSignalReceived?.Invoke();

            situationView.SetState(isUnlocked: true, isCompleted: false);
            stateView.SetState(isUnlocked: true, starsScore: 0, isCompleted: false);
          });

      director.Evaluate();
      director.Play();

      return director.OnCompletePromise();
    }

    /// <summary>
    /// Zeroing local position and rotation after reparenting puts the child at the parent's origin,
    /// wherever it was before.
    /// </summary>
    protected void SetParent(Component component, Transform parent)
    {
      Transform t = component.transform;
      t.SetParent(parent, false);
      t.localPosition = Vector3.zero;
      t.localRotation = Quaternion.identity;
    }
  }

}
