using MelvoRio.CantWaitToLearn.ChooseContext.Controller;
using MelvoRio.CantWaitToLearn.Programme.Model;
using Zenject;

namespace MelvoRio.CantWaitToLearn.User.Providers
{
    using Programme = MelvoRio.CantWaitToLearn.Programme.Model.Programme;

    /// <summary>
    /// Factory that builds the correct programme progress provider based on the game context mode.
    /// </summary>
    public class ProgrammeProgressProviderFactory
    {
        /// <summary>
        /// Zenject placeholder; calls are routed to PPPFactory by the binding.
        /// </summary>
        public class Factory : PlaceholderFactory<Programme, GameContextMode, IProgrammeProgressProvider>
        {
        }

        public class PPPFactory : IFactory<Programme, GameContextMode, IProgrammeProgressProvider>
        {
            // We need the DiContainer here because PPPs are provided per context instead of at project level.
            private readonly DiContainer container;

            public PPPFactory(DiContainer container)
            {
                this.container = container;
            }

            public IProgrammeProgressProvider Create(Programme programme, GameContextMode contextMode)
            {
                // In the classroom experience, we store user progress on the cloud in the form of a Google Sheet per programme.
                if (contextMode == GameContextMode.Classroom)
                {
                    // The programme is passed as an extra argument so it fills the provider's
                    // constructor parameter.
                    return container.Instantiate<ClassroomProgrammeProgressProvider>(new System.Collections.Generic.List<object>
                    {
                        programme
                    });
                }

                // In all other situations, we store user progress locally on the device.
                return container.Instantiate<LocalProgrammeProgressProvider>(new System.Collections.Generic.List<object>
                {
                    programme
                });
            }
        }
    }
}
