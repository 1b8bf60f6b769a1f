using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn.Classroom;
using MelvoRio.CantWaitToLearn.User.Providers;
using Zenject;

namespace MelvoRio.CantWaitToLearn.ChooseContext.Controller
{
    /// <summary>
    /// Holds the current game context mode. Setting it reconfigures the class data provider
    /// synchronously and starts the user data provider switch in the background.
    /// </summary>
    public class GameContextController
    {
        [Inject] private ClassDataProvider classDataProvider;
        [Inject] private IUserDataProvider userDataProvider;
        
        /// <summary>
        /// Assigning Mode directly skips the provider switches that SetGameContextMode performs.
        /// </summary>
        public GameContextMode Mode { get; set; }

        public bool IsInClassroomMode => Mode == GameContextMode.Classroom;

        public void SetGameContextMode(GameContextMode contextMode)
        {
            Mode = contextMode;
            SwitchClassDataProvider(contextMode);
            // Forget returns before the switch completes. Callers needing it finished should await
            // SwitchUserDataProvider instead.
            SwitchUserDataProvider(contextMode).Forget();
        }

        public async UniTask SwitchUserDataProvider(GameContextMode contextMode)
        {
            await userDataProvider.SwitchProviderType(contextMode);
        }

        public void SwitchClassDataProvider(GameContextMode contextMode)
        {
            classDataProvider.Initialize(contextMode);
        }
    }
}
