/*
 * Serializable holder for the index and id of the gameworld's current view.
 */
using System;
using Object = UnityEngine.Object;

namespace MelvoRio.CantWaitToLearn.Gameworld
{
    [Serializable]
    public class GameworldData
    {
        public int CurrentViewIndex;
        public string CurrentViewId = "";
    }
}
