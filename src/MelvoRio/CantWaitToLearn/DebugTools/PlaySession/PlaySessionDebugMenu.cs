/*
 * Debug menu panel that prints the current play session's details as text. Initialize shows a
 * placeholder message; while the panel object is active and the play session controller reports a
 * session in progress, Update rebuilds the text every frame from the session's player GUID,
 * durations, state and timestamps. When no session is in progress, whatever text was last shown
 * stays unchanged.
 */
using System;
using Syvovo.DebugMenu;
using TMPro;
using UnityEngine;
using Zenject;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.PlaySession.Model;
using MelvoRio.CantWaitToLearn.PlaySession.Controller;
using UnityEngine.UI;

namespace MelvoRio.CantWaitToLearn.DebugTools.PlaySession
{
    public class PlaySessionDebugMenu : AbstractDebugMenuPanel
    {
        [SerializeField] protected ScrollRect scroll;
        [SerializeField] protected TMP_Text contentTextField;
        [SerializeField] protected bool excludeFromDebugMenu;
        
        [Inject] protected DebugMenuManager debugManager;
        [Inject] protected PlaySessionController playSessionController;
        [Inject] protected IUserDataProvider userDataProvider;
        
        protected void Start()
        {
            if(!excludeFromDebugMenu) debugManager.AddDebugPanel(this);
        }

        protected void Update()
        {
            if (gameObject.activeSelf && playSessionController.PlaySessionInProgress)
            {
                PlaySessionModel playSession = playSessionController.CurrentPlaySession;

                string[] uiContents = {
                    $"Player GUID: {playSession?.PlayerGuid}",
                    $"Playtime: {FormatTimeSpan(playSession.Duration)}",
                    $"State: {playSession.State}",
                    $"Time since last interaction: {FormatTimeSpan(playSession.TimeSinceLastInteraction)}",
                    $"Time since last suspend: {FormatTimeSpan(playSession.TimeSinceLastSuspend)}",
                    $"Time suspended: {FormatTimeSpan(playSession.TimeThatSessionWasSuspended)}",
                    $"Start: {playSession.Start}",
                    $"End: {playSession.End}",
                    $"Last interaction: {playSession.LastInteraction}",
                    $"Last suspend: {playSession.LastSuspend}"
                };

                contentTextField.text = String.Join("\n", uiContents);
            }
        }

        public override void Initialize()
        {
            contentTextField.text = "No play session in progress.";
        }
        
        public override void Toogle(bool isActive)
        {
            base.Toogle(isActive);
        }
        
        /// <summary>
        /// Drops fractional seconds: TotalSeconds is truncated to an int and rebuilt as a TimeSpan,
        /// so 83.7 seconds prints as 00:01:23, and a span over a day gains a day part, e.g. 86405
        /// seconds prints as 1.00:00:05.
        /// </summary>
        private string FormatTimeSpan(TimeSpan timeSpan)
        {
            TimeSpan result = new TimeSpan(0, 0, (int)timeSpan.TotalSeconds);
            return result.ToString();
        }
    }
}
