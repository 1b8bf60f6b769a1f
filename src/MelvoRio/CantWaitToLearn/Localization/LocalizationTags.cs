/*
 * Localization tag keys for the consent flow's title and description texts.
 */
namespace MelvoRio.CantWaitToLearn.Localization
{
    public static class LocalizationTags
    {
        public static readonly string CONSENT_FLOW_TITLE = "consent-flow-title";
        public static readonly string CONSENT_FLOW_DESCRIPTION = "consent-flow-description";
    }
}
