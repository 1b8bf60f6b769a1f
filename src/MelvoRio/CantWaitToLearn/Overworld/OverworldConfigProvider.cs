/*
 * Lazily creates one OverworldConfig and returns that same instance on every call until Reset
 * drops it. The next GetConfig then creates a fresh one, and Reset completes synchronously.
 */
using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn.Programme.Provider;

namespace MelvoRio.CantWaitToLearn.Overworld
{
    public class OverworldConfigProvider : IProgrammeResettableProvider
    {
        protected OverworldConfig overworldConfig;
        
        public OverworldConfig GetConfig()
        {
            if (overworldConfig != null)
            {
                return overworldConfig;
            }
            else
            {
                overworldConfig = new OverworldConfig();
            }
            return overworldConfig;
        }

        public UniTask Reset()
        {
            overworldConfig = null;
            return UniTask.CompletedTask;
        }
    }
}
