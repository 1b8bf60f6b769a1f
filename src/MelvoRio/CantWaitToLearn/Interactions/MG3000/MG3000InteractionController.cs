/*
 * Declares an empty subclass of WordProblemInteractionController, which the word-problem installer
 * binds when the operator is plus.
 */
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.MG3000 
{
    public class MG3000InteractionController : WordProblemInteractionController
    {
    }
}
