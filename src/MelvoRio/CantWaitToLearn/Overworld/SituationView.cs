/*
 * Holds a situation's authored parts: a character id, two portraits, the infected and cleared
 * scene objects, and two timeline directors with their signal receivers. SetState switches the
 * whole object and its two variants on and off. PoiView reads the directors and receivers to run
 * the reveal and clear effects.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Sirenix.OdinInspector;
using MelvoRio.CantWaitToLearn.Character;
using MelvoRio.CantWaitToLearn.Exercise.Model;

namespace MelvoRio.CantWaitToLearn.Overworld
{
  public class SituationView : MonoBehaviour
  {
    [SerializeField] protected CharacterIdConfig characterId;
    [SerializeField] protected Sprite portraitInfected;
    [SerializeField] protected Sprite portraitCleared;
    [SerializeField] protected GameObject situationInfected;
    [SerializeField] protected GameObject situationCleared;
    [SerializeField] protected PlayableDirector clearEffectDirector;
    [SerializeField] protected PlayableDirector showEffectDirector;
    [SerializeField] protected Vector3 exerciseStateOffset = new Vector3(0, 8, 0);

    public string CharacterId => characterId.Id;
    public Sprite PortraitInfected => portraitInfected;
    public Sprite PortraitCleared => portraitCleared;
    public PlayableDirector ClearEffectDirector => clearEffectDirector;
    public PlayableDirector ShowEffectDirector => showEffectDirector;

    /// <summary>
    /// Looked up on every access, so it is null when the director's object has no SignalReceiver.
    /// </summary>
    public SignalReceiver ClearEffectSignalReceiver => ClearEffectDirector.GetComponent<SignalReceiver>();
    public SignalReceiver ShowEffectSignalReceiver => ShowEffectDirector.GetComponent<SignalReceiver>();

    public Vector3 ExerciseStateOffset => exerciseStateOffset;

    public void Initialize(ExerciseType exerciseType)
    {
    }

    public void SetState(bool isUnlocked, bool isCompleted, bool newlyUnlocked = false)
    {
      gameObject.SetActive(isUnlocked);

      // A locked situation hides the whole object. An unlocked one shows the infected variant if
      // incomplete and the cleared variant if completed. A newly unlocked one shows neither.
      situationInfected.SetActive(!isCompleted && !newlyUnlocked);
      situationCleared.SetActive(isCompleted && !newlyUnlocked);
    }
  }
}
