namespace MelvoRio.CantWaitToLearn.Exercise
{
    // IMPORTANT: int value is stored in asset files, DO NOT CHANGE the int mapping!
    public enum QuizVariant
    {
        /// <summary>
        /// PictureQuestion is 0, so an asset with no stored value loads as this variant.
        /// </summary>
        PictureQuestion = 0,
        PictureAnswers = 1,
        Textual = 2,
    }
}
