// Scene data of the classroom scenes: the classroom onboarding, the class picker and the teacher screens.
using System.Linq;
using MelvoRio.CantWaitToLearn.ClassroomLogin;
using MelvoRio.CantWaitToLearn.Onboarding;
using MelvoRio.CantWaitToLearn.Placement.View;
using MelvoRio.CantWaitToLearn.TeacherScreen;
using Polyglot;
using UnityEngine;
using UnityEngine.UI;

namespace CantWaitToLearn.Host
{
    public static partial class SceneData
    {
        private static void Classroom()
        {
            // The welcome page with the avatar selection, laid out by the grid.
            Holds<ClassroomOnboardingView>(view =>
            {
                var page = Child<OnboardingPage>(Field<GridLayoutGroup>(view, "gridLayoutGroup"), "AvatarPage");
                Set(page, "pageName", "Avatar");
                Has<CanvasGroup>(page);
                Set(view, "onboardingPages", new[] { page }.ToList());
            });
            // A class's row.
            Holds<ClassroomSelectionView>(view => Set(view, "classItemPrefab", Placeholders.MakePrefab(typeof(ClassSelectionItem), "ClassItem")));

            // A button per programme (math, reading) in a row; the highlight slides under them, on a background the row's size.
            Holds<ClassProgrammeSelectionView>(view =>
            {
                var row = Child<RectTransform>(view, "Programmes");
                var buttons = new[] { "Math", "Reading" }.Select(name => Child<ProgrammeSelectionButton>(row, name)).ToList();
                Set(view, "buttons", buttons);
                var highlight = Field<ToggleHighlightView>(view, "toggleHighlightView");
                Set(highlight, "Buttons", buttons.Select(button => Field<Button>(button, "programmeButton")).ToArray());
                Set(highlight, "ProgrammeSelection", row);
                Set(highlight, "SelectionBackground", Child<RectTransform>(highlight, "SelectionBackground"));
                Set(highlight, "Highlight", Child<RectTransform>(highlight, "Highlight"));
            });
            // A pupil's row; the result rows alternate two colours.
            Holds<StudentOverviewView>(view => Set(view, "studentItemPrefab", Placeholders.MakePrefab(typeof(StudentListItemView), "StudentItem")));
            Holds<LessonResultsView>(view => Set(view, "alternatingColorSequence", new[] { Color.white, Color.gray }));

            // Grades 1-5, each labelled with its number.
            Holds<PlacementPanelView>(view => Set(view, "gradeButtons", Enumerable.Range(1, 5).Select(grade =>
            {
                var button = Child<SelectableButtonWithText>(view, "Grade" + grade);
                Labelled<LocalizedTextMeshProUGUI>(button);
                return button;
            }).ToList()));
        }
    }
}
