/*
 * Declares a playable item given by a content library id, with subtitles and a set of audio
 * references.
 */
using System.Collections.Generic;

namespace MelvoRio.CantWaitToLearn.Interactions
{
    public interface IPlayableEntry
    {
        string ContentLibraryId { get; }
        string Subtitles { get; }
        IEnumerable<MelvoRio.CantWaitToLearn.Content.AudioReference> AudioReferences { get; }
    }
}
