/*
 * Sets up the word-problem launcher with the interaction type string MG3000Interaction and the
 * plus operator; the rest of the launch behavior is inherited.
 */
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.MG3000
{
    public class MG3000InteractionLauncher : WordProblemInteractionLauncher
    {
        public override string InteractionType { get { return "MG3000Interaction"; } }
        public override Helper.EquationOperator EquationOperator { get; } = Helper.EquationOperator.plus;
    }
}
