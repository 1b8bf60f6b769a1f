/*
 * Serializable shapes for card rewards: a config holds stacks, and each stack holds entries that
 * have a name and a label.
 */
using System.Collections.Generic;

namespace MelvoRio.CantWaitToLearn.Gameworld
{
    [System.Serializable]
    public class CardRewardConfig
    {
        /// <summary>
        /// Starts as an empty list rather than null, so callers can iterate a fresh config.
        /// </summary>
        public List<CardRewardStackData> cardRewardStacks { get; set; } = new List<CardRewardStackData>();
    }

    [System.Serializable]
    public class CardRewardStackData
    {
        public List<CardRewardData> cardRewardData { get; set; } = new List<CardRewardData>();
    }

    [System.Serializable]
    public class CardRewardData
    {
        public string name = "";
        public string label = "";
    }
}
