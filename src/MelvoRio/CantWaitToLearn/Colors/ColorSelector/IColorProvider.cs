/*
 * Contract for colour lookups: all entries keyed by id, one entry by id, or the entries of a
 * category.
 */
using System.Collections.Generic;

namespace MelvoRio.CantWaitToLearn.Colors.ColorSelector
{
    public interface IColorProvider
    {
        Dictionary<string, ColorEntryRGBA> GetAllColors();
        ColorEntryRGBA GetColorEntryById(string id);
        List<ColorEntryRGBA> GetColorsByCategory(string category);
    }
}
