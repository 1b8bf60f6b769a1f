/*
 * Exposes a grade list as the games-per-building configuration.
 */
using System.Collections.Generic;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Grades;

namespace MelvoRio.CantWaitToLearn.Scenes.GamesPerBuilding.Config
{
    public interface IGamesPerBuildingConfig
    {
        List<Grade> Grades { get; }
    }
}
