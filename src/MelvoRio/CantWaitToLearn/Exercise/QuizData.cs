/*
 * Serializable quiz content read through Newtonsoft.Json, with the variant stored as its enum
 * name, plus the analytics hooks the base interaction data asks for.
 */
using System;
using MelvoRio.CantWaitToLearn.Content;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using System.Linq;

namespace MelvoRio.CantWaitToLearn.Exercise {
  [Serializable]
  public class QuizData : BaseInteractionData {
    [JsonConverter(typeof(StringEnumConverter))]
    public QuizVariant Variant;

    public string Question;
    public List<InstructionReference> NarratorInstructions;
    public int CorrectAnswer;
    public QuizAnswer[] Answers;
    public ImageReference QuestionImage;

    /// <summary>
    /// A quiz has exactly one correct answer, whatever the number of choices.
    /// </summary>
    public override int CountCorrectAnswers() {
      return 1;
    }

    public override string GetAnalyticsId() {
      return InteractionType;
    }

    /// <summary>
    /// CorrectAnswer is the index held at call time, which QuizController rewrites after shuffling;
    /// the answer projections are deferred Select sequences that map a null answer or image to
    /// null.
    /// </summary>
    public override Dictionary<string, object> GetAdditionalAnalyticsData() {
      return new() {
        { "Variant", Variant.ToString() },
        { "Question", Question },
        { "CorrectAnswer", CorrectAnswer },
        { "Answers.Text", Answers.Select(a => a?.Text) },
        { "Answers.ImageRef", Answers.Select(a => a?.Image?.hash) },
        { "QuestionImage", QuestionImage?.hash },
      };
    }

    [Serializable]
    public class QuizAnswer {
      public string Text;
      public ImageReference Image;
    }
  }
}
