using UnityEngine;

namespace Syvovo.InputValidators
{
    public class ProductKey5x5InputValidator : AbstractInputValidator
    {
        #region Public types
        public enum DashType
        {
            NotAllowed,
            Optional,
            Required
        }
        #endregion

        #region Protected variables
        protected const char DASH = '-';

        public bool UseDashes = true;

        bool _checkAddDashes = false;
        bool _autoAddingDashes = false;
        #endregion

        #region Life cycle
        void Update()
        {
            // Will be used to automatically add '-' at the right spaces when input a number
            if (_checkAddDashes)
            {
                _checkAddDashes = false;

                string currentText = input.text;
                int textLength = currentText.Length;

                // Dashes sit at indices 5, 11, 17 and 23, giving five groups of five in 29
                // characters.
                if (textLength >= 5)
                {
                    bool editedText = false;

                    // Create dashes for the middle
                    for (int i = 5; i < Mathf.Min(textLength, 29); i += 6)
                    {
                        if (currentText[i] != DASH)
                        {
                            currentText = currentText.Insert(i, DASH.ToString());
                            editedText = true;
                        }
                    }

                    // Create dash for the end
                    // Without a dash in the and, we will need to remove the last character since the index from the previous section is still longer than it really is
                    if (textLength < 29 && (textLength - 5) % 6 == 0)
                    {
                        currentText += DASH.ToString();
                        editedText = true;
                    }

                    // Update text if it changed
                    if (editedText)
                    {
                        // The flag makes ValidateInput accept every character while the text is
                        // set, so the inserted dashes are not rejected.
                        _autoAddingDashes = true;
                        input.text = currentText;
                        _autoAddingDashes = false;
                    }
                }
            }
        }
        #endregion

        #region Public methods
        public override char ValidateInput(string current, int index, char addedChar)
        {
            // If we are autoAdding dashes just agree into all characters until the end of this method execution
            if (_autoAddingDashes)
                return addedChar;

            // If input is a dash that may be automatically added...
            if (addedChar == DASH && UseDashes)
            {
                // A typed dash is accepted only at positions 5, 11, 17 or 23.
                if (index > 0 && index < 29 && (index-5) % 6 == 0)
                {
                    return addedChar;
                }
                else
                {
                    return NULL;
                }
            }
            // If input is a digit
            else if (char.IsDigit(addedChar))
            {
                // Handle automatically insert dashes
                if (UseDashes)
                {
                    // Dashes are not inserted here; Update does it on the next frame, once the
                    // digit is in the text.
                    _checkAddDashes = true;
                }
                return addedChar;
            }
            else // Ignore remaining characters
            {
                return NULL;
            }
        }
        #endregion
    }
}
