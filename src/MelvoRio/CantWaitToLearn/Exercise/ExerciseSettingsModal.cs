/*
 * A settings modal for exercises with a leave button that swaps the main settings subview for an
 * exit confirmation; OnActionConfirmed forwards the confirmation modal's subject so callers can
 * react to the choice.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using MelvoRio.CantWaitToLearn.HUD.Modals;

namespace MelvoRio.CantWaitToLearn.Exercise {
  public class ExerciseSettingsModal : SettingsModal {
    [SerializeField] protected Button leaveExerciseButton;

    [SerializeField] protected ConfirmActionModal confirmExitModal;

    public Button LeaveExerciseButton => leaveExerciseButton;
    public Subject<bool> OnActionConfirmed => confirmExitModal.OnActionConfirmed;

    /// <summary>
    /// Enables the canvas directly instead of calling base.Show, and always opens with the
    /// confirmation hidden.
    /// </summary>
    public override void Show() {
      canvas.enabled = true;
      mainSubview.SetActive(true);
      confirmExitModal.Hide();
    }

    public override void Hide() {
      base.Hide();
      mainSubview.SetActive(false);
      confirmExitModal.Hide();
    }

    public void ShowConfirmExit() {
      mainSubview.SetActive(false);
      confirmExitModal.Show();
    }
  }

}
