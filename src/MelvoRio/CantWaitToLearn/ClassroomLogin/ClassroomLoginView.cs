/*
 * Connects the classroom login screen's buttons to the injected controller. Each handler plays the
 * click sound, then starts the matching controller task and lets it run without awaiting it. Awake
 * registers listeners for the back, login and two debug buttons. DeleteButtonPressed is not
 * registered by RegisterButtons, but like the other handlers it is public.
 */
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Audio;
using Zenject;

namespace MelvoRio.CantWaitToLearn.ClassroomLogin
{
    public class ClassroomLoginView : MonoBehaviour
    {
        [Inject]
        private ClassroomLoginController classroomLoginController;

        [Inject]
        protected AudioController audioController;

        [SerializeField] private Button BackButton;
        [SerializeField] private Button LoginButton;
        [SerializeField] private Button DebugStudentButton;
        [SerializeField] private Button DebugTeacherButton;
        [SerializeField] private TMP_InputField NameInput;
        [SerializeField] private GameObject DebugPanel;

        /// <summary>
        /// Listeners are added in Awake, before any Start, so the buttons respond as soon as the
        /// screen is interactive.
        /// </summary>
        protected void Awake()
        {
            RegisterButtons();
        }

        private void RegisterButtons()
        {
            BackButton.onClick.AddListener(BackButtonPressed);
            LoginButton.onClick.AddListener(LoginButtonPressed);
            DebugStudentButton.onClick.AddListener(StudentButtonPressed);
            DebugTeacherButton.onClick.AddListener(TeacherButtonPressed);
        }

        public void ShowDebugButtons(bool show)
        {
            DebugPanel.SetActive(show);
        }

        public void BackButtonPressed()
        {
            audioController.PlayOneShot(AudioIds.Click);

            // Forget lets the click handler return at once. A failure in the task goes to
            // UniTask's unobserved-exception handling instead of being thrown here.
            classroomLoginController.GoBack().Forget();
        }

        public void LoginButtonPressed()
        {
            audioController.PlayOneShot(AudioIds.Click);

            classroomLoginController.LoginButtonPressed().Forget();
        }

        public void StudentButtonPressed()
        {
            audioController.PlayOneShot(AudioIds.Click);

            // The debug logins pass NameInput's text to the controller exactly as typed, even when
            // it is empty. Nothing is trimmed or checked at this layer.
            classroomLoginController.LoginStudentDebug(NameInput.text).Forget();
        }

        public void TeacherButtonPressed()
        {
            audioController.PlayOneShot(AudioIds.Click);

            classroomLoginController.LoginTeacherDebug(NameInput.text).Forget();
        }

        public void DeleteButtonPressed()
        {
            audioController.PlayOneShot(AudioIds.Click);

            classroomLoginController.DeleteProfile().Forget();
        }
    }
}
