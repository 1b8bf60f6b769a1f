/*
 * A ScriptableObject asset holding one QuizData, exposing its Id and the data itself through the
 * base content-config contract so a quiz can be authored as an asset.
 */
using UnityEngine;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.Exercise {
  [CreateAssetMenu(fileName = "QuizConfig", menuName = "Streetwise/Create Quiz Content Config")]
  public class QuizContentConfig : BaseInteractionContentConfig {
    public QuizData Data;

    public override string Id => Data.Id;
    public override BaseInteractionData InteractionData => Data;
  }
}
