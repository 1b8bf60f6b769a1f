/*
 * Shows one exercise with its localized description and an icon loaded asynchronously from the
 * injected image provider, and exposes the exercise id and the item size for lesson layouts.
 */
using Cysharp.Threading.Tasks;
using Polyglot;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Scenes.GamesPerBuilding;
using Zenject;

namespace MelvoRio.CantWaitToLearn.TeacherScreen
{
    public class ExerciseItemView : MonoBehaviour
    {
        [SerializeField] private RectTransform rectTransform = null;
        [SerializeField] private LocalizedTextMeshProUGUI exerciseDescriptionTextField = null;
        [SerializeField] private Image exerciseIconImage = null;

        [Inject] private GamesPerBuildingImageProvider gamesPerBuildingImageProvider = null;

        private ButtonConfig exercise = null;

        public Vector3 SizeDelta { get => rectTransform.sizeDelta; }
        /// <summary>
        /// Valid only after Populate has stored the exercise.
        /// </summary>
        public string ExerciseId { get => exercise.ExerciseId; }

        public async UniTask Populate (ButtonConfig exercise)
        {
            this.exercise = exercise;
            exerciseDescriptionTextField.Key = exercise.DescriptionLocalizationKey;
            // The description key is set before this await, so the text shows while the icon is
            // still loading.
            var exerciserIconImage = await gamesPerBuildingImageProvider.GetItemImage(exercise.ImageId);

            this.exerciseIconImage.sprite = exerciserIconImage;
       }
    }
}
