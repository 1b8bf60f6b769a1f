/*
 * Turns a placement request, either a whole class or a set of students, into localization keys and
 * parameter arrays for the placement panel's intent text and its confirmation text. SubjectType
 * picks the branch. For students, the count of Students chooses between two forms: a
 * single-student form, which passes that student's Name, and a multi-student form, which passes
 * the count. The panel sets GradeNumber and BuildingNumber just before confirmation, and they feed
 * only the confirmation parameters.
 */
using System.Collections.Generic;
using System.Linq;
using MelvoRio.CantWaitToLearn.Classroom;

namespace MelvoRio.CantWaitToLearn.Placement.Model
{
    public class PlacementViewData
    {
        /// <summary>
        /// Selects which branch every key and parameter property below takes.
        /// </summary>
        public enum PlacementSubject
        {
            Class,
            Students
        }

        public PlacementSubject SubjectType { get; set; }
        
        /// <summary>
        /// One-based grade and building numbers; they come first and second in every non-empty
        /// confirmation parameter array.
        /// </summary>
        public int GradeNumber { get; set; }
        
        public int BuildingNumber { get; set; }
        
        public IEnumerable<StudentData> Students { get; set; }
        
        public string IntentLocalizationKey
        {
            get
            {
                switch (SubjectType)
                {
                    case PlacementSubject.Class:
                        return "placement-intent-place-class";
                    case PlacementSubject.Students:
                        // With zero students neither check matches, so the switch breaks out and
                        // the key is the empty string.
                        if(Students.Count() == 1)
                            return "placement-intent-place-individual-student";
                        if(Students.Count() > 1)
                            return "placement-intent-place-multiple-students";
                        break;
                }

                return string.Empty;
            }
        }

        public string[] IntentLocalizationParameters
        {
            get
            {
                switch (SubjectType)
                {
                    case PlacementSubject.Class:
                        return new string[0];
                    case PlacementSubject.Students:
                        // The parameters mirror the chosen key: for three students the array is
                        // {"3"}, and for one student it holds just that student's Name.
                        if(Students.Count() == 1)
                            return new [] {Students.First().Name};
                        if(Students.Count() > 1)
                            return new [] { Students.Count().ToString() };
                        break;
                }

                return new string[0];
            }
        }

        public string ConfirmationLocalizationKey 
        {
            get
            {
                switch (SubjectType)
                {
                    case PlacementSubject.Class:
                        return "placement-confirmation-panel-intent-class";
                    case PlacementSubject.Students:
                        if(Students.Count() == 1)
                            return "placement-confirmation-panel-intent-individual-student";
                        if(Students.Count() > 1)
                            return "placement-confirmation-panel-intent-multiple-students";
                        break;
                }

                return string.Empty;
            }
        }
        
        public string[] ConfirmationLocalizationParameters
        {
            get
            {
                switch (SubjectType)
                {
                    case PlacementSubject.Class:
                        // The Class case passes only grade and building, so grade 2 and building 4
                        // give {"2", "4"}; the student cases append a third element, either the
                        // Name or the count.
                        return new [] {GradeNumber.ToString(), BuildingNumber.ToString() };
                    case PlacementSubject.Students:
                        if(Students.Count() == 1)
                            return new [] {GradeNumber.ToString(), BuildingNumber.ToString(), Students.First().Name };
                        if(Students.Count() > 1)
                            return new [] {GradeNumber.ToString(), BuildingNumber.ToString(), Students.Count().ToString() };
                        break;
                }

                return new string[0];
            }
        }
    }
}
