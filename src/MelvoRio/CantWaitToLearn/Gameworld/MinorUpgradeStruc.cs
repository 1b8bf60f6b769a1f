/*
 * Carries the list of option ids offered for one minor upgrade.
 */
using System.Collections.Generic;

namespace MelvoRio.CantWaitToLearn.Gameworld
{
    public class MinorUpgradeStruc
    {
        public List<string> upgradeOptions;
    }
}
