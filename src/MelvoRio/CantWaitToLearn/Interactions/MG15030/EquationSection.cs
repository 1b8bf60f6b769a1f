namespace MelvoRio.CantWaitToLearn.Interactions.MG15030
{
    // IMPORTANT: int value is stored in asset files, DO NOT CHANGE the int mapping!
    public enum EquationSection
    {
        /// <summary>
        /// Values are stored in assets; reordering changes the section that saved data points to.
        /// </summary>
        FirstMultiplication = 0,
        SecondMultiplication = 1,
        Addition = 2
    }
}
