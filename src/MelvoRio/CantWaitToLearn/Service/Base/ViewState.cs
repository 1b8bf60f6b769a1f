/*
 * Unknown is 0, so an unset view state reads as Unknown.
 */
namespace MelvoRio.CantWaitToLearn.Service.Base
{
    public enum ViewState
    {
        Unknown,
        Active,
        Inactive
    }
}
