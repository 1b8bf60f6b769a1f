#if DEBUG || DEVELOPMENT_BUILD
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.NarrativeCutscene.Controller;
using MelvoRio.CantWaitToLearn.NarrativeCutscene.Events;
using MelvoRio.CantWaitToLearn.Overworld;
using MelvoRio.CantWaitToLearn.Programme.Model;
using Zenject;

namespace MelvoRio.CantWaitToLearn.DebugTools.OpenExercise
{
    // ReSharper disable once InconsistentNaming
    public class OpenCutsceneDebugMenu : Syvovo.DebugMenu.AbstractDebugMenuPanel
    {
        [SerializeField]
        protected ScrollRect exercisesScroll;

        [SerializeField]
        protected Button exerciseButtonTemplate;

        [SerializeField]
        protected bool excludeFromDebugMenu = false;

        [Inject]
        protected Syvovo.DebugMenu.DebugMenuManager debugManager;

        [Inject]
        protected NarrativeCutsceneConfigProvider configProvider;

        [Inject]
        protected Syvovo.Events.IEventDispatcher eventDispatcher;

        protected bool isInitialized = false;

        protected void Start()
        {
            if (!excludeFromDebugMenu)
            {
                debugManager.AddDebugPanel(this);
            }
        }

        public override void Initialize()
        {
        }

        public override void Toogle(bool isActive)
        {
            if (!isInitialized & isActive)
            {
                InitializeCutscenes();
                isInitialized = true;
            }
            base.Toogle(isActive);
        }

        protected void InitializeCutscenes()
        {
            var cutsceneIds = configProvider.GetAllCutsceneIds();
            cutsceneIds.Sort();
            foreach (var cutsceneId in cutsceneIds)
            {
                var cutsceneButton = Object.Instantiate(exerciseButtonTemplate.gameObject, exerciseButtonTemplate.transform.parent, false);
                cutsceneButton.SetActive(true);
                cutsceneButton.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text = cutsceneId;
                cutsceneButton.GetComponent<Button>().OnClickAsObservable().TakeUntilDestroy(this).Subscribe(_ => { LaunchCutscene(cutsceneId); });
            }
            exerciseButtonTemplate.gameObject.SetActive(false);
        }

        public void LaunchCutscene(string cutsceneId)
        {
            Debug.Log($"[{GetType().Name}] Launch cutscene: {cutsceneId}");
            debugManager.ExpandDebugMenu(false);
            this.eventDispatcher.DispatchEvent(new CutsceneEvent(cutsceneId, null, null));
        }
    }
}
#endif
