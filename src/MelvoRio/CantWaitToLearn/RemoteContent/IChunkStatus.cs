/*
 * Pairs a content chunk with whether it is present locally and the action still to perform: none,
 * download or remove.
 */
namespace MelvoRio.CantWaitToLearn.RemoteContent
{
    public interface IChunkStatus
    {
        public enum ChunkAction { None, Download, Remove }

        ContentChunk Chunk { get; }
        bool IsLocallyAvailable { get; }

        ChunkAction ActionToPerform { get; }
    }
}
