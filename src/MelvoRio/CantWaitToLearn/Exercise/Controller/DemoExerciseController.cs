/*
 * Exercise controller for demo runs that grants no reward. After the base end-of-exercise step, it
 * marks progress only for a completed and passed run. It loads the current programme's progress
 * for the profile's player guid and sets the exercise to full progress, completed and unlocked. It
 * then walks up the tree, marking the lesson completed and unlocked, the building unlocked and the
 * grade completed. Finally it saves the programme progress once.
 */
using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Exercise.Controller
{
    public class DemoExerciseController : BaseExerciseController
    {
        [Inject] ProgressProvider progressProvider;
        [Inject] IUserService userService;

        protected override bool WillRewardPlayer => false;
        
        protected override async UniTask BeforeEndExercise(
            ExerciseResult.CompletionState completionStatus,
            ExerciseResult.SuccessState successStatus
        )
        {
            await base.BeforeEndExercise(completionStatus, successStatus);

            // Any other combination, e.g. complete but failed, leaves progress untouched.
            if (completionStatus != ExerciseResult.CompletionState.Complete || successStatus != ExerciseResult.SuccessState.Passed)
                return;
            
            var exerciseId = ExerciseConfig.ExerciseId;
            
            var programmeProgress = await progressProvider.GetProgressForCurrentProgramme();
            var userProgress = await programmeProgress.GetProgressForUser(userService.Profile.PlayerGuid.Value);
            var exerciseProgress = userProgress.GetExerciseProgress(exerciseId);

            exerciseProgress.CurrentProgress = exerciseProgress.MaxProgress;
            exerciseProgress.IsCompleted = true;
            exerciseProgress.IsLocked = false;

            var lessonProgress = exerciseProgress.LessonProgress;
            lessonProgress.IsCompleted = true;
            lessonProgress.IsLocked = false;

            var buildingProgress = lessonProgress.BuildingProgress;
            buildingProgress.IsLocked = false;
            var gradeProgress = buildingProgress.GradeProgress;
            gradeProgress.IsCompleted = true;

            // One save covers the changes made at all four levels.
            await programmeProgress.Save();
        }
    }
}
