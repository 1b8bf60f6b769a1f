/*
 * Serializable record of a class: its id, name and description, a starting grade per programme id,
 * and the student placements for each programme.
 */
using System;
using System.Collections.Generic;

namespace MelvoRio.CantWaitToLearn.Classroom
{
    [Serializable]
    public class CWTLClass
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Dictionary<string, int> StartingGrades { get; set; }
        public List<ProgrammeStudentPlacement> StudentPlacements { get; set; }

        /// <summary>
        /// Only Id and Name are set here; StartingGrades and StudentPlacements stay null until
        /// assigned.
        /// </summary>
        public CWTLClass(string id, string name)
        {
            Id = id;
            Name = name;
        }
    }
}
