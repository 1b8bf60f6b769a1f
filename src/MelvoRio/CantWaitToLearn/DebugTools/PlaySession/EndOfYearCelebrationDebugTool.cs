/*
 * Debug menu entry that, instead of showing a panel, runs the end-of-year celebration command's
 * OpenForCurrent when toggled on, then toggles itself back off.
 */
using Cysharp.Threading.Tasks;
using Syvovo.DebugMenu;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Celebration;
using MelvoRio.CantWaitToLearn.ExperienceApi.Controller;
using Zenject;

namespace MelvoRio.CantWaitToLearn.DebugTools.PlaySession
{
    public class EndOfYearCelebrationDebugTool : AbstractDebugMenuPanel
    {
        [Inject] DebugMenuManager debugManager;
        [Inject] IExperienceApiService experienceApiService;
        [Inject] EndOfYearCelebrationCommand.Factory openEndOfYearCelebrationCommandFactory;
        
        [SerializeField] protected bool excludeFromDebugMenu;
        
        protected void Start()
        {
            if(!excludeFromDebugMenu) debugManager.AddDebugPanel(this);
        }
        
        public override void Initialize()
        {
        }

        public override void Toogle(bool isActive)
        {
            base.Toogle(isActive);
            if (isActive)
            {
                // Forget starts the async open without awaiting it, so Toogle returns before the
                // celebration has finished opening.
                openEndOfYearCelebrationCommandFactory.Create().OpenForCurrent().Forget();
                 // This call passes false, so it runs only the base toggle-off and does not open
                 // the celebration again.
                 Toogle(false);
            }
            
        }
    }
}
