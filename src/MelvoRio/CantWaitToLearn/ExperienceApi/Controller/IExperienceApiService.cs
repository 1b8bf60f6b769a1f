using System;
using Cdm.Authentication.Clients;
using Cysharp.Threading.Tasks;
using TinCan;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.ExperienceApi.Controller
{
    /// <summary>
    /// Provides access to the Experience API Server that's located at xAPI/.
    /// This api is actually <a href="https://xapi.com/">Experience API</a> (<a href="https://docs.learninglocker.net/reference/#/">Documentation</a>)
    /// </summary>
    public interface IExperienceApiService
    {
        string AppApiEndpoint { get; set; }

        /// <summary>
        /// Start the service so it is ready to use
        /// </summary>
        /// <returns></returns>
        UniTask Initialize();

        /// <summary>
        /// State is stored per agent and activity pair; the same pair overwrites the earlier data.
        /// </summary>
        UniTask SaveState(TinCan.Agent agent, TinCan.Activity activity, object data);

        UniTask SaveAgentProfile(TinCan.Agent agent, object data);

        UniTask SyncCurrentUserProfile();

        /// <summary>
        /// Save a statement for the programme with the given <paramref name="progammeId"/>
        /// </summary>
        /// <param name="progammeId">Guid of the programme</param>
        /// <param name="statement">TinCan statement to be synced</param>
        public UniTask SaveStatementForProgramme(string progammeId, TinCan.Statement statement, bool ignoreConsent = false);

        /// <summary>
        /// Save a statement for the currently loaded programme
        /// </summary>
        /// <param name="statement">TinCan statement to be synced</param>
        public UniTask SaveStatementForCurrentProgramme(TinCan.Statement statement, bool ignoreConsent = false);

        /// <summary>
        /// Save a statement that does not depend on the programme
        /// </summary>
        /// <param name="statement">TinCan statement to be synced</param>
        public UniTask SaveNonProgrammeStatement(TinCan.Statement statement, bool ignoreConsent = false);
    }
}
