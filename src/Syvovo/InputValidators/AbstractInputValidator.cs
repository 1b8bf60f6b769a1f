/*
 * Base for InputField character filters. Start hooks ValidateInput into the InputField on the same
 * object and OnDestroy unhooks it. Subclasses override ValidateInput to return the character to
 * insert, or NULL to drop it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Syvovo.InputValidators
{
    public class AbstractInputValidator : MonoBehaviour
    {
        protected const char NULL = '\0';
        protected InputField input;

        void Start()
        {
            input = GetComponent<InputField>();
            input.onValidateInput += ValidateInput; // Subscribe to the event
        }

        void OnDestroy()
        {
            if (input != null)
                input.onValidateInput -= ValidateInput; // Unsubscribe from the event
        }

        public virtual char ValidateInput(string current, int index, char addedChar)
        {
            return addedChar;
        }
    }
}
