/*
 * Debug menu panel that shows the experience API service's current endpoint and lets a tester
 * replace it from an input field. Initialize fills the input with the current endpoint and clears
 * the error text; while the panel object is active, Update rewrites the endpoint label every
 * frame. Pressing the set button assigns the typed text to the service's AppApiEndpoint and shows
 * any exception message in the error field.
 */
using Syvovo.DebugMenu;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using MelvoRio.CantWaitToLearn.ExperienceApi.Controller;

namespace MelvoRio.CantWaitToLearn.DebugTools.PlaySession
{
    public class ExperienceApiDebugTool : AbstractDebugMenuPanel
    {
        [Inject] protected DebugMenuManager debugManager;
        [Inject] protected IExperienceApiService experienceApiService;
        
        [SerializeField] protected TMP_Text currentApiEndpointTextField;
        [SerializeField] protected TMP_InputField endpointInputField;
        [SerializeField] protected Button setEndpointButton;
        [SerializeField] protected TMP_Text setEndpointErrorTextField;
        [SerializeField] protected bool excludeFromDebugMenu;
        
        protected void Start()
        {
            if(!excludeFromDebugMenu) debugManager.AddDebugPanel(this);
            
            // Without a button the panel still registers and shows the endpoint, but the endpoint
            // cannot be changed from it.
            if (setEndpointButton == null)
            {
                Debug.LogWarning($"[{nameof(ExperienceApiDebugTool)}] Set endpoint button has no reference set.");
                return;
            }
            
            setEndpointButton.onClick.AddListener(HandleSetEndpointButton);
        }

        protected void Update()
        {
            // activeSelf checks only this object's own flag, not whether its parents are active.
            if (gameObject.activeSelf)
            {
                UpdateCurrentEndpointText();
            }
        }

        public override void Initialize()
        {
            UpdateCurrentEndpointText();
            setEndpointErrorTextField.text = "";
            endpointInputField.text = experienceApiService.AppApiEndpoint.ToString();
        }
        
        public override void Toogle(bool isActive)
        {
            base.Toogle(isActive);
        }
        
        private void UpdateCurrentEndpointText()
        {
            currentApiEndpointTextField.text = $"Api Endpoint: {experienceApiService.AppApiEndpoint}";
        }

        private void HandleSetEndpointButton()
        {
            setEndpointErrorTextField.text = "";

            try
            {
                // The setter may throw on text it rejects; the catch then shows the message, and
                // the label update below is skipped.
                experienceApiService.AppApiEndpoint = endpointInputField.text;
                UpdateCurrentEndpointText();
            }
            catch (System.Exception e)
            {
                setEndpointErrorTextField.text = e.Message;
            }
        }
    }
}
