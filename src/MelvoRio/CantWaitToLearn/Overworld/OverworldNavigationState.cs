/*
 * Shared observable navigation state: the current neighborhood id (null for none), whether the map
 * or a neighborhood is shown, and whether input is accepted. The values start as null, Overworld
 * and true.
 */
using UniRx;

namespace MelvoRio.CantWaitToLearn.Overworld
{
    public class OverworldNavigationState
    {
        public IReactiveProperty<string> CurrentNeighborhood { get; private set; }
        public IReactiveProperty<ViewState> CurrentViewState { get; private set; }
        public IReactiveProperty<bool> IsInputUnlocked { get; private set; }

        public OverworldNavigationState()
        {
            CurrentNeighborhood = new ReactiveProperty<string>(null);
            CurrentViewState = new ReactiveProperty<ViewState>(ViewState.Overworld);
            IsInputUnlocked = new ReactiveProperty<bool>(true);
        }

        public enum ViewState
        {
            Overworld,
            Neighborhood
        }
    }
}
