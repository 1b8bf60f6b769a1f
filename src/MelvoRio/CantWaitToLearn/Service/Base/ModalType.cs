/*
 * Names the modal kinds; None is 0, the default.
 */
namespace MelvoRio.CantWaitToLearn.Service.Base
{
    public enum ModalType
    {
        None,
        TestModal
    }
}
