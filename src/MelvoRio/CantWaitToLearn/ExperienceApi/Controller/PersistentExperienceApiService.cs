using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;
using System;
using System.Text;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.FileSystem.Util;
using MelvoRio.CantWaitToLearn.ExperienceApi.Controller.Requests;

namespace MelvoRio.CantWaitToLearn.ExperienceApi.Controller
{
    public class PersistentExperienceApiService : UnityEngine.MonoBehaviour
    {
        private const string DIRECTORY = "xapi";
        private const string FILE_PREFIX = "requests";
        /// <summary>
        /// Chunk size is compared against the on-disk file length, so 2000000 bytes bounds each
        /// file at roughly 2 MB.
        /// </summary>
        private const int MAX_CHUNK_SIZE_IN_BYTES = 2000000; // 2000000 Bytes / 2 MegaBytes
        /// <summary>
        /// Together with the chunk size this caps the queue at about 50 files of 2 MB; once all are
        /// full, new requests are dropped.
        /// </summary>
        private const int MAX_CHUNKS = 50;

        private string FILE_PATH
        {
            get
            {
                return Path.Combine(PersistentContentService.CachePath, DIRECTORY, FILE_PREFIX);
            }
        }

        private bool PersistingRequests { get; set; }

        private List<ExperienceApiRequest> experienceApiRequestsToBePersisted = new List<ExperienceApiRequest>();

        /// <summary>
        /// Each frame hands the whole pending list to one persist call, unless a previous write is
        /// still running, in which case requests keep accumulating until it finishes.
        /// </summary>
        private void Update()
        {
            if (PersistingRequests)
            {
                return;
            }

            // The list is passed by reference and cleared right after, so only the synchronous
            // part of PersistQueuedRequests may read it; serialization happens before its first
            // await for that reason.
            PersistQueuedRequests(experienceApiRequestsToBePersisted).Forget();
            experienceApiRequestsToBePersisted.Clear();
        }

        /// <summary>
        /// Add requests to be persisted. Persistence will take place at the end of this frame at the next Update.
        /// </summary>
        public void EnqueuePersistRequest(ExperienceApiRequest request)
        {
            experienceApiRequestsToBePersisted.Add(request);
        }

        /// <summary>
        /// Serialize the requests. A whitespace seperated list of JsonObjects
        /// </summary>
        private string SerializeRequests(IEnumerable<ExperienceApiRequest> requests)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                foreach (var request in requests)
                {
                    string jsonString = request.ToJObject().ToString(Newtonsoft.Json.Formatting.None);
                    sb.AppendLine(jsonString);
                }
                return sb.ToString();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError($"[PersistentExperienceApiService] Unabled to serialize requests, reason: '{e}'.");
            }
            return string.Empty;
        }

        /// <summary>
        /// Saves the given requests. Requests are serialized and written to a chunked file on disk at:
        /// '.../xapi/requests_&lt;chunkIndex&gt;'
        /// </summary>
        private async UniTaskVoid PersistQueuedRequests(IEnumerable<ExperienceApiRequest> requestsToPersist)
        {
            if (PersistingRequests || !requestsToPersist.Any())
            {
                return;
            }

            try
            {
                PersistingRequests = true;

                string serializedRequests = SerializeRequests(requestsToPersist);
                // UTF-16 byte count is used as the size estimate, while File.AppendText writes
                // UTF-8, so for ASCII text the estimate is about twice the bytes actually written
                // and chunks fill more slowly than the count suggests.
                int requestBytes = Encoding.Unicode.GetByteCount(serializedRequests);
                // Chunk selection must run on the main thread before the switch, while the flag
                // already blocks a second concurrent write choosing the same chunk.
                int chunkIndex = FindChunkIndexForNextWrite(requestBytes, MAX_CHUNKS);
                // A negative index means every chunk from 0 to MAX_CHUNKS - 1 exists and lacks
                // room for this batch.
                if(chunkIndex < 0)
                {
                    UnityEngine.Debug.Log($"[{nameof(PersistentExperienceApiService)}] Ignored persist request as the max number of chunks has been reached.");
                    return;
                }

                string chunkedPath = GetFilePathForChunk(chunkIndex);

                // File I/O is moved off the main thread; the flag set above stays true until the
                // finally block runs after the write completes.
                await UniTask.SwitchToThreadPool();

                FileSystemUtils.EnsureDirectoryToFilePathExists(chunkedPath);

                using (var writer = File.AppendText(chunkedPath))
                {
                    await writer.WriteAsync(serializedRequests);
                }

                // Returns to the main thread so the Unity log and the finally block run there.
                await UniTask.SwitchToMainThread();
                UnityEngine.Debug.Log($"[{nameof(PersistentExperienceApiService)}] Successfully persisted data in chunk {chunkIndex}");

                await UniTask.CompletedTask;
                return;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError($"[{nameof(PersistentExperienceApiService)}] Unable to persist requests, reason: '{e}'.");
            }
            finally
            {
                PersistingRequests = false;
            }

            return;
        }

        /// <summary>
        /// Returns the first 'free' chunk index that we can write to
        /// </summary>
        /// <param name="requiredBytes"> amount of bytes required for write (e.g. to file exceeding chunk capacity, we mark the chunk non available for writing). </param>
        /// <param name="maxChunks"> max number of chunks </param>
        /// <returns> the chunk index, or -1 if no chunk write is available. </returns>
        private int FindChunkIndexForNextWrite(int requiredBytes = 0, int maxChunks = MAX_CHUNKS)
        {
            for (int i = 0; i < maxChunks; ++i)
            {
                string chunkedPath = GetFilePathForChunk(i);
                if (File.Exists(chunkedPath))
                {
                    var fileInfo = new FileInfo(chunkedPath);
                    // Strictly less than the limit; a batch that would exactly reach 2000000 bytes
                    // moves to the next chunk.
                    if (fileInfo.Length + requiredBytes < MAX_CHUNK_SIZE_IN_BYTES)
                    {
                        return i;
                    }
                }
                else
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Example: index 3 gives '&lt;cache&gt;/xapi/requests_3'.
        /// </summary>
        private string GetFilePathForChunk(int chunkIndex)
        {
            return $"{FILE_PATH}_{chunkIndex}";
        }
    }
}
