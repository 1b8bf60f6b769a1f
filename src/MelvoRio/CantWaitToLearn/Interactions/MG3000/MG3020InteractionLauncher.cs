/*
 * Sets up the MG3020 variant: the word-problem launcher with its own interaction type and scene,
 * and divide as the operator handed on through injection.
 */
using Zenject;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.Shared.Keypad;

namespace MelvoRio.CantWaitToLearn.Interactions.MG3000
{
    public class MG3020InteractionLauncher : WordProblemInteractionLauncher
    {
        public override string InteractionType => "MG3020Interaction";
        public override string InteractionScene => "MG3020";

        public override MelvoRio.CantWaitToLearn.Helper.EquationOperator EquationOperator { get; } = MelvoRio.CantWaitToLearn.Helper.EquationOperator.divide;
    }
}
