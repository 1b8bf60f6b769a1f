using Syvovo.DebugMenu;
using TMPro;
using UniRx;
using MelvoRio.CantWaitToLearn.User.Services;
using Zenject;

namespace MelvoRio.CantWaitToLearn.DebugTools.SetPlayerGroup
{
    public class SetPlayerGroupDebugMenu : AbstractDebugMenuPanel
    {
        [UnityEngine.SerializeField]
        protected TMP_Dropdown dropdown;

        [Inject]
        protected IUserService userService;

        [Inject]
        protected DebugMenuManager debugMenuManager;

        protected void Start()
        {
            this.debugMenuManager.AddDebugPanel(this);
            // Value changes that match the current player group are ignored. The dropdown index starts at 0, while the
            // player group starts at 1, so index 0 means group 1.
            this.dropdown.onValueChanged.AsObservable()
            .Where(x => x + 1 != this.userService.Profile.PlayerGroup.Value)
            .Subscribe(x => 
            {
                UnityEngine.Debug.Log("dropdown value changed to " + (x+1));
                this.userService.Profile.PlayerGroup.Value = x+1;
            })
            .AddTo(this);
        }

        protected void OnEnable()
        {
            // Writing dropdown.value can itself raise onValueChanged.
            if(this.userService?.Profile?.PlayerGroup != null)
                this.dropdown.value = this.userService.Profile.PlayerGroup.Value - 1;
        }

        public override void Initialize()
        {
        }
    }
}
