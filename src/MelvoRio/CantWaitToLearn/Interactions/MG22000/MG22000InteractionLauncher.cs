/*
 * Defines four concrete launchers for the grid game, one per operator: plus, minus, multiply and
 * divide. The plus launcher keeps the base interaction type, while the others report their own
 * types. All four share the scene chosen in InARowInteractionLauncher. Each operator reaches the
 * controller through the base launcher's binding.
 */
using MelvoRio.CantWaitToLearn.Helper;

namespace MelvoRio.CantWaitToLearn.Interactions.MG22000
{
    public class MG22000InteractionLauncher : InARowInteractionLauncher
    {
        public override EquationOperator EquationOperator { get { return EquationOperator.plus; } }
    }

    public class MG22010InteractionLauncher : InARowInteractionLauncher
    {
        public override string InteractionType
        {
            get { return "MG22010Interaction"; }
        }
        
        public override EquationOperator EquationOperator { get { return EquationOperator.minus; } }
    }

    public class MG22020InteractionLauncher : InARowInteractionLauncher
    {
        public override string InteractionType
        {
            get { return "MG22020Interaction"; }
        }
        
        public override EquationOperator EquationOperator { get { return EquationOperator.multiply; } }
    }

    public class MG22030InteractionLauncher : InARowInteractionLauncher
    {
        public override string InteractionType
        {
            get { return "MG22030Interaction"; }
        }
        
        public override EquationOperator EquationOperator { get { return EquationOperator.divide; } }
    }
}
