/*
 * Reports through a single property whether the device is online.
 */
namespace MelvoRio.CantWaitToLearn.Network
{
    public interface IOnlineStatusChecker
    {
        bool IsOnline { get; }
    }
}
