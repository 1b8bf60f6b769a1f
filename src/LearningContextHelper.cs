/*
 * Converts learning contexts to analytics labels, and legacy localization keys back to learning
 * contexts.
 */
using System;

public class LearningContextHelper
{
    public static string ToAnalyticsString(LearningContext learningContext)
    {
        switch (learningContext)
        {
            case LearningContext.HOME:
                return "Home";
            case LearningContext.NON_FORMAL:
                return "Non formal learning centre";
            case LearningContext.FORMAL:
                return "Formal school";
            case LearningContext.OTHER:
                return "Other";
            case LearningContext.NOT_SET:
            case LearningContext.UNKNOWN:
                return "Not set";
        }

        // Reached for any enum value the switch does not list, such as a cast integer.
        return "Unknown";
    }

    [Obsolete("Please resort to use the LearningContext directly.")]
    public static LearningContext FromLocalizationKeyToEnum(string localizationKey)
    {
        // Trimming and lower-casing make " Context-Information-Option-Home " map to HOME; a null
        // key throws before the switch.
        switch (localizationKey.Trim().ToLower())
        {
            case "context-information-option-home":
                return LearningContext.HOME;
            case "context-information-option-nonformal":
                return LearningContext.NON_FORMAL;
            case "context-information-option-formal":
                return LearningContext.FORMAL;
            case "context-information-option-other":
                return LearningContext.OTHER;
        }

        // Any unmatched key, including an empty one, gives UNKNOWN rather than NOT_SET.
        return LearningContext.UNKNOWN;
    }
}
