/*
 * An account-list entry that shows a user's name and grade and turns its edit, remove and select
 * controls into callbacks carrying the account's Guid. A parent sets the callback properties and
 * calls Initialize. Selection and deletion then come back in through OnUserSelectedCallback and
 * OnAccountDeleted, and each button reacts only when the Guid matches its own.
 */
using System;
using Polyglot;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Accounts
{
    public class AccountButton : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI usernameText;
        [SerializeField] private LocalizedTextMeshProUGUI gradeText;
        [SerializeField] private Button removeButton;
        [SerializeField] private Button editButton;
        [SerializeField] private Toggle selectUserToggle;
        

        public Action<bool> OnTryRemoveClick => OnTryRemove;
        public Action<Guid> OnEditButtonPressed { get; set; }
        public Action<Guid> OnRemoveButtonPressed { get; set; }
        public Action<Guid, bool> OnUserSelected { get; set; }
        public Guid Guid { get; private set; }

        public void Initialize(string username, int grade, Guid guid, bool isOn = false)
        {
            usernameText.text = username;
            Guid = guid;
            gradeText.SetParameters(grade);
            // A grade of 0 hides the grade label.
            if (grade == 0) gradeText.gameObject.SetActive(false);

            // Each call adds the listeners again, so a second call would make every click invoke
            // its callback twice.
            editButton.onClick.AddListener(OnEditButtonClick);
            removeButton.onClick.AddListener(OnRemoveAccountClick);
            selectUserToggle.onValueChanged.AddListener(OnSelectUserToggle);
            // Setting the toggle without notify means the starting state does not raise
            // OnUserSelected.
            selectUserToggle.SetIsOnWithoutNotify(isOn);
        }

        public void SelectButton()
        {
            OnSelectUserToggle(true);
        }
        
        public void ChangeGrade(int grade)
        {
            gradeText.SetParameters(grade);
        }
        
        public void OnUserSelectedCallback(Guid guid, bool active)
        {
            // Example: when another account is selected the Guids differ and this toggle turns
            // off; because it does not notify, the toggle does not raise OnUserSelected again.
            selectUserToggle.SetIsOnWithoutNotify(Guid == guid && active);
        }

        public void OnAccountDeleted(Guid id)
        {
            if (id != Guid)
                return;
            gameObject.SetActive(false);
        }
        #region Events

        private void OnSelectUserToggle(bool active)
        {
            OnUserSelected?.Invoke(Guid, active);
        }

        private void OnEditButtonClick() => OnEditButtonPressed?.Invoke(this.Guid);

        private void OnRemoveAccountClick()
        {
            OnRemoveButtonPressed?.Invoke(this.Guid);
        }

        private void OnTryRemove(bool active)
        {
            removeButton.gameObject.SetActive(active);
        }

        #endregion
    }
}
