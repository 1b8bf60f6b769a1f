/*
 * Plain pair of ids, the current one and the next one, both empty by default.
 */
namespace MelvoRio.CantWaitToLearn.Gameworld
{
    public class MajorUpgradeStruc
    {
        public string currentId = "";
        public string nextId    = "";
    }
}
