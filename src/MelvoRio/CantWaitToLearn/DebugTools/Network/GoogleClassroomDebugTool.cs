/*
 * Debug menu panel with three buttons that each dispatch a request event: remove the user profile,
 * remove user progress, or list the files in the app data folder. The panel itself only
 * dispatches; it does no removal or listing. Start registers the panel with the debug menu
 * manager, while the button listeners are attached in Initialize rather than Start.
 */
using Syvovo.DebugMenu;
using Syvovo.DebugMenu.Events.GoogleClassroom;
using Syvovo.Events;
using UnityEngine;
using Zenject;
using Button = UnityEngine.UI.Button;

namespace MelvoRio.CantWaitToLearn.DebugTools.Network
{
    public class GoogleClassroomDebugTool : AbstractDebugMenuPanel
    {
        [SerializeField]
        protected Button removeUserProfileButton;
        [SerializeField]
        protected Button removeUserProgressButton;
        [SerializeField]
        protected Button listFilesAppDataFolderButton;
        
        [Inject]
        protected IEventDispatcher eventDispatcher;
        [Inject] 
        protected DebugMenuManager debugManager;

        protected void Start()
        {
            debugManager.AddDebugPanel(this);
        }
        
        
        public override void Initialize()
        {
            // The buttons do nothing until Initialize has run.
            AddEventListeners();
        }
        
        private void AddEventListeners()
        {
            removeUserProfileButton.onClick.AddListener(OnRemoveUserProfile);
            removeUserProgressButton.onClick.AddListener(OnRemoveUserProgress);
            listFilesAppDataFolderButton.onClick.AddListener(OnListFilesAppDataFolder);
        }

        private void OnRemoveUserProfile()
        {
            // The event carries no data; its type alone tells listeners what was requested.
            eventDispatcher.DispatchEvent<UserProfileRemovalRequestedEvent>(new Syvovo.DebugMenu.Events.GoogleClassroom.UserProfileRemovalRequestedEvent());
        }
        
        private void OnRemoveUserProgress()
        {
            eventDispatcher.DispatchEvent<UserProgressRemovalRequestedEvent>(new Syvovo.DebugMenu.Events.GoogleClassroom.UserProgressRemovalRequestedEvent());
        }
        
        private void OnListFilesAppDataFolder()
        {
            eventDispatcher.DispatchEvent<ListFilesAppDataFolderRequestedEvent>(new Syvovo.DebugMenu.Events.GoogleClassroom.ListFilesAppDataFolderRequestedEvent());
        }
    }
}
