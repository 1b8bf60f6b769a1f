/*
 * Listens for learner progress, play-session and tracking-consent events and turns each into an
 * xAPI statement built with TinCan types, which it passes to the experience API service for
 * saving. Zenject calls Initialize to register one OnTrackEvent overload per event type, and
 * Dispose removes the same set. Each handler first checks a gate: the local override flag, or else
 * a per-statement boolean in the remote configuration. It then builds a verb, a target activity
 * and context extensions holding profile and curriculum ids, and links the statement to parent and
 * grouping activities before awaiting the save. The handlers are async void, so the dispatcher
 * does not wait for a save to finish.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Syvovo.Events;
using TinCan;
using UnityEngine;
using MelvoRio.CantWaitToLearn.ExperienceApi.Events;
using MelvoRio.CantWaitToLearn.ExperienceApi.Model;
using MelvoRio.CantWaitToLearn.ExperienceApi.Util;
using MelvoRio.CantWaitToLearn.Localization;
using MelvoRio.CantWaitToLearn.PlaySession.Events;
using MelvoRio.CantWaitToLearn.RemoteConfiguration;
using MelvoRio.CantWaitToLearn.User.Events;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using MelvoRio.CantWaitToLearn.User.Utils;
using Zenject;

namespace MelvoRio.CantWaitToLearn.ExperienceApi.Controller
{
    using Context = TinCan.Context;

    public class ExperienceApiTracker : IInitializable, IDisposable
    {
        /// <summary>
        /// Every dependency is filled in by Zenject field injection. They are only set after
        /// construction, which is why the setup work happens in Initialize and not in a
        /// constructor.
        /// </summary>
        [Inject] private IEventDispatcher eventDispatcher;
        [Inject] private IExperienceApiService experienceApiService;
        [Inject] private IUserDataProvider userDataProvider;
        [Inject] private IUserService userService;
        [Inject] private RemoteConfigurationProvider remoteConfigurationProvider;
        [Inject] private IExperienceApiConfig experienceApiConfig;
        [Inject] private LocalizationProvider localizationProvider;
        [Inject] private ProgressProvider progressProvider;

        /// <summary>
        /// The remote config is read again on every access, so a changed config applies from the
        /// next event onward. When no remote config is loaded, the property is null. Each gate
        /// compares `?.Flag != true`, so a null config, a null flag or a false flag all mean "do
        /// not track".
        /// </summary>
        public CWTLRemoteConfig.RemoteExperienceApiStatementTrackingConfig TrackStatement =>
            remoteConfigurationProvider.GetRemoteConfig()?.ExperienceApiStatementTrackingConfig;

        /// <summary>
        /// Zenject calls this after injection. The log only reports that the override is on; the
        /// override itself is checked again inside every handler.
        /// </summary>
        public void Initialize()
        {
            if (experienceApiConfig.OverrideStatementTrackingConfig)
            {
                Debug.Log(
                    "[ExperienceApiTracker] DEBUG: Will track all xAPI statements. Ignoring remote app config...");
            }

            AddEventListeners();
        }

        /// <summary>
        /// Unregisters exactly the set added in AddEventListeners. Any event type added there must
        /// also be removed here, or its handler stays subscribed after disposal.
        /// </summary>
        public void Dispose()
        {
            RemoveEventListeners();
        }

        /// <summary>
        /// The generic type argument picks the matching OnTrackEvent overload at compile time.
        /// Supporting a new event needs a new overload plus matching add and remove lines.
        /// </summary>
        private void AddEventListeners()
        {
            eventDispatcher.AddEventListener<LearnerAnsweredInteractionEvent>(OnTrackEvent);
            eventDispatcher.AddEventListener<LearnerStartedBubbleEvent>(OnTrackEvent);
            eventDispatcher.AddEventListener<LearnerCompletedBubbleEvent>(OnTrackEvent);
            eventDispatcher.AddEventListener<LearnerExitedBubbleEvent>(OnTrackEvent);
            eventDispatcher.AddEventListener<LearnerCompletedOnboardingEvent>(OnTrackEvent);
            eventDispatcher.AddEventListener<LearnerUnlockedLessonEvent>(OnTrackEvent);
            eventDispatcher.AddEventListener<LearnerStartedLessonEvent>(OnTrackEvent);
            eventDispatcher.AddEventListener<LearnerCompletedLessonEvent>(OnTrackEvent);
            eventDispatcher.AddEventListener<LearnerStartedGradeEvent>(OnTrackEvent);
            eventDispatcher.AddEventListener<PlaySessionStartedEvent>(OnTrackEvent);
            eventDispatcher.AddEventListener<PlaySessionEndedEvent>(OnTrackEvent);
            eventDispatcher.AddEventListener<UserTrackingConsentChangedEvent>(OnTrackEvent);
        }

        private void RemoveEventListeners()
        {
            eventDispatcher.RemoveEventListener<LearnerAnsweredInteractionEvent>(OnTrackEvent);
            eventDispatcher.RemoveEventListener<LearnerStartedBubbleEvent>(OnTrackEvent);
            eventDispatcher.RemoveEventListener<LearnerCompletedBubbleEvent>(OnTrackEvent);
            eventDispatcher.RemoveEventListener<LearnerExitedBubbleEvent>(OnTrackEvent);
            eventDispatcher.RemoveEventListener<LearnerCompletedOnboardingEvent>(OnTrackEvent);
            eventDispatcher.RemoveEventListener<LearnerUnlockedLessonEvent>(OnTrackEvent);
            eventDispatcher.RemoveEventListener<LearnerStartedLessonEvent>(OnTrackEvent);
            eventDispatcher.RemoveEventListener<LearnerCompletedLessonEvent>(OnTrackEvent);
            eventDispatcher.RemoveEventListener<LearnerStartedGradeEvent>(OnTrackEvent);
            eventDispatcher.RemoveEventListener<PlaySessionStartedEvent>(OnTrackEvent);
            eventDispatcher.RemoveEventListener<PlaySessionEndedEvent>(OnTrackEvent);
            eventDispatcher.RemoveEventListener<UserTrackingConsentChangedEvent>(OnTrackEvent);
        }

        /// <summary>
        /// Records that a learner started a bubble (exercise). The target is the exercise activity
        /// and the parent is the root game activity. No actor is set in this handler.
        /// </summary>
        private async void OnTrackEvent(LearnerStartedBubbleEvent evt)
        {
            if (!experienceApiConfig.OverrideStatementTrackingConfig)
            {
                // Example: with no remote config, `TrackStatement?.LearnerStartedBubble` is null,
                // `null != true` is true, and the handler returns without building anything.
                if (TrackStatement?.LearnerStartedBubble != true)
                {
                    return;
                }
            }

            Verb verb = new Verb
            {
                id = new Uri("http://activitystrea.ms/schema/1.0/start"),
                display = ExperienceApiUtils.ConstructEnglishLanguageMap("started")
            };

            string exerciseId = evt.BubbleId;
            Activity target = CreateBubbleActivity(exerciseId);
            Statement statement = new Statement
            {
                verb = verb,
                target = target
            };
            // userService itself may be null here. Then profileData is null, and the age,
            // year-of-birth and gender entries below all carry null values instead of throwing.
            UserProfileData profileData = userService?.Profile;

            // Each lesson-related entry uses a null-conditional chain. A missing Lesson, Building
            // or Grade gives a null entry rather than an exception. PreviouslyCompleted is read
            // directly from evt.
            statement.context = new Context()
            {
                extensions = ExperienceApiUtils.ConstructExtensions(new Dictionary<string, JToken>()
                {
                    {ContextExtensions.PREVIOUSLY_COMPLETED, evt.PreviouslyCompleted},
                    {ContextExtensions.AGE, profileData?.PlayerAge?.Value},
                    {ContextExtensions.YEAR_OF_BIRTH, profileData?.PlayerYearOfBirth?.Value},
                    {ContextExtensions.GENDER, profileData?.PlayerGender?.Value},
                    {ContextExtensions.GRADE_ID, evt?.Lesson?.Building?.Grade?.GradeId},
                    {ContextExtensions.BUILDING_ID, evt?.Lesson?.Building?.BuildingId},
                    {ContextExtensions.LESSON_ID, evt?.Lesson?.LessonId},
                    {ContextExtensions.LESSON_TYPE, evt?.Lesson?.LessonType},
                    {ContextExtensions.BUBBLE_TYPE, evt?.BubbleType},
                })
            };

            // Runs after context is assigned, so the parent link is added to this context and the
            // extensions are kept.
            SetParentActivityToRootActivity(statement);

            // The handler is async void, so the dispatcher gets no task back. An exception from
            // the save is not returned to the code that raised the event.
            await experienceApiService.SaveStatementForCurrentProgramme(statement);
        }

        /// <summary>
        /// Same shape as the started-bubble handler. It adds the mistake count, a play duration and
        /// a result whose success flag comes from the event.
        /// </summary>
        private async void OnTrackEvent(LearnerCompletedBubbleEvent evt)
        {
            if (!experienceApiConfig.OverrideStatementTrackingConfig)
            {
                if (TrackStatement?.LearnerCompletedBubble != true)
                {
                    return;
                }
            }

            Verb verb = new Verb
            {
                id = new Uri("http://activitystrea.ms/schema/1.0/complete"),
                display = ExperienceApiUtils.ConstructEnglishLanguageMap("completed")
            };

            string exerciseId = evt.BubbleId;
            Activity target = CreateBubbleActivity(exerciseId);
            Statement statement = new Statement
            {
                verb = verb,
                target = target
            };

            UserProfileData profileData = userService?.Profile;

            // DURATION is stored as whole seconds rounded down. For example, a PlayDuration of
            // 83.7 s becomes 83.
            statement.context = new Context()
            {
                extensions = ExperienceApiUtils.ConstructExtensions(new Dictionary<string, JToken>()
                {
                    {ContextExtensions.PREVIOUSLY_COMPLETED, evt.PreviouslyCompleted},
                    {ContextExtensions.AMOUNT_OF_MISTAKES, evt.MistakesMade},
                    {ContextExtensions.AGE, profileData?.PlayerAge?.Value},
                    {ContextExtensions.YEAR_OF_BIRTH, profileData?.PlayerYearOfBirth?.Value},
                    {ContextExtensions.GENDER, profileData?.PlayerGender?.Value},
                    {ContextExtensions.GRADE_ID, evt?.Lesson?.Building?.Grade?.GradeId},
                    {ContextExtensions.BUILDING_ID, evt?.Lesson?.Building?.BuildingId},
                    {ContextExtensions.LESSON_ID, evt?.Lesson?.LessonId},
                    {ContextExtensions.LESSON_TYPE, evt?.Lesson?.LessonType},
                    {ContextExtensions.BUBBLE_TYPE, evt?.BubbleType},
                    {ContextExtensions.DURATION, Math.Floor(evt.PlayDuration.TotalSeconds)},
                })
            };

            statement.result = new Result()
            {
                success = evt.IsSuccess
            };

            SetParentActivityToRootActivity(statement);
            await experienceApiService.SaveStatementForCurrentProgramme(statement);
        }

        /// <summary>
        /// Like the started-bubble handler, but it also records the play duration in whole seconds
        /// and sets no result.
        /// </summary>
        private async void OnTrackEvent(LearnerExitedBubbleEvent evt)
        {
            if (!experienceApiConfig.OverrideStatementTrackingConfig)
            {
                if (TrackStatement?.LearnerExitedBubble != true)
                {
                    return;
                }
            }

            Verb verb = new Verb
            {
                id = new Uri("http://adlnet.gov/expapi/verbs/exited"),
                display = ExperienceApiUtils.ConstructEnglishLanguageMap("exited")
            };

            string exerciseId = evt.BubbleId;
            Activity target = CreateBubbleActivity(exerciseId);
            Statement statement = new Statement
            {
                verb = verb,
                target = target
            };

            UserProfileData profileData = userService?.Profile;

            statement.context = new Context()
            {
                extensions = ExperienceApiUtils.ConstructExtensions(new Dictionary<string, JToken>()
                {
                    {ContextExtensions.PREVIOUSLY_COMPLETED, evt.PreviouslyCompleted},
                    {ContextExtensions.AGE, profileData?.PlayerAge?.Value},
                    {ContextExtensions.YEAR_OF_BIRTH, profileData?.PlayerYearOfBirth?.Value},
                    {ContextExtensions.GENDER, profileData?.PlayerGender?.Value},
                    {ContextExtensions.GRADE_ID, evt?.Lesson?.Building?.Grade?.GradeId},
                    {ContextExtensions.BUILDING_ID, evt?.Lesson?.Building?.BuildingId},
                    {ContextExtensions.LESSON_ID, evt?.Lesson?.LessonId},
                    {ContextExtensions.LESSON_TYPE, evt?.Lesson?.LessonType},
                    {ContextExtensions.BUBBLE_TYPE, evt?.BubbleType},
                    {ContextExtensions.DURATION, Math.Floor(evt.PlayDuration.TotalSeconds)},
                })
            };

            SetParentActivityToRootActivity(statement);
            await experienceApiService.SaveStatementForCurrentProgramme(statement);
        }

        /// <summary>
        /// Records one answered interaction. The target is a question activity, the parent is the
        /// exercise it belongs to, and the root game activity is added as a grouping.
        /// </summary>
        private async void OnTrackEvent(LearnerAnsweredInteractionEvent evt)
        {
            if (!experienceApiConfig.OverrideStatementTrackingConfig)
            {
                if (TrackStatement?.LearnerAnsweredInteraction != true)
                {
                    return;
                }
            }

            Verb verb = new Verb
            {
                id = new Uri("http://adlnet.gov/expapi/verbs/answered"),
                display = ExperienceApiUtils.ConstructEnglishLanguageMap("answered")
            };

            // The activity id is chosen in order: AnalyticsId if it is non-empty, otherwise
            // InteractionType, otherwise InteractionId. `??` only skips null, so an empty
            // InteractionType string is still used. Example: AnalyticsId "", InteractionType null
            // and InteractionId "q7" give "q7".
            string interactionId = evt.AnalyticsId;
            if (string.IsNullOrEmpty(interactionId))
                interactionId = evt.InteractionType ?? evt.InteractionId;
            // The chosen id is also used as the activity name and in its description. Two
            // interactions with the same analytics id therefore map to one activity.
            string activityIri = ExperienceApiUtils.ConstructUriString("interactions/" + interactionId);
            Activity target = new Activity()
            {
                id = activityIri,
                definition = new ActivityDefinition()
                {
                    name = ExperienceApiUtils.ConstructEnglishLanguageMap(interactionId),
                    description = ExperienceApiUtils.ConstructEnglishLanguageMap("Interaction with id: " + interactionId),
                    type = new Uri("http://adlnet.gov/expapi/activities/question")
                }
            };

            Statement statement = new Statement
            {
                verb = verb,
                target = target
            };

            statement.result = new Result()
            {
                success = evt.IsSuccess
            };

            UserProfileData profileData = userService?.Profile;

            // Kept as its own dictionary so it can be copied when extra analytics data is added,
            // and reused unchanged if that fails.
            Dictionary<string, JToken> baseExtensions = new Dictionary<string, JToken>()
            {
                {ContextExtensions.BUBBLE_ID, evt.BubbleId},
                {ContextExtensions.BUBBLE_TYPE, evt.BubbleType},
                {ContextExtensions.INTERACTION_ID, evt.InteractionId},
                {ContextExtensions.INTERACTION_TYPE, evt.InteractionType},
                {ContextExtensions.INTERACTION_CODE, evt.InteractionCode},
                {ContextExtensions.PREVIOUSLY_COMPLETED, evt.PreviouslyCompleted},
                {ContextExtensions.AMOUNT_OF_MISTAKES, evt.MistakesMade},
                {ContextExtensions.AGE, profileData?.PlayerAge?.Value},
                {ContextExtensions.YEAR_OF_BIRTH, profileData?.PlayerYearOfBirth?.Value},
                {ContextExtensions.GENDER, profileData?.PlayerGender?.Value},
                {ContextExtensions.GRADE_ID, evt?.Lesson?.Building?.Grade?.GradeId},
                {ContextExtensions.BUILDING_ID, evt?.Lesson?.Building?.BuildingId},
                {ContextExtensions.LESSON_ID, evt?.Lesson?.LessonId},
                {ContextExtensions.LESSON_TYPE, evt?.Lesson?.LessonType},
                {ContextExtensions.DURATION, Math.Floor(evt.PlayDuration.TotalSeconds)}
            };

            // Built before the branch so the else path and the catch fallback both assign the same
            // base context.
            Context baseContext = new Context()
            {
                extensions = ExperienceApiUtils.ConstructExtensions(baseExtensions)
            };

            // Extra data depends only on the remote flag; the local override does not bypass it.
            // With the override on and no remote config, only the base extensions are sent.
            if (TrackStatement?.LearnerAnsweredInteractionAdditionalAnalyticsData == true)
            {
                // Any exception while merging falls back to the base context, so a bad extra entry
                // never stops the statement from being saved. Examples are a null
                // AdditionalAnalyticsData, a key that is not a valid relative URI, or a duplicate
                // key.
                try
                {
                    // The base entries are copied into a new dictionary so baseExtensions stays
                    // unchanged for the fallback.
                    Dictionary<string, JToken> extendedExtensions = new Dictionary<string, JToken>();

                    // add previous extensions
                    foreach (var kvPair in baseExtensions)
                    {
                        extendedExtensions.Add(kvPair.Key, kvPair.Value);
                    }

                    // Add additional analytics data
                    Uri contextBaseUrl = new Uri(ContextExtensions.ADDITIONAL_INTERACTION_DATA + "/");
                    // The trailing slash added above makes each key resolve as a new path segment.
                    // Example: base ".../extra" becomes ".../extra/", and key "score" resolves to
                    // ".../extra/score". Without the slash, "score" would replace the last segment
                    // "extra".
                    foreach (var kvPair in evt.AdditionalAnalyticsData)
                    {
                        // convert data to json-friendly format
                        string value = TryConvertToString(kvPair.Value);
                        // Dictionary.Add throws on a key that already exists. One clashing key
                        // therefore drops all the additional data through the catch below.
                        extendedExtensions.Add(new Uri(contextBaseUrl, kvPair.Key).ToString(), value);
                    }

                    statement.context = new Context()
                    {
                        extensions = ExperienceApiUtils.ConstructExtensions(extendedExtensions)
                    };
                }
                catch (Exception e)
                {
                    // The error and the fallback are logged, and the statement is still saved with
                    // the base context.
                    Debug.LogError(
                        $"[ExperienceApiTracker] Unable to log additional analytics data, falling back to base extensions. Reason: {e}");
                    statement.context = baseContext;
                }
            }
            else
            {
                statement.context = baseContext;
            }

            // Set parent context activity to exercise
            var bubbleId = evt.BubbleId;
            // Unlike the bubble handlers, the parent here is the exercise, and the root game
            // activity is added as a grouping.
            var exerciseActivity = CreateBubbleActivity(bubbleId);
            SetParentActivity(statement, exerciseActivity);

            AddGroupingActivity(statement, GetRootActivity());

            await experienceApiService.SaveStatementForCurrentProgramme(statement);
        }

        /// <summary>
        /// This handler has no gate of its own; the remote flag is checked inside
        /// SaveLearnerStartedGameStatement. The event's model and PlayerGuid are read before that
        /// check.
        /// </summary>
        private async void OnTrackEvent(PlaySessionStartedEvent evt)
        {
            var playerGuid = evt?.PlaySessionModel?.PlayerGuid;
            var at = evt.PlaySessionModel.Start;
            await SaveLearnerStartedGameStatement(playerGuid.Value, at);
        }

        /// <summary>
        /// Unlike most handlers, this one sets the actor explicitly from the player GUID. Its
        /// timestamp is the session start time, not the moment of sending.
        /// </summary>
        private async UniTask SaveLearnerStartedGameStatement(Guid playerGuid, DateTime at)
        {
            if (!experienceApiConfig.OverrideStatementTrackingConfig)
            {
                if (TrackStatement?.LearnerStartedGame != true)
                {
                    return;
                }
            }

            string playerGuidString = playerGuid.ToString();
            if (string.IsNullOrEmpty(playerGuidString))
            {
                Debug.LogError(
                    "[ExperienceApiTracker] Attempted to save game started statement without actor GUID. Statement will not be saved.");
                return;
            }

            // Create statement
            Agent agent = CreateAgentFromPlayerGuid(playerGuidString);

            Verb verb = new Verb
            {
                id = new Uri("http://activitystrea.ms/schema/1.0/start"),
                display = ExperienceApiUtils.ConstructEnglishLanguageMap("started")
            };
            // The target is the root game activity itself, so no parent activity is added.
            Activity target = GetRootActivity();

            Statement statement = new Statement
            {
                actor = agent,
                verb = verb,
                target = target
            };

            // Fetch user data
            UserProfileData profileData = userDataProvider.GetUserProfileByPlayerGuid(playerGuid);

            // The profile is looked up by the session's player GUID through userDataProvider, not
            // taken from userService's current profile.
            statement.context = new Context()
            {
                extensions = ExperienceApiUtils.ConstructExtensions(new Dictionary<string, JToken>
                {
                    {ContextExtensions.AGE, profileData?.PlayerAge?.Value},
                    {ContextExtensions.YEAR_OF_BIRTH, profileData?.PlayerYearOfBirth?.Value},
                    {ContextExtensions.GENDER, profileData?.PlayerGender?.Value}
                })
            };
            // Setting the timestamp records when the session started, even if the save happens
            // later.
            statement.timestamp = at;

            await experienceApiService.SaveStatementForCurrentProgramme(statement);
        }

        /// <summary>
        /// Records the end of a play session. The verb depends on whether the player has finished
        /// onboarding, and the statement is saved to the session's own programme.
        /// </summary>
        private async void OnTrackEvent(PlaySessionEndedEvent evt)
        {
            Guid? playerGuid = evt?.PlaySessionModel?.PlayerGuid;
            string programmeId = evt?.PlaySessionModel?.ProgrammeId;
            // A missing model or GUID gives a null string. The handler then logs an error and
            // returns before any lookup.
            string playerGuidString = playerGuid.HasValue ? playerGuid.Value.ToString() : null;
            if (string.IsNullOrEmpty(playerGuidString))
            {
                Debug.LogError(
                    "[ExperienceApiTracker] Attempted to save game suspended statement without actor GUID. Statement will not be saved.");
                return;
            }

            // Create statement
            var agent = CreateAgentFromPlayerGuid(playerGuidString);
            var userProfile = userDataProvider.GetUserProfileByPlayerGuid(playerGuid.Value);

            // Progress is loaded for the session's programme before the gate check. This await
            // therefore happens even when the chosen statement type turns out to be disabled.
            UserProgressData userProgress = await progressProvider.GetUserProgressForProgramme(
                programmeId, playerGuid.Value);

            // Without progress the onboarding state cannot be worked out, so no statement is
            // saved.
            if (userProgress == null)
            {
                Debug.LogError(
                    $"[ExperienceApiTracker] Attempted to save game suspended statement for user without progress for the '{programmeId}' programme. Statement will not be saved.");
                return;
            }

            // Finished onboarding selects "suspended", gated by LearnerSuspendedGame. Otherwise
            // the handler uses "exited", gated by LearnerExitedGame. Each branch has its own
            // remote flag.
            bool userHasFinishedOnboarding = UserUtils.AccountCreationProcessFinished(userProfile, userProgress);

            Verb verb = new Verb();

            // If user has completedOnboarding use 'suspended' otherwise use 'exited'
            if (userHasFinishedOnboarding)
            {
                verb.id = new Uri("http://adlnet.gov/expapi/verbs/suspended");
                verb.display = ExperienceApiUtils.ConstructEnglishLanguageMap("suspended");

                if (!experienceApiConfig.OverrideStatementTrackingConfig)
                {
                    if (TrackStatement?.LearnerSuspendedGame != true)
                    {
                        return;
                    }
                }
            }
            else
            {
                verb.id = new Uri("http://adlnet.gov/expapi/verbs/exited");
                verb.display = ExperienceApiUtils.ConstructEnglishLanguageMap("exited");

                if (!experienceApiConfig.OverrideStatementTrackingConfig)
                {
                    if (TrackStatement?.LearnerExitedGame != true)
                    {
                        return;
                    }
                }
            }

            Activity target = GetRootActivity();

            Statement statement = new Statement
            {
                actor = agent,
                verb = verb,
                target = target
            };

            // The duration comes from the session model and is rounded down to whole seconds. For
            // example, 125.9 s is stored as 125.
            statement.context = new Context()
            {
                extensions = ExperienceApiUtils.ConstructExtensions(new Dictionary<string, JToken>
                {
                    {ContextExtensions.DURATION, Math.Floor(evt.PlaySessionModel.Duration.TotalSeconds)},
                    {ContextExtensions.AGE, userProfile?.PlayerAge?.Value},
                    {ContextExtensions.YEAR_OF_BIRTH, userProfile?.PlayerYearOfBirth?.Value},
                    {ContextExtensions.GENDER, userProfile?.PlayerGender?.Value}
                })
            };

            // The timestamp is the session's End value, so the statement is dated to when the
            // session finished.
            statement.timestamp = evt.PlaySessionModel.End;

            // The programme id comes from the session model, not from whichever programme is
            // current when the save runs.
            await experienceApiService.SaveStatementForProgramme(programmeId, statement);
        }

        /// <summary>
        /// Age, year of birth and gender come from the event, not from the stored profile.
        /// </summary>
        private async void OnTrackEvent(LearnerCompletedOnboardingEvent evt)
        {
            if (!experienceApiConfig.OverrideStatementTrackingConfig)
            {
                if (TrackStatement?.LearnerCompletedOnboarding != true)
                {
                    return;
                }
            }

            // Create statement
            Verb verb = new Verb
            {
                id = new Uri("http://activitystrea.ms/schema/1.0/complete"),
                display = ExperienceApiUtils.ConstructEnglishLanguageMap("completed")
            };
            Activity target = new Activity
            {
                id = Activities.ONBOARDING,
                definition = new ActivityDefinition
                {
                    name = ExperienceApiUtils.ConstructEnglishLanguageMap("Onboarding"),
                    description = ExperienceApiUtils.ConstructEnglishLanguageMap(
                        "Onboarding section of the game"),
                    type = ActivityTypes.ONBOARDING
                }
            };

            Statement statement = new Statement
            {
                verb = verb,
                target = target,
                context = new Context()
                {
                    extensions = ExperienceApiUtils.ConstructExtensions(new Dictionary<string, JToken>
                    {
                        {ContextExtensions.AGE, evt.Age},
                        {ContextExtensions.YEAR_OF_BIRTH, evt.YearOfBirth},
                        {ContextExtensions.GENDER, evt.Gender}
                    })
                }
            };

            SetParentActivityToRootActivity(statement);

            await experienceApiService.SaveStatementForCurrentProgramme(statement);
        }

        /// <summary>
        /// Records the player's answer to the consent prompt. The verb is accept when evt.Consents
        /// is true and reject otherwise. The actor is built inline from evt.PlayerGuid.
        /// </summary>
        private async void OnTrackEvent(UserTrackingConsentChangedEvent evt)
        {
            if (!experienceApiConfig.OverrideStatementTrackingConfig)
            {
                if (TrackStatement?.LearnerTrackingConsentChanged != true)
                {
                    return;
                }
            }

            // Create statement
            Verb verb = new Verb();
            if (evt.Consents)
            {
                verb.id = new Uri("http://activitystrea.ms/schema/1.0/accept");
                verb.display = ExperienceApiUtils.ConstructEnglishLanguageMap("accepted");
            }
            else
            {
                verb.id = new Uri("http://activitystrea.ms/schema/1.0/reject");
                verb.display = ExperienceApiUtils.ConstructEnglishLanguageMap("rejected");
            }

            Activity target = new Activity
            {
                id = Activities.DATA_COLLECTION,
                definition = new ActivityDefinition
                {
                    name = ExperienceApiUtils.ConstructEnglishLanguageMap("Data collection"),
                    description =
                        ExperienceApiUtils.ConstructEnglishLanguageMap(
                            "Whether the user consented to data collection"),
                    type = ActivityTypes.DATA_COLLECTION_PROMPT
                }
            };

            string playerGuid = evt.PlayerGuid.ToString();

            Statement statement = new Statement
            {
                verb = verb,
                target = target,
                actor = new Agent
                {
                    name = playerGuid,
                    account = new AgentAccount()
                    {
                        name = playerGuid,
                        homePage = ExperienceApiConfig.ACCOUNT_HOME_PAGE
                    }
                }
            };

            // Title and description are joined with " - ". Example: title "T" and description "D"
            // give "T - D". The current-language version and the English version are both stored
            // as separate extensions.
            string textInCurrentLanguage =
                localizationProvider.GetText(LocalizationTags.CONSENT_FLOW_TITLE) + " - " +
                localizationProvider.GetText(LocalizationTags.CONSENT_FLOW_DESCRIPTION);
            string textInDefaultLanguage =
                localizationProvider.GetText(LocalizationTags.CONSENT_FLOW_TITLE, Polyglot.Language.English) + " - " +
                localizationProvider.GetText(LocalizationTags.CONSENT_FLOW_DESCRIPTION, Polyglot.Language.English);

            statement.context = new Context
            {
                extensions = ExperienceApiUtils.ConstructExtensions(new Dictionary<string, JToken>
                {
                    {ContextExtensions.CONSENT_TEXT_LOCALIZED, textInCurrentLanguage},
                    {ContextExtensions.CONSENT_TEXT, textInDefaultLanguage}
                })
            };

            // Even though this handler sets its own actor, it still links to the root game
            // activity as parent.
            SetParentActivityToRootActivity(statement);

            // This handler uses SaveNonProgrammeStatement, unlike the others, and passes
            // ignoreConsent set to true. The statement is therefore not tied to a programme.
            await experienceApiService.SaveNonProgrammeStatement(statement, ignoreConsent: true);
        }

        /// <summary>
        /// The three lesson handlers share one structure. The target is the lesson, the parent is
        /// its building, and the groupings are the grade and then the root game activity. Grade,
        /// building and lesson type come straight from the event.
        /// </summary>
        private async void OnTrackEvent(LearnerUnlockedLessonEvent evt)
        {
            if (!experienceApiConfig.OverrideStatementTrackingConfig)
            {
                if (TrackStatement?.LearnerUnlockedLesson != true)
                {
                    return;
                }
            }

            // The verb id comes from the Verbs.UNLOCKED constant rather than an inline URI. `new
            // Uri` throws if that constant is not an absolute URI.
            Verb verb = new Verb
            {
                id = new Uri(Verbs.UNLOCKED),
                display = ExperienceApiUtils.ConstructEnglishLanguageMap("unlocked")
            };

            Activity target = CreateLessonActivity(evt.LessonId);
            Statement statement = new Statement
            {
                verb = verb,
                target = target
            };
            UserProfileData profileData = userService?.Profile;

            statement.context = new Context()
            {
                extensions = ExperienceApiUtils.ConstructExtensions(new Dictionary<string, JToken>()
                {
                    {ContextExtensions.GRADE_ID, evt.GradeId},
                    {ContextExtensions.BUILDING_ID, evt.BuildingId},
                    {ContextExtensions.LESSON_TYPE, evt.LessonType.ToString()},
                    {ContextExtensions.AGE, profileData?.PlayerAge?.Value},
                    {ContextExtensions.YEAR_OF_BIRTH, profileData?.PlayerYearOfBirth?.Value},
                    {ContextExtensions.GENDER, profileData?.PlayerGender?.Value},
                })
            };

            // SetParentActivity replaces the parent list, while AddGroupingActivity appends. The
            // grouping therefore ends up as [grade, root] in that order.
            SetParentActivity(statement, CreateBuildingActivity(evt.BuildingId));
            AddGroupingActivity(statement, CreateGradeActivity(evt.GradeId));
            AddGroupingActivity(statement, GetRootActivity());

            await experienceApiService.SaveStatementForCurrentProgramme(statement);
        }

        /// <summary>
        /// Same as the unlock handler except for the "started" verb and its remote flag.
        /// </summary>
        private async void OnTrackEvent(LearnerStartedLessonEvent evt)
        {
            if (!experienceApiConfig.OverrideStatementTrackingConfig)
            {
                if (TrackStatement?.LearnerStartedLesson != true)
                {
                    return;
                }
            }

            Verb verb = new Verb
            {
                id = new Uri("http://activitystrea.ms/schema/1.0/start"),
                display = ExperienceApiUtils.ConstructEnglishLanguageMap("started")
            };

            Activity target = CreateLessonActivity(evt.LessonId);
            Statement statement = new Statement
            {
                verb = verb,
                target = target
            };
            UserProfileData profileData = userService?.Profile;

            statement.context = new Context()
            {
                extensions = ExperienceApiUtils.ConstructExtensions(new Dictionary<string, JToken>()
                {
                    {ContextExtensions.GRADE_ID, evt.GradeId},
                    {ContextExtensions.BUILDING_ID, evt.BuildingId},
                    {ContextExtensions.LESSON_TYPE, evt.LessonType.ToString()},
                    {ContextExtensions.AGE, profileData?.PlayerAge?.Value},
                    {ContextExtensions.YEAR_OF_BIRTH, profileData?.PlayerYearOfBirth?.Value},
                    {ContextExtensions.GENDER, profileData?.PlayerGender?.Value},
                })
            };

            SetParentActivity(statement, CreateBuildingActivity(evt.BuildingId));
            AddGroupingActivity(statement, CreateGradeActivity(evt.GradeId));
            AddGroupingActivity(statement, GetRootActivity());

            await experienceApiService.SaveStatementForCurrentProgramme(statement);
        }

        /// <summary>
        /// Same as the unlock handler except for the "completed" verb and its remote flag. No
        /// result is attached.
        /// </summary>
        private async void OnTrackEvent(LearnerCompletedLessonEvent evt)
        {
            if (!experienceApiConfig.OverrideStatementTrackingConfig)
            {
                if (TrackStatement?.LearnerCompletedLesson != true)
                {
                    return;
                }
            }

            Verb verb = new Verb
            {
                id = new Uri("http://activitystrea.ms/schema/1.0/complete"),
                display = ExperienceApiUtils.ConstructEnglishLanguageMap("completed")
            };

            Activity target = CreateLessonActivity(evt.LessonId);
            Statement statement = new Statement
            {
                verb = verb,
                target = target
            };

            UserProfileData profileData = userService?.Profile;

            statement.context = new Context()
            {
                extensions = ExperienceApiUtils.ConstructExtensions(new Dictionary<string, JToken>()
                {
                    {ContextExtensions.GRADE_ID, evt.GradeId},
                    {ContextExtensions.BUILDING_ID, evt.BuildingId},
                    {ContextExtensions.LESSON_TYPE, evt.LessonType.ToString()},
                    {ContextExtensions.AGE, profileData?.PlayerAge?.Value},
                    {ContextExtensions.YEAR_OF_BIRTH, profileData?.PlayerYearOfBirth?.Value},
                    {ContextExtensions.GENDER, profileData?.PlayerGender?.Value},
                })
            };

            SetParentActivity(statement, CreateBuildingActivity(evt.BuildingId));
            AddGroupingActivity(statement, CreateGradeActivity(evt.GradeId));
            AddGroupingActivity(statement, GetRootActivity());

            await experienceApiService.SaveStatementForCurrentProgramme(statement);
        }

        /// <summary>
        /// Records that a player started a grade. The actor comes from evt.PlayerGuid and the
        /// statement is saved to the event's programme.
        /// </summary>
        private async void OnTrackEvent(LearnerStartedGradeEvent evt)
        {
            if (!experienceApiConfig.OverrideStatementTrackingConfig)
            {
                if (TrackStatement?.LearnerStartedGrade != true)
                {
                    return;
                }
            }

            Verb verb = new Verb
            {
                id = new Uri("http://activitystrea.ms/schema/1.0/start"),
                display = ExperienceApiUtils.ConstructEnglishLanguageMap("started")
            };

            Activity target = CreateGradeActivity(evt.GradeId);
            string playerGuid = evt.PlayerGuid.ToString();
            Statement statement = new Statement
            {
                verb = verb,
                target = target,
                actor = new Agent
                {
                    name = playerGuid,
                    account = new AgentAccount()
                    {
                        name = playerGuid,
                        homePage = ExperienceApiConfig.ACCOUNT_HOME_PAGE
                    }
                }
            };
            UserProfileData profileData = userService?.Profile;

            statement.context = new Context()
            {
                extensions = ExperienceApiUtils.ConstructExtensions(new Dictionary<string, JToken>()
                {
                    {ContextExtensions.IS_INITIAL_STARTING_GRADE, evt.IsInitialStartingGrade},
                    {ContextExtensions.AGE, profileData?.PlayerAge?.Value},
                    {ContextExtensions.YEAR_OF_BIRTH, profileData?.PlayerYearOfBirth?.Value},
                    {ContextExtensions.GENDER, profileData?.PlayerGender?.Value}
                })
            };

            // The statement is linked only to the root game activity; no grouping is added.
            SetParentActivityToRootActivity(statement);

            // If evt.Programme is null, a null programme id is passed to
            // SaveStatementForProgramme.
            string programmeId = evt.Programme?.Id;
            await experienceApiService.SaveStatementForProgramme(programmeId, statement);
        }

        /// <summary>
        /// Shortcut used by handlers whose only context link is the root game activity.
        /// </summary>
        private void SetParentActivityToRootActivity(Statement statement)
        {
            Activity rootActivity = GetRootActivity();
            SetParentActivity(statement, rootActivity);
        }

        /// <summary>
        /// Creates the context and the contextActivities holder only when they are missing, so
        /// existing extensions are kept. The parent list is replaced by a one-item list, so a
        /// second call keeps only the last activity.
        /// </summary>
        private void SetParentActivity(Statement statement, Activity activity)
        {
            if (statement.context == null)
            {
                statement.context = new Context();
            }

            if (statement.context.contextActivities == null)
            {
                statement.context.contextActivities = new ContextActivities();
            }

            statement.context.contextActivities.parent = new List<Activity> {activity};
        }

        /// <summary>
        /// Creates any missing context objects as SetParentActivity does, then appends without
        /// checking for duplicates. Each call adds one more entry to grouping.
        /// </summary>
        private void AddGroupingActivity(Statement statement, Activity activity)
        {
            if (statement.context == null)
            {
                statement.context = new Context();
            }

            if (statement.context.contextActivities == null)
            {
                statement.context.contextActivities = new ContextActivities();
            }

            if (statement.context.contextActivities.grouping == null)
            {
                statement.context.contextActivities.grouping = new List<Activity>();
            }

            statement.context.contextActivities.grouping.Add(activity);
        }

        /// <summary>
        /// Creates an Activity that represents a Bubble (also know as an exercise)
        /// </summary>
        private Activity CreateBubbleActivity(string bubbleId)
        {
            // The exercise activity id is the "exercises/" path plus the bubble id, built by
            // ConstructUriString. The raw bubble id also serves as the display name.
            string exerciseActivityAtId = ExperienceApiUtils.ConstructUriString("exercises/" + bubbleId);
            Activity exerciseActivity = new Activity
            {
                id = exerciseActivityAtId,
                definition = new ActivityDefinition
                {
                    name = ExperienceApiUtils.ConstructEnglishLanguageMap(bubbleId),
                    description = ExperienceApiUtils.ConstructEnglishLanguageMap("Exercise with id: " + bubbleId),
                    type = ActivityTypes.EXERCISE
                }
            };

            return exerciseActivity;
        }

        /// <summary>
        /// Creates an Activity that represents a Building
        /// </summary>
        private Activity CreateBuildingActivity(string buildingId)
        {
            // Same pattern with a "buildings/" path and the building activity type.
            string buildingActivityAtId = ExperienceApiUtils.ConstructUriString("buildings/" + buildingId);
            Activity buildingActivity = new Activity
            {
                id = buildingActivityAtId,
                definition = new ActivityDefinition
                {
                    name = ExperienceApiUtils.ConstructEnglishLanguageMap(buildingId),
                    description = ExperienceApiUtils.ConstructEnglishLanguageMap("Building with id: " + buildingId),
                    type = ActivityTypes.BUILDING
                }
            };

            return buildingActivity;
        }

        /// <summary>
        /// Creates an Activity that represents a Lesson
        /// </summary>
        private Activity CreateLessonActivity(string lessonId)
        {
            // Same pattern with a "lessons/" path and the lesson activity type.
            string lessonActivityAtId = ExperienceApiUtils.ConstructUriString("lessons/" + lessonId);
            Activity lessonActivity = new Activity
            {
                id = lessonActivityAtId,
                definition = new ActivityDefinition
                {
                    name = ExperienceApiUtils.ConstructEnglishLanguageMap(lessonId),
                    description = ExperienceApiUtils.ConstructEnglishLanguageMap("Lesson with id: " + lessonId),
                    type = ActivityTypes.LESSON
                }
            };

            return lessonActivity;
        }

        /// <summary>
        /// Creates an Activity that represents a Grade
        /// </summary>
        private Activity CreateGradeActivity(string gradeId)
        {
            // Same pattern with a "grades/" path and the grade activity type.
            string gradeActivityAtId = ExperienceApiUtils.ConstructUriString("grades/" + gradeId);
            Activity gradeActivity = new Activity
            {
                id = gradeActivityAtId,
                definition = new ActivityDefinition
                {
                    name = ExperienceApiUtils.ConstructEnglishLanguageMap(gradeId),
                    description = ExperienceApiUtils.ConstructEnglishLanguageMap("Grade with id: " + gradeId),
                    type = ActivityTypes.GRADE
                }
            };
            return gradeActivity;
        }

        /// <summary>
        /// Creates an Activity that represents the game itself
        /// </summary>
        private Activity GetRootActivity()
        {
            // A new but identical Activity is built on each call. Statements therefore never share
            // one mutable instance, yet they all carry the same root id.
            return new Activity
            {
                id = Activities.ROOT_ACTIVITY,
                definition = new ActivityDefinition()
                {
                    name = ExperienceApiUtils.ConstructEnglishLanguageMap("Can't Wait to Learn"),
                    description = ExperienceApiUtils.ConstructEnglishLanguageMap("The Can't Wait to Learn game"),
                    type = new Uri("http://activitystrea.ms/schema/1.0/game")
                }
            };
        }

        /// <summary>
        /// Converts the GUID to its string form and delegates, so both overloads build the same
        /// agent.
        /// </summary>
        private Agent CreateAgentFromPlayerGuid(Guid playerGuid)
        {
            return CreateAgentFromPlayerGuid(playerGuid.ToString());
        }


        private Agent CreateAgentFromPlayerGuid(string playerGuidString)
        {
            // The GUID string is used both as the agent name and as the account name, under the
            // configured account home page.
            return new Agent
            {
                name = playerGuidString,
                account = new AgentAccount
                {
                    name = playerGuidString,
                    homePage = ExperienceApiConfig.ACCOUNT_HOME_PAGE
                }
            };
        }

        /// <summary>
        /// Tries to convert object to a string. If it fails due to an Exception it will fallback to a default value.
        /// </summary>
        private string TryConvertToString(object value, string defaultValue = "")
        {
            // Convert.ToString returns an empty string for null. Only an exception thrown while
            // converting, for example from a custom ToString, reaches the catch. Then a warning is
            // logged and defaultValue is returned, which is "" unless the caller passes another
            // value.
            try
            {
                return Convert.ToString(value);
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[ExperienceApiTracker] TryConvertToString, reason: {e}");
                return defaultValue;
            }
        }
    }
}
