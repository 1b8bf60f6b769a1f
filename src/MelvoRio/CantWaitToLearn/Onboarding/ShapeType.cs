/*
 * Names three shapes with fixed values from 0 to 2.
 */
namespace MelvoRio.CantWaitToLearn.Onboarding
{
    public enum ShapeType
    {
        Square = 0,
        Triangle = 1,
        Circle = 2,
    }
}
