/*
 * Holds the settings and generated state of a counting round: the number of choices, the value
 * range, the item assets, and the objective, choices and item that the controller fills in. It
 * always reports a single correct answer. For analytics it uses the interaction type as the id and
 * adds the round's values as extra data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.Interactions.MG1000a
{
  [Serializable]
  public class MG1000aInteractionData : BaseInteractionData
  {
    public int AnswerCount { get; set; }

    public int MinValue { get; set; }

    public int MaxValue { get; set; }

    public int Objective { get; set; }

    public List<int> Answers { get; set; }

    public List<string> AvailableItemAssets { get; set; }

    public string ItemAssetName { get; set; }

    public override int CountCorrectAnswers()
    {
      return 1;
    }

    public override string GetAnalyticsId()
    {
      // The interaction type serves as the id, so every round of this type shares it; the values
      // of each round go into the additional data.
      return InteractionType;
    }

    /// <summary>
    /// Must run after generation, because joining a null Answers list throws. Choices of 2, 5 and 7
    /// are stored as "2,5,7", and the single item name is stored as it is.
    /// </summary>
    public override Dictionary<string, object> GetAdditionalAnalyticsData()
    {
      var dict = new Dictionary<string, object>();

      dict.Add("AnswerCount", AnswerCount);
      dict.Add("MinValue", MinValue);
      dict.Add("MaxValue", MaxValue);
      dict.Add("Objective", Objective);
      dict.Add("Answers", string.Join(",", Answers));
      dict.Add("AvailableItemAssets", string.Join(",", AvailableItemAssets));
      dict.Add("ItemAssetName", string.Join(",", new string[] { ItemAssetName }));

      return dict;
    }
  }
}
