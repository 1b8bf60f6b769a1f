namespace MelvoRio.CantWaitToLearn.Interactions.BaseInteraction
{
    // IMPORTANT: int value is stored in asset files, DO NOT CHANGE the int mapping!
    public enum InteractionState
    {
        /// <summary>
        /// Values are stored in assets; add new states at the end with new numbers.
        /// </summary>
        None = 0, //Not playing
        Playing = 1, //Means the individual interaction objects are playing
        GiveFeedbackSuccess = 2, //Gives signal to the framework to (optional) give feedback on success
        GiveFeedbackFail = 3, //Gives signal to the framework to (optional) give feedback on fail
        ShowFeedback = 4, //Imagefeedback, the interaction can show additioanl feedback through this state
        ShowCorrectAnswers = 5, // Highlight the correct answers after the mistakeStreak has been reached.
        Completed = 6, //Final state, went through once
        Passed = GiveFeedbackSuccess, //The interaction ended in success; the feedback then completes it
        Retry = GiveFeedbackFail, //The interaction ended in failure; the feedback then completes it
        Success = Passed,
        Fail = Retry,
    }
}
