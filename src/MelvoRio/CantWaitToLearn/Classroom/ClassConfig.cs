/*
 * Serializable configuration types for a class: a list of starting grades, each pairing a
 * programme id with a grade, and a list of per-programme student placements, each recording which
 * player is placed at which location.
 */
using System;
using System.Collections.Generic;

namespace MelvoRio.CantWaitToLearn.Classroom
{
    [Serializable]
    public class ClassConfig
    {
        /// <summary>
        /// Both lists start empty rather than null, so a freshly created config can be enumerated
        /// without a null check.
        /// </summary>
        public List<ProgrammeStartingGrade> StartingGrades { get; set; } = new();
        public List<ProgrammeStudentPlacement> StudentPlacements { get; set; } = new();
    }

    [Serializable]
    public class ProgrammeStartingGrade
    {
        public string ProgrammeId { get; set; }
        public int StartingGrade { get; set; }
    }

    [Serializable]
    public class ProgrammeStudentPlacement
    {
        public string ProgrammeId { get; set; }
        public List<PlacementData> PlacementDatas { get; set; }
    }

    [Serializable]
    public class PlacementData
    {
        public Guid PlacementGuid { get; set; }
        public string PlayerId { get; set; }
        public PlacementLocation PlacedAt { get; set; }
    }

    [Serializable]
    public class PlacementLocation
    {
        public string LocationId { get; set; }
        public PlacementLocationType LocationType { get; set; }
        public string LocationGradeId { get; set; }
    }
}
