/*
 * Declares the account panel view. A caller pushes grade changes, removals and the confirmation
 * prompt in, and receives user actions through settable Action callbacks.
 */
using System;
using Cysharp.Threading.Tasks;

namespace MelvoRio.CantWaitToLearn.Caregiver
{
    public interface IAccountsPanelView
    {
        void ChangeGrade(Guid username, int grade);
        void ShowRemoveConfirmation(bool active, string username);

        /// <summary>
        /// Removing and editing pass the account's Guid, while ShowRemoveConfirmation takes a plain
        /// string.
        /// </summary>
        Action<Guid> OnRemovePressed { get; set; }
        Action OnNewAccount { get; set; }
        Action<Guid> OnEditAccount { get; set; }
        Action<bool> OnTryRemove { get; set; }
        Action OnAcceptConfirmation { get; set; }
        Action OnCancelConfirmation { get; set; }
        Action OnBackButton { get; set; }
        Action OnPrivacyPolicy { get; set; }
        Action OnEditContextInformation { get; set; }
        Action<Guid, bool> OnUserSelected { get; set; }

        void RemoveAccount(Guid id);
        /// <summary>
        /// Setup is async, so callers await the UniTask before using the panel.
        /// </summary>
        UniTask Initialize(bool classroomMode);
    }
}
