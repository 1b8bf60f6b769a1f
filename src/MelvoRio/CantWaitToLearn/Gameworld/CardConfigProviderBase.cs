/*
 * Default card reward config parser that returns null for any string; since the method is virtual,
 * derived classes can supply real parsing.
 */
using UnityEngine;
using UnityEngine.Serialization;
using MelvoRio.CantWaitToLearn.Programme.Model;

namespace MelvoRio.CantWaitToLearn.Gameworld
{
    public class CardConfigProviderBase
    {
        public virtual CardRewardConfig ParseConfig(string currentStoryStr)
        {
            return null;
        }
    }
}
