/*
 * Names two view kinds, with Home at 0, the default.
 */
namespace MelvoRio.CantWaitToLearn.Service.Base
{
    public enum ViewType
    {
        Home,
        SecondScreen
    }
}
