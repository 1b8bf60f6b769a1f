using System;

namespace MelvoRio.CantWaitToLearn.Interactions.RMGBook
{
    // IMPORTANT: int value is stored in asset files, DO NOT CHANGE the int mapping!
    [Obsolete("Use BookData.Pages instead.")]
    public enum BookPageType
    {
        /// <summary>
        /// Values are stored in assets; keep them even though the type is obsolete, so old assets
        /// still load.
        /// </summary>
        TextText = 0,
        TextImage = 1,
        ImageText = 2,
        ImageImage = 3,
        QuestionAnswers = 4,
        License = 5
    }
}
