// Scene data of the Exercise scene and the interaction scenes it loads: the teacher's animation, the settings menu,
// the answers' and slots' templates and prefab parts, the drag-and-drop canvas, the video's back button.
using MelvoRio.CantWaitToLearn.DragAndDrop;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Exercise.View;
using MelvoRio.CantWaitToLearn.Interactions.Hotspot.Game;
using MelvoRio.CantWaitToLearn.Interactions.Hotspot.View;
using MelvoRio.CantWaitToLearn.Interactions.Shared.Feedback;
using MelvoRio.CantWaitToLearn.NumberInput;
using MelvoRio.CantWaitToLearn.Quiz;
using UnityEngine;
using UnityEngine.UI;

namespace CantWaitToLearn.Host
{
    public static partial class SceneData
    {
        private static void Exercise()
        {
            // The teacher plays its spritesheet animations.
            Holds<ExerciseCharacterView>(teacher => Has<AnimationComponent>(teacher));

            // The settings menu and its controller; the scene's settings button opens the menu.
            Holds<ExerciseView>(view =>
            {
                var settings = Child<ExerciseSettingsModal>(view, "SettingsModal");
                Child<ExerciseSettingsController>(view, "SettingsController");
                Child<Button>(view, "SettingsButton").onClick.AddListener(settings.Show);
            });

            // The answers and slots are cloned beside their templates in the scene: a quiz answer is an image, a hotspot
            // answer and a number slot an image button with feedback, a slot's background concealer a UI object.
            Holds<QuizView>(quiz =>
            {
                Template<QuizAnswerText>(quiz, "answerPrefabVariantA", Field<GameObject>(quiz, "wrapperVariantA").transform);
                Template<QuizAnswerPicture>(quiz, "answerPrefabVariantB", Field<GameObject>(quiz, "wrapperVariantB").transform);
                Template<QuizAnswerText>(quiz, "answerPrefabVariantC", Field<GameObject>(quiz, "wrapperVariantC").transform);
            });
            Holds<BaseQuizAnswer>(answer => Has<Image>(answer));
            Holds<NumberInputView>(view => Template<NumberInputSlot>(view, "slotPrefab"));
            Holds<NumberInputSlot>(FeedbackButton);
            Holds<HotspotView>(view => Template<Answer>(view, "answerPrefab"));
            Holds<Answer>(FeedbackButton);
            Holds<DragAndDropView>(view =>
            {
                var concealer = Child<DragAndDropBackgroundConcealer>(view, "BackgroundConcealer");
                concealer.gameObject.SetActive(false);
                Set(view, "backgroundConcealerPrefab", concealer.transform);
                // The draggables move on the view's canvas.
                Has<Canvas>(view);
            });
        }

        /// <summary>An image button with feedback on the object.</summary>
        private static void FeedbackButton(Component owner)
        {
            Has<Image>(owner);
            Has<Button>(owner);
            Has<ButtonPosNegFeedback>(owner);
        }
    }
}
