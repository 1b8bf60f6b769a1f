/*
 * Holds one grid cell's equation and answer state; the state stays None until the cell is
 * answered.
 */
using MelvoRio.CantWaitToLearn.Helper;

namespace MelvoRio.CantWaitToLearn.Interactions.MG22000
{
    public class EquationsGridCellData
    {
        public EquationsGridCellState State { get; set; }
        public EntryEquation Equation { get; set; }
    }
}
