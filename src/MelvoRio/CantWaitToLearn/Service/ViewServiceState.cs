/*
 * Tells whether the view service is showing a view or a modal.
 */
namespace MelvoRio.CantWaitToLearn.Service
{
    public enum ViewServiceState
    {
        View, Modal
    }
}
