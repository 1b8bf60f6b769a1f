/*
 * Marks a grid cell as None, the default 0, answered correctly, or answered incorrectly.
 */
namespace MelvoRio.CantWaitToLearn.Interactions.MG22000
{
    public enum EquationsGridCellState
    {
        None,
        AnsweredCorrectly,
        AnsweredIncorrectly
    }
}
