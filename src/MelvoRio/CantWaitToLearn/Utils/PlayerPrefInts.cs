namespace MelvoRio.CantWaitToLearn.Utils
{
    /// <summary>
    /// Names of stored device settings that hold int or long values.
    /// </summary>
    public enum PlayerPrefInts
    {
    }
}
