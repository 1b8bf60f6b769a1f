/*
 * Names two shape sizes, with Small at 0, the default.
 */
namespace MelvoRio.CantWaitToLearn.Onboarding
{
    public enum ShapeSize
    {
        Small,
        Large,
    }
}
