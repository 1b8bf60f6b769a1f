/*
 * Accepts only digit characters, so neither a minus sign nor a decimal point can be typed.
 */
namespace Syvovo.InputValidators
{
    public class NonNegativeIntegerInputValidator : AbstractInputValidator
    {
        public override char ValidateInput(string current, int index, char addedChar)
        {
            return (char.IsDigit(addedChar) && addedChar != '-') ? addedChar : NULL;
        }
    }
}
