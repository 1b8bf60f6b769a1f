/*
 * Names the operators of an equation; none is 0, the default.
 */
namespace MelvoRio.CantWaitToLearn.Helper
{
    public enum EquationOperator {none, plus, minus, divide, multiply, equals, bracket}
}
