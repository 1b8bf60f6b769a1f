using System;
using Newtonsoft.Json;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.PlaySession.Model
{
    /// <summary>
    /// Tracks one play session through NOT_STARTED, PLAYING, SUSPENDED and ENDED; transitions that
    /// are not allowed are logged and ignored.
    /// </summary>
    public class PlaySessionModel
    {
        /// <summary>
        /// The state.of the play session. Defaults to NOT_STARTED.
        /// </summary>
        [JsonProperty]
        public PlaySessionState State { get; private set; }

        /// <summary>
        /// The moment this play session was started.
        /// </summary>
        [JsonProperty]
        public DateTime Start { get; private set; }
        
        /// <summary>
        /// The moment this play session has ended.
        /// </summary>
        [JsonProperty]
        public DateTime? End { get; private set; }

        /// <summary>
        /// A record of the time to keep track of when the last time the user did anything in the app.
        /// This can be used to end a play session when the system has been idle for too long.
        /// </summary>
        public DateTime LastInteraction { get; set; } = DateTime.Now;


        /// <summary>
        /// The accumulated time that the session was suspended. This allow,s for discounting this time when the session ends.
        /// </summary>
        public TimeSpan TimeThatSessionWasSuspended { get; set; } = TimeSpan.Zero;
        
        /// <summary>
        /// The id of the programme that a player played until the last suspension.
        /// </summary>
        [JsonProperty] 
        public string ProgrammeId { get; private set; }
        
        /// <summary>
        /// The guid of the player that was playing the session.
        /// </summary>
        public Guid PlayerGuid { get; set; }
        
        /// <summary>
        /// The DateTime at which this session has been suspended. If null, the last suspension has been resumed.
        /// </summary>
        public DateTime? LastSuspend { get; set; }
        
        /// <returns>Duration for a session that has been started and not suspended.</returns>
        [JsonIgnore]
        public TimeSpan Duration
        {
            get
            {
                // This assumes LastSuspend is set whenever the state is SUSPENDED, which
                // SuspendSession guarantees. Example: started at 10:00, suspended at 10:30, with 5
                // minutes suspended earlier, gives 25 minutes.
                if (State == PlaySessionState.SUSPENDED)
                {
                    return LastSuspend.Value - Start - TimeThatSessionWasSuspended;
                }

                if (State == PlaySessionState.ENDED)
                {
                    return (End ?? DateTime.Now) - Start - TimeThatSessionWasSuspended;
                }

                if (State == PlaySessionState.PLAYING)
                {
                    // A playing session measures to now; suspended time is not subtracted here.
                    return DateTime.Now - Start;
                }
                
                return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// The time between since the moment in the app and the last interaction taken.
        /// </summary>
        [JsonIgnore]
        public TimeSpan TimeSinceLastInteraction => DateTime.Now - LastInteraction;

        /// <summary>
        /// The time since the session was last suspended (and resumed).
        /// </summary>
        [JsonIgnore]
        public TimeSpan TimeSinceLastSuspend
        {
            get
            {
                if (LastSuspend == null)
                {
                    // MaxValue means there has never been a suspension, so any threshold
                    // comparison treats it as long ago.
                    return TimeSpan.MaxValue;
                }

                return DateTime.Now - LastSuspend.Value;
            }
        }
        
        /// <summary>
        /// Starts the session at the specified moment.
        /// </summary>
        /// <param name="at">The moment the session was started.</param>
        /// <param name="programmeId">The id of the programme that is played in this session.</param>
        public void StartSession(DateTime at, string programmeId)
        {
            if (State != PlaySessionState.UNKNOWN)
            {
                Debug.LogWarning($"[PlaySessionModel] Tried starting a play session that was already started or ended! Ignoring request...");
                return;
            }

            // The programme and start time are recorded only on the first start; later calls leave
            // them unchanged.
            ProgrammeId = programmeId;
            Start = at;
            State = PlaySessionState.PLAYING;
            Debug.Log($"[PlaySessionModel] Started session for '{programmeId}' programme at '{at}'. Total duration: '{Duration}'");
        }

        /// <summary>
        /// Suspends a currently playing session.
        /// </summary>
        public void SuspendSession(DateTime at)
        {
            if (State != PlaySessionState.PLAYING)
            {
                Debug.LogWarning($"[PlaySessionModel] Tried suspending a play session that was not playing! Ignoring request...");
                return;
            }

            LastSuspend = at;
            State = PlaySessionState.SUSPENDED;
            Debug.Log($"[PlaySessionModel] Suspended session at '{at}'. Total duration: '{Duration}'");
        }

        /// <summary>
        /// Resumes a player session after a suspension 
        /// </summary>
        public void ResumeSession()
        {
            if (State != PlaySessionState.SUSPENDED)
            {
                Debug.LogWarning($"[PlaySessionModel] Tried resuming a play session that was not suspended! Ignoring request...");
                return;
            }

            // The suspended span is not added to TimeThatSessionWasSuspended here; that property
            // is settable from outside.
            State = PlaySessionState.PLAYING;
            Debug.Log($"[PlaySessionModel] Resumed session. Total duration: '{Duration}'");
        }
        
        /// <summary>
        /// Ends an active play session.
        /// </summary>
        public void EndSession(DateTime at)
        {
            // A session can be ended from any state except ENDED, including NOT_STARTED and
            // SUSPENDED.
            if (State == PlaySessionState.ENDED)
            {
                Debug.LogWarning($"[PlaySessionModel] Tried ending a play session that was already ended! Ignoring request...");
                return;
            }

            this.End = at;
            this.State = PlaySessionState.ENDED;
            Debug.Log($"[PlaySessionModel] Ended session at '{at}'. Total duration: '{Duration}'");
        }
        
        /// <summary>
        /// Serializes this object to a JSON string.
        /// </summary>
        public string Serialize()
        {
            // The private setters are restored on deserialize only because those properties carry
            // JsonProperty.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Deserializes a JSON string into a PlaySessionModel
        /// </summary>
        public static PlaySessionModel Deserialize(string jsonObj)
        {
            return JsonConvert.DeserializeObject<PlaySessionModel>(jsonObj);
        }
    }
}
