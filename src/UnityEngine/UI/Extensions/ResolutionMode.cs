/*
 * Resolution granularity: none, per segment or per line, with None as zero.
 */
namespace UnityEngine.UI.Extensions
{
    public enum ResolutionMode
    {
        None,
        PerSegment,
        PerLine,
    }
}
