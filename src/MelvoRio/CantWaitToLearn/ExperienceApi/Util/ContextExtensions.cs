/*
 * Builds the string keys used for statement context extensions. Each key is
 * context-extensions/<name>, resolved against ExperienceApiConfig.BASE_URI and then turned back
 * into a string. All keys are computed once, on first use of the class, and stay fixed after that.
 * Because the keys are already absolute, they can also serve as dictionary keys for
 * ExperienceApiUtils.ConstructExtensions, since resolving an absolute string against a base leaves
 * it as it is.
 */
using MelvoRio.CantWaitToLearn.ExperienceApi.Model;

namespace MelvoRio.CantWaitToLearn.ExperienceApi.Util
{
    public class ContextExtensions
    {
        /// <summary>
        /// Declared before every field that interpolates it, because static readonly initializers
        /// run in textual order. Placed after them, it would still be null when they run. Each path
        /// would then become "/grade-id" and so on, which resolves from the host root and drops the
        /// base's own path.
        /// </summary>
        public static readonly string URI_PATH = "context-extensions";

        /// <summary>
        /// System.Uri resolves the relative part the standard way. If BASE_URI's path does not end
        /// with a slash, its last segment is replaced rather than appended to, which changes every
        /// key here.
        /// </summary>
        public static readonly string GRADE_ID =
            new System.Uri(ExperienceApiConfig.BASE_URI, $"{ContextExtensions.URI_PATH}/grade-id").ToString();

        public static readonly string BUILDING_ID =
            new System.Uri(ExperienceApiConfig.BASE_URI, $"{ContextExtensions.URI_PATH}/building-id").ToString();

        public static readonly string LESSON_ID =
            new System.Uri(ExperienceApiConfig.BASE_URI, $"{ContextExtensions.URI_PATH}/lesson-id").ToString();

        public static readonly string LESSON_TYPE =
            new System.Uri(ExperienceApiConfig.BASE_URI, $"{ContextExtensions.URI_PATH}/lesson-type").ToString();

        public static readonly string BUBBLE_ID =
            new System.Uri(ExperienceApiConfig.BASE_URI, $"{ContextExtensions.URI_PATH}/bubble-id").ToString();

        public static readonly string BUBBLE_TYPE =
            new System.Uri(ExperienceApiConfig.BASE_URI, $"{ContextExtensions.URI_PATH}/bubble-type").ToString();

        public static readonly string INTERACTION_ID =
            new System.Uri(ExperienceApiConfig.BASE_URI, $"{ContextExtensions.URI_PATH}/interaction-id").ToString();

        public static readonly string INTERACTION_TYPE =
            new System.Uri(ExperienceApiConfig.BASE_URI, $"{ContextExtensions.URI_PATH}/interaction-type").ToString();

        public static readonly string INTERACTION_CODE =
            new System.Uri(ExperienceApiConfig.BASE_URI, $"{ContextExtensions.URI_PATH}/interaction-code").ToString();

        public static readonly string IS_FIRST_ATTEMPT =
            new System.Uri(ExperienceApiConfig.BASE_URI, $"{ContextExtensions.URI_PATH}/is-first-attempt").ToString();

        public static readonly string PREVIOUSLY_COMPLETED =
            new System.Uri(ExperienceApiConfig.BASE_URI, $"{ContextExtensions.URI_PATH}/previously-completed")
                .ToString();

        public static readonly string AMOUNT_OF_MISTAKES =
            new System.Uri(ExperienceApiConfig.BASE_URI, $"{ContextExtensions.URI_PATH}/amount-of-mistakes")
                .ToString();
        
        public static readonly string DURATION =
            new System.Uri(ExperienceApiConfig.BASE_URI, $"{ContextExtensions.URI_PATH}/duration")
                .ToString();

        public static readonly string CONSENT_TEXT =
            new System.Uri(ExperienceApiConfig.BASE_URI, $"{ContextExtensions.URI_PATH}/consent-text")
                .ToString();

        public static readonly string CONSENT_TEXT_LOCALIZED =
            new System.Uri(ExperienceApiConfig.BASE_URI, $"{ContextExtensions.URI_PATH}/consent-text-localized")
                .ToString();

        public static readonly string ADDITIONAL_INTERACTION_DATA =
            new System.Uri(ExperienceApiConfig.BASE_URI, $"{ContextExtensions.URI_PATH}/additional-interaction-data")
                .ToString();

        public static readonly string IS_INITIAL_STARTING_GRADE =
            new System.Uri(ExperienceApiConfig.BASE_URI, $"{ContextExtensions.URI_PATH}/is-initial-starting-grade")
                .ToString();
        
        public static readonly string GENDER =
            new System.Uri(ExperienceApiConfig.BASE_URI, $"{ContextExtensions.URI_PATH}/gender")
                .ToString();
        
        public static readonly string AGE =
            new System.Uri(ExperienceApiConfig.BASE_URI, $"{ContextExtensions.URI_PATH}/age")
                .ToString();
        
        public static readonly string YEAR_OF_BIRTH =
            new System.Uri(ExperienceApiConfig.BASE_URI, $"{ContextExtensions.URI_PATH}/year-of-birth")
                .ToString();
        
        public static readonly string PROGRAMME_ID =
            new System.Uri(ExperienceApiConfig.BASE_URI, $"{ContextExtensions.URI_PATH}/programme-id")
                .ToString();

        public static readonly string LEARNING_CONTEXT =
            new System.Uri(ExperienceApiConfig.BASE_URI, $"{ContextExtensions.URI_PATH}/learning-context")
                .ToString();
        
        /// <summary>
        /// Every key here must resolve to a distinct string. JObject.Add in ExperienceApiUtils
        /// throws on a duplicate property name, so two fields with the same URI could not appear in
        /// one extensions object.
        /// </summary>
        public static readonly string LEARNING_CONTEXT_MORE_INFORMATION =
            new System.Uri(ExperienceApiConfig.BASE_URI, $"{ContextExtensions.URI_PATH}/learning-context-more-information")
                .ToString();
    }
}
