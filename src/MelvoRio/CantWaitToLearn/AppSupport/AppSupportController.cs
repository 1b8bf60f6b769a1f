/*
 * Shows app-wide blocking dialogs in response to dispatcher events. The handlers only flip three
 * reactive flags: critical update, maintenance and lost connection. Three UniRx pipelines built in
 * Subscribe turn flag changes into showing or hiding one shared notification dialog. A critical
 * update blocks the other two pipelines, maintenance blocks the disconnection one, and a blocking
 * error is shown only while all three flags are false.
 */
using Syvovo.Events;
using UnityEngine;
using UniRx;
using UnityEngine.SceneManagement;
using MelvoRio.CantWaitToLearn.Network.Events;
using Zenject;

namespace MelvoRio.CantWaitToLearn.AppSupport
{
    public class AppSupportController : MonoBehaviour
    {
#pragma warning disable 649
        [Inject] protected IEventDispatcher eventDispatcher;
        [Inject] protected NotificationDialog notificationModal;
#pragma warning restore 649
        // State Info
        protected IReactiveProperty<bool> isCriticalUpdate = new ReactiveProperty<bool>(false);
        protected IReactiveProperty<bool> isMaintenanceMode = new ReactiveProperty<bool>(false);
        protected IReactiveProperty<bool> isConnectionLost = new ReactiveProperty<bool>(false);

#region SETUP
        /// <summary>
        /// Subscribe runs before the listeners are added. Each ReactiveProperty also pushes its
        /// current value to a new subscriber, so at start the maintenance and disconnection
        /// pipelines see false and call Hide.
        /// </summary>
        protected void Start()
        {
            Subscribe();

            eventDispatcher.AddEventListener<CriticalUpdateRequiredEvent>(OnCriticalUpdateRequired);
            eventDispatcher.AddEventListener<MaintenanceModeActivatedEvent>(OnMaintenanceModeActivated);
            eventDispatcher.AddEventListener<MaintenanceModeDeactivatedEvent>(OnMaintenanceModeDeactivated);
            eventDispatcher.AddEventListener<RequiredConnectionNotAvailableEvent>(OnRequiredConnectionNotAvailable);
            eventDispatcher.AddEventListener<ConnectionRestoredEvent>(OnConnectionRestored);
            eventDispatcher.AddEventListener<BlockingErrorEvent>(OnBlockingError);
        }

        protected void OnDestroy()
        {
            eventDispatcher.RemoveEventListener<CriticalUpdateRequiredEvent>(OnCriticalUpdateRequired);
            eventDispatcher.RemoveEventListener<MaintenanceModeActivatedEvent>(OnMaintenanceModeActivated);
            eventDispatcher.RemoveEventListener<MaintenanceModeDeactivatedEvent>(OnMaintenanceModeDeactivated);
            eventDispatcher.RemoveEventListener<RequiredConnectionNotAvailableEvent>(OnRequiredConnectionNotAvailable);
            eventDispatcher.RemoveEventListener<ConnectionRestoredEvent>(OnConnectionRestored);
            eventDispatcher.RemoveEventListener<BlockingErrorEvent>(OnBlockingError);
        }

        protected void Subscribe()
        {
            // Show critical update screen when an update becomes required.
            isCriticalUpdate
                .AsObservable()
                .TakeUntilDestroy(this)
                .Where(isCriticalUpdate => isCriticalUpdate)
                .Subscribe(isCriticalUpdate =>
                {
                    // Only true passes the filter, and ReactiveProperty emits only when its value
                    // changes, so repeated critical-update events show the dialog once; nothing in
                    // this class sets the flag back to false.
                    Debug.Log("[" + GetType().Name + "] Show critical update message.");
                    notificationModal.Show("critical-update-title", "critical-update-message", false, false, null, true);
                });

            // Show/hide maintenance modal when its state changes.
            Observable
                .Merge(
                    isMaintenanceMode.AsObservable(),
                    isCriticalUpdate.AsObservable()
                )
                .TakeUntilDestroy(this)
                .Where(_ => !isCriticalUpdate.Value)
                .Subscribe(_ =>
                {
                    // The merge with isCriticalUpdate re-runs this when a critical update arrives,
                    // but the filter drops it then, so maintenance never hides or replaces the
                    // critical dialog.
                    if (isMaintenanceMode.Value)
                    {
                        Debug.Log("[" + GetType().Name + "] Show maintenance mode message.");
                        notificationModal.Show("maintenance-mode-title", "maintenance-mode-message", false, false, null, true);
                    }
                    else
                    {
                        // Example: turning maintenance on shows its dialog, and turning it off
                        // runs this Hide.
                        Debug.Log("[" + GetType().Name + "] Hide maintenance mode message.");
                        notificationModal.Hide();
                    }
                });

            // Show/hide disconnection modal when its state changes.
            Observable
                .Merge(
                    isConnectionLost.AsObservable(),
                    isCriticalUpdate.AsObservable(),
                    isMaintenanceMode.AsObservable()
                )
                .TakeUntilDestroy(this)
                .Where(_ => !isCriticalUpdate.Value && !isMaintenanceMode.Value)
                .Subscribe(_ =>
                {
                    // Maintenance changes also re-run this branch. If the connection is still lost
                    // when maintenance turns off, this shows the disconnection dialog again, while
                    // the maintenance pipeline calls Hide for the same change.
                    if (isConnectionLost.Value)
                    {
                        Debug.Log("[" + GetType().Name + "] Show disconnection message");
                        notificationModal.Show("disconnected-title", "disconnected-message", false, false, null, true);
                    }
                    else
                    {
                        Debug.Log("[" + GetType().Name + "] Hide disconnection message");
                        notificationModal.Hide();
                    }
                });

        }

#endregion SETUP

#region HANDLERS
        protected void OnCriticalUpdateRequired(CriticalUpdateRequiredEvent a)
        {
            isCriticalUpdate.Value = true;
        }

        protected void OnMaintenanceModeActivated(MaintenanceModeActivatedEvent a)
        {
            isMaintenanceMode.Value = true;
        }

        protected void OnMaintenanceModeDeactivated(MaintenanceModeDeactivatedEvent a)
        {
            isMaintenanceMode.Value = false;
        }

        protected void OnRequiredConnectionNotAvailable(RequiredConnectionNotAvailableEvent a)
        {
            isConnectionLost.Value = true;
        }

        protected void OnConnectionRestored(ConnectionRestoredEvent a)
        {
            isConnectionLost.Value = false;
        }

        protected void OnBlockingError(BlockingErrorEvent evt)
        {
            // A blocking error never replaces one of the three state dialogs; while any flag is
            // set it is dropped, not queued.
            if (isCriticalUpdate.Value || isMaintenanceMode.Value || isConnectionLost.Value)
            {
                return;
            }

            // Title, message and closability come from the event, so a BlockingErrorEvent built
            // with defaults shows the generic title and message and passes false for closing.
            notificationModal.Show(evt.Title, evt.Message, false, evt.CanClose, null, true);
        }

#endregion HANDLERS
    }
}
