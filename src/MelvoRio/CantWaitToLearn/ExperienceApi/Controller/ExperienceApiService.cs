/*
 * Sends Experience API data for the signed-in learner through TinCan to one app-wide store and to
 * one store per programme, all built in Initialize from the remote or debug config. Every save is
 * ignored while Enabled is false. Statements are first decorated with actor, context extensions
 * and app revision, then checked against the learner's stored consent, then queued. Update starts
 * at most one queued request per frame, and TryQueuedRequest retries it or hands it to the
 * persistent service. State and agent-profile documents skip the queue and go straight to the app
 * store. The current agent is rebuilt from the user service's profile whenever statements are
 * decorated or the profile is synced.
 */
using System;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Syvovo.Version;
using System.Collections.Generic;
using TinCan;
using TinCan.Documents;
using TinCan.LRSResponses;
using UnityEngine;
using MelvoRio.CantWaitToLearn.ExperienceApi.Controller.Requests;
using MelvoRio.CantWaitToLearn.ExperienceApi.Model;
using MelvoRio.CantWaitToLearn.ExperienceApi.Util;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.RemoteConfiguration;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using MelvoRio.CantWaitToLearn.Utils;
using Zenject;

namespace MelvoRio.CantWaitToLearn.ExperienceApi.Controller
{
    using Context = TinCan.Context;

    /// <summary>
    /// Being a MonoBehaviour gives it the per-frame Update that drains the queue.
    /// </summary>
    public class ExperienceApiService : MonoBehaviour, IExperienceApiService
    {
        /// <summary>
        /// Zenject fills these fields. userService supplies the live profile, while
        /// userDataProvider looks up any stored profile by GUID for the consent check.
        /// </summary>
        [Inject] private readonly IUserService userService;
        [Inject] private readonly IUserDataProvider userDataProvider;
        [Inject] private readonly AppVersion       appVersion;

        /// <summary>
        /// Local asset settings: retry count and interval, the debug endpoint override and the
        /// programme-id extension switch.
        /// </summary>
        [Inject] private readonly IExperienceApiConfig experienceApiConfig;
        [Inject] private readonly RemoteConfigurationProvider remoteConfigurationProvider;
        [Inject] private readonly PersistentExperienceApiService persistentExperienceApiService;
        /// <summary>
        /// Supplies the programme list for building connectors, and the current programme for
        /// routing and for the id extension.
        /// </summary>
        [Inject] private readonly ProgrammeLibrary programmeLibrary;

        /// <summary>
        /// Null until Initialize gets past its config check; each such call replaces it.
        /// </summary>
        private AppRemoteLrs AppLrs { get; set; }

        /// <summary>
        /// Connector for the library's current programme, or null when there is no current
        /// programme or no connector was built for its id, for example a programme added to the
        /// library after Initialize.
        /// </summary>
        private ProgrammeRemoteLrs CurrentProgrammeLrs
        {
            get
            {
                string programmeIdFromLibrary = programmeLibrary?.CurrentProgramme?.Id;

                if (!programmeLibrary.HasCurrentProgramme ||
                    !LrsByProgrammeId.ContainsKey(programmeIdFromLibrary))
                {
                    return null;
                }

                return LrsByProgrammeId[programmeIdFromLibrary];
            }
        }

        /// <summary>
        /// Only ever written through the indexer in SetupConnectorForProgramme and never cleared,
        /// so re-running Initialize overwrites entries with the same id and keeps the others.
        /// </summary>
        private Dictionary<string, ProgrammeRemoteLrs> LrsByProgrammeId { get; set; } = new Dictionary<string, ProgrammeRemoteLrs>();

        /// <summary>
        /// Rebuilt by UpdateCurrentAgent from the user service's profile; null means no known
        /// learner.
        /// </summary>
        private Agent CurrentAgent { get; set; }
        public bool   HasCurrentAgent => CurrentAgent != null;

        /// <summary>
        /// Initialize sets it true only after every connector was built without an exception.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// FIFO of pending sends, filled only by the SaveStatement overloads and drained one item
        /// per frame.
        /// </summary>
        private Queue<ExperienceApiRequest> RequestQueue { get; set; } = new Queue<ExperienceApiRequest>();

        /// <summary>
        /// Null while the provider or its remote config isn't available yet.
        /// </summary>
        private CWTLRemoteConfig.RemoteExperienceApiStoreConfig RemoteStoreConfig
        {
            get
            {
                CWTLRemoteConfig remoteConfig = remoteConfigurationProvider?.GetRemoteConfig();
                return remoteConfig?.ExperienceApiConfig;
            }
        }

        /// <summary>
        /// The debug override takes priority over the remote endpoint, even when the debug string
        /// is empty; null when neither applies.
        /// </summary>
        private string ConfiguredAppApiEndpoint
        {
            get
            {
                if (experienceApiConfig.OverrideApiEndpoint)
                {
                    return experienceApiConfig.DebugApiEndpoint;
                }
                else if(RemoteStoreConfig != null)
                {
                    return RemoteStoreConfig.RestApiEndpoint;
                }

                return null;
            }
        }
        /// <summary>
        /// Before Initialize it reports the configured endpoint, with an empty string instead of
        /// null; afterwards it reports the live app connector's endpoint.
        /// </summary>
        public string AppApiEndpoint 
        {
            get => AppLrs == null ? (ConfiguredAppApiEndpoint ?? string.Empty) : AppLrs.endpoint.ToString();
            set
            {
                if (AppLrs == null)
                {
                    Debug.LogWarning("[ExperienceApiService] Unable to change rest api endpoint as the LRS connector doesn't seem to be initialized.");
                    return;
                }

                // Only the app connector changes; the programme connectors keep their endpoints.
                AppLrs.endpoint = new Uri(value);
            }
        }

        public UniTask Initialize()
        {
            // Returns without touching Enabled, so a later call can set everything up once the
            // remote config has arrived.
            if (RemoteStoreConfig == null && !experienceApiConfig.OverrideApiEndpoint)
            {
                Debug.LogWarning("[ExperienceApiService] Tried to initialize, but the experience api config is not yet available. Ignoring request...");
                return UniTask.CompletedTask;
            }

            if (experienceApiConfig.OverrideApiEndpoint)
            {
                Debug.Log("[ExperienceApiService] DEBUG: Overriding api endpoint with: " + experienceApiConfig.DebugApiEndpoint);
            }

            Debug.Log($"[ExperienceApiService] Initializing...");
            // Any exception while building connectors lands in the catch and leaves the service
            // disabled.
            try
            {
                // The key and secret come from the remote store config even when the endpoint is
                // the debug override.
                SetupConnectorForApp(ConfiguredAppApiEndpoint, RemoteStoreConfig.StoreKey, RemoteStoreConfig.StoreSecret?.Value);

                foreach (CantWaitToLearn.Programme.Model.Programme programme in programmeLibrary.Programmes)
                {
                    SetupConnectorForProgramme(programme);
                }

                Debug.Log($"[ExperienceApiService] Initialized, running version: {AppLrs.version}");

                Enabled = true;
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[ExperienceApiService] Unable to initialize: {e}");
                Enabled = false;
            }

            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Unity calls this once per frame, so at most one queued request is started per frame.
        /// </summary>
        private void Update()
        {
            DequeueNextRequest();
        }

        /// <summary>
        /// Writes a JSON state document straight to the app store, so no retry or persistence
        /// applies. The agent's account name must parse as a GUID, because the consent lookup
        /// parses it.
        /// </summary>
        public UniTask SaveState(Agent agent, Activity activity, object data)
        {
            bool hasConsentFromUser = HasConsentFromUser(agent.account.name);
            if (!Enabled || !hasConsentFromUser)
            {
                return UniTask.CompletedTask;
            }

            string dataAsJson = JsonConvert.SerializeObject(data);

            byte[] byteData = System.Text.Encoding.UTF8.GetBytes(dataAsJson);

            AppRemoteLrs lrs = AppLrs;

            // The id depends only on account and activity, so a later save for the same pair
            // targets the same document. No registration is set on the save.
            StateDocument document = new StateDocument
            {
                id = "state-" + agent.account.name + "-" + activity.id,
                agent = agent,
                activity = activity,
                registration = null,
                contentType = "application/json",
                content = byteData
            };

            lrs.SaveState(document);

            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Rebuilds CurrentAgent from the profile first, then uploads age, year of birth and gender
        /// as the agent profile when the service is enabled and the learner has consented.
        /// </summary>
        public async UniTask SyncCurrentUserProfile()
        {
            UserProfileData userProfile = userService.Profile;

            if (userProfile?.PlayerGuid != null)
            {
                UpdateCurrentAgent();
            }
            else
            {
                ClearActor();
            }

            // If the profile is null, ClearActor has already emptied CurrentAgent, so the first
            // operand is true and userProfile is never dereferenced here.
            if (!HasCurrentAgent || userProfile.PlayerGuid == null)
            {
                Debug.LogWarning("[ExperienceApiService] SyncCurrentUserProfile was requested, but user is unknown. Is the user logged in?");
                return;
            }

            bool hasConsentFromUser = HasConsentFromUser(CurrentAgent.account.name);

            if (!Enabled || !hasConsentFromUser)
            {
                return;
            }

            var data = new
            {
                age         = userProfile.PlayerAge,
                yearOfBirth = userProfile.PlayerYearOfBirth,
                gender      = userProfile.PlayerGender
            };

            await SaveAgentProfile(CurrentAgent, data);
        }

        /// <summary>
        /// Writes straight to the app store like SaveState. The document id depends only on the
        /// account name, so every save for one agent targets the same profile document.
        /// </summary>
        public UniTask SaveAgentProfile(TinCan.Agent agent, object data)
        {
            bool hasConsentFromUser = HasConsentFromUser(agent.account.name);

            if (!Enabled || !hasConsentFromUser)
            {
                return UniTask.CompletedTask;
            }

            string dataAsJson = JsonConvert.SerializeObject(data);

            byte[] byteData = System.Text.Encoding.UTF8.GetBytes(dataAsJson);

            Debug.Log("[ExperienceApiService] Saving agent profile of agent with name: " + agent.name);

            AppRemoteLrs           lrs      = AppLrs;
            AgentProfileDocument   document = new AgentProfileDocument
            {
                id          = $"agent-profile-{agent.account.name}",
                agent       = agent,
                timestamp   = DateTime.Now,
                contentType = "application/json",
                content     = byteData
            };

            lrs.SaveAgentProfile(document);

            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Saving a statement for a programme changes the target lrs to a programme lrs.
        /// </summary>
        public async UniTask SaveStatementForProgramme(string progammeId, Statement statement, bool ignoreConsent = false)
        {
            // Null or unknown ids are dropped silently, including programmes that received no
            // connector in Initialize.
            if (progammeId == null ||
                !LrsByProgrammeId.ContainsKey(progammeId))
            {
                return;
            }

            ProgrammeRemoteLrs lrsForProgramme = LrsByProgrammeId[progammeId];

            await SaveStatement(statement, lrsForProgramme, ignoreConsent);
        }

        public async UniTask SaveStatementForCurrentProgramme(Statement statement, bool ignoreConsent = false)
        {
            // The static type ProgrammeRemoteLrs selects the programme-specific overload, even
            // when CurrentProgrammeLrs is null.
            await SaveStatement(statement, CurrentProgrammeLrs, ignoreConsent);
        }

        /// <summary>
        /// Saving a statement to the overarching, default, general lrs that is configured in the app config.
        /// Should rarely be used, if not for statements such as: opening/logging-in the app.
        /// Main CWTL statement processing is done through it's programmes lrs.
        /// </summary>
        public async UniTask SaveNonProgrammeStatement(Statement statement, bool ignoreConsent = false)
        {
            // AppLrs has the static type AppRemoteLrs, so the request is built as not programme
            // specific.
            await SaveStatement(statement, AppLrs, ignoreConsent);
        }

        /// <summary>
        /// Mutates the statement in place. Any actor, context and timestamp the caller set are
        /// kept, but the revision is overwritten and the learning-context extensions are added on
        /// every call.
        /// </summary>
        private void DecorateStatement(Statement statement)
        {
            // Refreshing first means a statement without an actor gets the learner who is logged
            // in right now.
            UpdateCurrentAgent();
            statement.actor     ??= CurrentAgent;
            statement.context   ??= new Context();
            statement.timestamp ??= DateTime.Now;
            statement.context.extensions ??= new Extensions();

            // Reads the saved game context from player prefs, with an empty default, and runs it
            // through the helper to get its analytics string.
            string currentLearningContext = LearningContextHelper.ToAnalyticsString(LearningContextHelper.FromLocalizationKeyToEnum(PlayerPrefsUtils.GetString(PlayerPrefStrings.GameContext, "")));

            statement.context.extensions = ExperienceApiUtils.AddFieldsToExtensions(statement.context.extensions,
                new Dictionary<string, JToken>()
                {
                    {
                        ContextExtensions.LEARNING_CONTEXT, currentLearningContext
                    },
                    {
                        ContextExtensions.LEARNING_CONTEXT_MORE_INFORMATION, PlayerPrefsUtils.GetString(PlayerPrefStrings.GameContextMoreInfo, "")
                    }
                });

            // Replaces any revision the caller set with the app version string.
            statement.context.revision = appVersion.GetVersionString(true);

            // Records the library's current programme id, whichever store the statement is
            // actually sent to.
            if (experienceApiConfig.TrackProgrammeIdInExtensions)
            {
                statement.context.extensions ??= new Extensions();

                statement.context.extensions = ExperienceApiUtils.AddFieldsToExtensions(
                    statement.context.extensions,
                    new Dictionary<string, JToken>()
                    {
                        {
                            ContextExtensions.PROGRAMME_ID, programmeLibrary?.CurrentProgramme?.Id
                        }
                    });
            }
        }

        /// <summary>
        /// Overloads are chosen by the static type of lrs; this one marks the request as app-wide,
        /// with no programme id.
        /// </summary>
        private SaveStatementRequest CreateSaveStatementRequest(Statement statement, AppRemoteLrs lrs)
        {
            return new SaveStatementRequest()
            {
                TargetLRS             = lrs,
                Statement             = statement,
                IsProgrammeSpecific   = false,
            };
        }

        /// <summary>
        /// ProgrammeId is read from the connector's programme and stays null when lrs is null.
        /// </summary>
        private SaveStatementRequest CreateSaveStatementRequest(Statement statement, ProgrammeRemoteLrs lrs)
        {
            return new SaveStatementRequest()
            {
                TargetLRS             = lrs,
                Statement             = statement,
                IsProgrammeSpecific   = true,
                ProgrammeId           = lrs?.Programme?.Id
            };
        }

        /// <summary>
        /// Decorates, checks consent and enqueues without sending. The returned task is already
        /// complete, so awaiting it does not wait for delivery.
        /// </summary>
        private UniTask SaveStatement(Statement statement, ProgrammeRemoteLrs lrs, bool ignoreConsent = false)
        {
            if (!Enabled)
            {
                return UniTask.CompletedTask;
            }

            DecorateStatement(statement);

            // Decoration has already copied CurrentAgent into a missing actor, so this triggers
            // only when both are null.
            if (statement.actor == null && !HasCurrentAgent)
            {
                Debug.LogWarning("[ExperienceApiService] SaveStatement was requested, but user is unknown. Is the user logged in?");
                return UniTask.CompletedTask;
            }
            // Consent is evaluated even when ignoreConsent is set, so the actor's account name
            // must still parse as a GUID.
            bool hasConsentFromUser = HasConsentFromUser(statement.actor.account.name);

            if (!ignoreConsent && !hasConsentFromUser)
            {
                return UniTask.CompletedTask;
            }

            SaveStatementRequest request = CreateSaveStatementRequest(statement, lrs);

            Debug.Log($"[ExperienceApiService] Queuing save statement request with statement id: {statement.id}. Containing: {ExperienceApiUtils.GetReadableStatement(statement)}.");
            RequestQueue.Enqueue(request);

            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Same steps as the programme overload; only the request it builds differs.
        /// </summary>
        private UniTask SaveStatement(Statement statement, AppRemoteLrs lrs, bool ignoreConsent = false)
        {
            if (!Enabled)
            {
                return UniTask.CompletedTask;
            }

            DecorateStatement(statement);

            if (statement.actor == null && !HasCurrentAgent)
            {
                Debug.LogWarning("[ExperienceApiService] SaveStatement was requested, but user is unknown. Is the user logged in?");
                return UniTask.CompletedTask;
            }
            bool hasConsentFromUser = HasConsentFromUser(statement.actor.account.name);

            if (!ignoreConsent && !hasConsentFromUser)
            {
                return UniTask.CompletedTask;
            }

            SaveStatementRequest request = CreateSaveStatementRequest(statement, lrs);

            Debug.Log($"[ExperienceApiService] Queuing save statement request with statement id: {statement.id}. Containing: {ExperienceApiUtils.GetReadableStatement(statement)}.");
            RequestQueue.Enqueue(request);

            return UniTask.CompletedTask;
        }

        #region Request Handling (retrying)
        /// <summary>
        /// Starts the send without awaiting it, so a slow request doesn't hold up the queue and
        /// several requests can be in flight at once.
        /// </summary>
        private void DequeueNextRequest()
        {
            if (RequestQueue.Count == 0)
            {
                return;
            }

            ExperienceApiRequest request = RequestQueue.Dequeue();
            TryQueuedRequest(request).Forget();
        }

        /// <summary>
        /// RetryTimes counts attempts. With 3 attempts and 1000 ms, three failures mean three sends
        /// and three 1 s waits, one of them after the last failure, before the request is
        /// persisted. With 0, the loop never runs and the request is persisted without being sent.
        /// </summary>
        private async UniTaskVoid TryQueuedRequest(ExperienceApiRequest request)
        {
            bool requestWasSuccessful = false;
            for (int amountOfRetries = 0; !requestWasSuccessful && amountOfRetries < experienceApiConfig.RetryTimes; amountOfRetries++)
            {
                // Checked before each attempt. When offline, the request is handed over at once
                // and the remaining attempts are not used.
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    Debug.LogWarning("[ExperienceApiService] No internet connection available. Persisting request...");
                    EnqueuePersistRequest(request);
                    return;
                }

                LRSResponse response = await request.Send();

                if (response.success)
                {
                    Debug.Log($"[ExperienceApiService] Request was successful!");
                    requestWasSuccessful = true;
                }
                else
                {
                    Debug.LogWarning("[ExperienceApiService] Request was unsuccessful, reason: " + response.errMsg);
                    // A realtime delay ignores Time.timeScale, so retries go on while the game is
                    // paused.
                    await UniTask.Delay(experienceApiConfig.RetryInterval, DelayType.Realtime, PlayerLoopTiming.Update);
                }
            }

            if (!requestWasSuccessful)
            {
                EnqueuePersistRequest(request);
            }
        }

        /// <summary>
        /// The request passes to the persistent service; nothing here keeps a reference to it.
        /// </summary>
        private void EnqueuePersistRequest(ExperienceApiRequest request)
        {
            persistentExperienceApiService.EnqueuePersistRequest(request);
        }
        #endregion

        private void SetupConnectorForApp(string endpoint, string storeKey, string storeSecret)
        {
            AppLrs = new AppRemoteLrs(endpoint, storeKey, storeSecret);
        }

        /// <summary>
        /// Each programme's own config supplies the endpoint, key and secret. The connector keeps
        /// its programme so requests can carry ProgrammeId.
        /// </summary>
        private void SetupConnectorForProgramme(CantWaitToLearn.Programme.Model.Programme programme)
        {
            CWTLRemoteConfig.RemoteExperienceApiStoreConfig lrsSetting = programme.ExperienceApiConfig;
            string                                       endpoint = lrsSetting.RestApiEndpoint;
            string                                       key      = lrsSetting.StoreKey;
            string                                       secret   = lrsSetting.StoreSecret?.Value;

            ProgrammeRemoteLrs programmeLrs = new ProgrammeRemoteLrs(endpoint, key, secret)
            {
                Programme = programme
            };

            LrsByProgrammeId[programme?.Id] = programmeLrs;
        }

        /// <summary>
        /// The agent name and the account name are both the GUID's string form, which
        /// HasConsentFromUser later parses back into a GUID.
        /// </summary>
        private void SetActor(Guid actorGuid)
        {
            string       name    = actorGuid.ToString();
            AgentAccount account = new AgentAccount {name = name, homePage = ExperienceApiConfig.ACCOUNT_HOME_PAGE};

            CurrentAgent = new Agent {name = name, account = account};
        }

        private void ClearActor()
        {
            CurrentAgent = null;
        }

        private void UpdateCurrentAgent()
        {
            UserProfileData userProfile = userService.Profile;

            if(userProfile == null)
            {
                ClearActor();
                return;
            }

            SetActor(userProfile.PlayerGuid.Value);
        }

        private bool HasConsentFromUser(string playerGuidString)
        {
            Guid playerGuid = Guid.Parse(playerGuidString);
            return HasConsentFromUser(playerGuid);
        }

        private bool HasConsentFromUser(Guid playerGuid)
        {
            UserProfileData userProfile = userDataProvider.GetUserProfileByPlayerGuid(playerGuid);

            // A GUID with no stored profile counts as no consent.
            if (userProfile == null)
            {
                return false;
            }

            return userProfile.PlayerConsentPrefs.Value;
        }
    }
}
