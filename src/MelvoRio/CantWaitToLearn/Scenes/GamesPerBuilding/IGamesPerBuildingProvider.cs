/*
 * Supplies one Building config and takes no arguments.
 */
using MelvoRio.CantWaitToLearn.Grades;

namespace MelvoRio.CantWaitToLearn.Scenes.GamesPerBuilding
{
    public interface IGamesPerBuildingProvider
    {
        Building GetBuildingConfig();
    }
}
