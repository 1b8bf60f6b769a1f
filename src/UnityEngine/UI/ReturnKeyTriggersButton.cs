/*
 * Makes a submit on the required InputField click the linked button. When highlighting, it sends a
 * pointer enter first and a pointer exit highlightDuration seconds later, all through the
 * EventSystem cached in Start.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [AddComponentMenu("UI/Extensions/Return Key Trigger")]
    [RequireComponent(typeof(InputField))]
    public class ReturnKeyTriggersButton : MonoBehaviour, ISubmitHandler
    {
        public Button button;

        public float highlightDuration = 0.2f;

        private bool highlight = true;

        private EventSystem _system;

        private void Start()
        {
            _system = EventSystem.current;
        }

        private void RemoveHighlight()
        {
            button.OnPointerExit(new PointerEventData(_system));
        }

        public void OnSubmit(BaseEventData eventData)
        {
            if (highlight)
                button.OnPointerEnter(new PointerEventData(_system));

            button.OnPointerClick(new PointerEventData(_system));

            // Invoke finds the method by its name string, so renaming RemoveHighlight silently
            // stops the highlight from being removed.
            if (highlight)
                Invoke("RemoveHighlight", highlightDuration);
        }
    }
}
