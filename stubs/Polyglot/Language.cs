// Stand-in for Polyglot (Polyglot.Language): the languages a localization sheet can hold, in sheet column order.
namespace Polyglot
{
    public enum Language
    {
        English,
        Arabic,
        French,
        Spanish,
        Portuguese,
        German,
        Dutch,
        Italian,
        Kurdish,
        Amharic,
        Swahili,
        Ukrainian,
        Russian,
        Turkish,
        Bengali,
        Burmese,
        Indonesian
    }

    public enum GoogleDriveDownloadFormat
    {
        CSV,
        TSV
    }

    /// <summary>Polyglot's language list asset; nothing of it is called (src only aliases the name).</summary>
    public class LanguageProvider
    {
    }

    /// <summary>Something that shows localized text and redraws when the language or the texts change.</summary>
    public interface ILocalize
    {
        string OnLocalize();
    }
}

namespace Polyglot.Scripts.Localization
{
    internal static class NamespaceMarker
    {
    }
}
