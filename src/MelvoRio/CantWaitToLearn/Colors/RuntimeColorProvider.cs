namespace MelvoRio.CantWaitToLearn.Colors
{
    /// <summary>
    /// The colour provider bound in the container: a ColorProvider without a bank asset, filled at
    /// runtime with the current programme's colours through AddColors.
    /// </summary>
    public class RuntimeColorProvider : ColorProvider
    {
    }
}
