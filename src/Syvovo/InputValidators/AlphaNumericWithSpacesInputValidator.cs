namespace Syvovo.InputValidators
{
    /// <summary>
    /// Does not accept symbols or punctuation, only letters, numbers and blank whitespaces.
    /// </summary>
    public class AlphaNumericWithSpacesInputValidator : AbstractInputValidator
    {
        public override char ValidateInput(string current, int index, char addedChar)
        {
            // IsLetterOrDigit also accepts non-Latin letters and digits; only the plain space
            // counts as whitespace.
            return (char.IsLetterOrDigit(addedChar) || addedChar == ' ') ? addedChar : NULL;
        }
    }
}
