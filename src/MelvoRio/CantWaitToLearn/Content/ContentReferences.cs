using System;

namespace MelvoRio.CantWaitToLearn.Content
{
    /// <summary>
    /// A media file in the content cache, named by its hash and extension.
    /// </summary>
    [Serializable]
    public class MediaReference
    {
        public string hash;
        public string ext;

        public string Filename => hash + ext;
    }

    [Serializable]
    public class ImageReference : MediaReference
    {
    }

    [Serializable]
    public class AudioReference : MediaReference
    {
    }

    [Serializable]
    public class VideoReference : MediaReference
    {
    }

    /// <summary>
    /// A font of a programme: its id and the font file in the content's "fonts" folder.
    /// </summary>
    [Serializable]
    public class FontReference
    {
        public string Id;
        public string FontAsset;
    }

    /// <summary>
    /// A programme colour; Color is an "rgba(r, g, b, a)" string as in ColorEntryRGBA.
    /// </summary>
    [Serializable]
    public class ColorReference
    {
        public string Id;
        public string Name;
        public string Description;
        public string Color;
    }
}
