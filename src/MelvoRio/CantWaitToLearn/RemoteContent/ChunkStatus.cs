/*
 * A mutable record per chunk: the content chunk, whether it is on the device, and the action
 * queued for it. Every new status starts with no action, and only SetAction changes that
 * afterwards.
 */
namespace MelvoRio.CantWaitToLearn.RemoteContent
{
    public class ChunkStatus : IChunkStatus
    {
        public ContentChunk Chunk { get; set; }
        
        public bool IsLocallyAvailable { get; set; }

        public IChunkStatus.ChunkAction ActionToPerform { get; private set; }

        public ChunkStatus(ContentChunk chunk, bool isLocallyAvailable)
        {
            Chunk = chunk;
            IsLocallyAvailable = isLocallyAvailable;

            ActionToPerform = IChunkStatus.ChunkAction.None;
        }

        public void SetAction(IChunkStatus.ChunkAction action) => ActionToPerform = action;
    }
}
