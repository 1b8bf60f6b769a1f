/*
 * Holds the serializable content of a hotspot round: an optional background, the narrator
 * instructions, a flag that shuffles answer positions, and the answers, each with its image,
 * position, size and correctness flag.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.Interactions.Hotspot.Model
{
  [Serializable]
  public class HotspotData : BaseInteractionData
  {
    public ImageReference Background;
    public List<InstructionReference> NarratorInstructions;

    /// <summary>
    /// Only the positions are shuffled among the answers; each answer keeps its own image, size and
    /// flag.
    /// </summary>
    public bool ShuffleAnswerPositions;
    public HotspotAnswer[] Answers;

    [Serializable]
    public class HotspotAnswer
    {
      public ImageReference AnswerImage;
      public Vector2 AnswerPosition;
      public Vector2 AnswerSize;
      public bool IsCorrectAnswer;
    }

    /// <summary>
    /// A null answer array counts as zero correct answers; otherwise, three answers with two
    /// flagged correct give 2.
    /// </summary>
    public override int CountCorrectAnswers()
    {
      if (Answers == null)
      {
        return 0;
      }

      return Answers.Count(answer => answer.IsCorrectAnswer);
    }

    /// <summary>
    /// The interaction id doubles as the analytics id.
    /// </summary>
    public override string GetAnalyticsId()
    {
      return InteractionId;
    }
  }
}
