/*
 * Onboarding page for choosing starting grades: the confirm button submits it through the base
 * page stream, and grade choices are delegated to an AccountCreationGradeSelectionView on the same
 * GameObject.
 */
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Generic;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.RemoteContent;

namespace MelvoRio.CantWaitToLearn.Onboarding
{
    public class StartingGradePage : OnboardingPage
    {
        [UnityEngine.SerializeField]
        private ButtonView confirmGradeButton;
        
        private AccountCreationGradeSelectionView gradeSelectionView;
        
        private void Start() 
        {
            confirmGradeButton.Button.onClick.AddListener(OnSubmitClicked);
        }

        public void InitializeGradeSelection(IEnumerable<IProgrammeRemoteContentStatus> programmeStatuses)
        {
            // The view is fetched only here, so InitializeGradeSelection must run before
            // GetSelectedGradeIdByProgramme, which otherwise reads a null field.
            gradeSelectionView = GetComponent<AccountCreationGradeSelectionView>();
            gradeSelectionView.InitializeGradesForProgrammes(programmeStatuses);
        }
        
        public Dictionary<Programme.Model.Programme, string> GetSelectedGradeIdByProgramme()
        {
            return gradeSelectionView.GetSelectedGradeIdByProgramme();
        } 
    }
}
