// Stand-in for UniTask's engine integration (Cysharp.Threading.Tasks): awaiting AsyncOperation/UnityWebRequest, destroy tokens.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Cysharp.Threading.Tasks.Triggers;
using UnityEngine;
using UnityEngine.Networking;

namespace Cysharp.Threading.Tasks
{
    public class UnityWebRequestException : Exception
    {
        private string message;

        public UnityWebRequestException(UnityWebRequest unityWebRequest)
        {
            UnityWebRequest = unityWebRequest;
            Error = unityWebRequest.error;
            ResponseCode = unityWebRequest.responseCode;
            Result = unityWebRequest.result;
            try
            {
                Text = unityWebRequest.downloadHandler?.text;
            }
            catch (Exception)
            {
                Text = null;
            }
        }

        public UnityWebRequest UnityWebRequest { get; }
        public UnityWebRequest.Result Result { get; }
        public string Error { get; }
        public string Text { get; }
        public long ResponseCode { get; }

        public override string Message => message ??= string.IsNullOrEmpty(Text) ? Error : Error + Environment.NewLine + Text;
    }

    public static class UnityAsyncExtensions
    {
        public static UniTask.Awaiter GetAwaiter(this AsyncOperation asyncOperation) => ToUniTask(asyncOperation).GetAwaiter();

        public static UniTask ToUniTask(this AsyncOperation asyncOperation, IProgress<float> progress = null, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            if (asyncOperation.isDone) return UniTask.CompletedTask;
            return UniTask.Wait(timing, cancellationToken, () =>
            {
                progress?.Report(asyncOperation.progress);
                return asyncOperation.isDone;
            });
        }

        public static UniTask<UnityWebRequest>.Awaiter GetAwaiter(this UnityWebRequestAsyncOperation asyncOperation) => ToUniTask(asyncOperation).GetAwaiter();

        /// <summary>Completes with the request once it is done; a failed request throws UnityWebRequestException.</summary>
        public static async UniTask<UnityWebRequest> ToUniTask(this UnityWebRequestAsyncOperation asyncOperation, IProgress<float> progress = null, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            var request = asyncOperation.webRequest;
            if (!asyncOperation.isDone)
            {
                using (cancellationToken.Register(() => request.Abort()))
                {
                    await UniTask.Wait(timing, cancellationToken, () =>
                    {
                        progress?.Report(asyncOperation.progress);
                        return asyncOperation.isDone;
                    });
                }
            }
            if (request.result != UnityWebRequest.Result.Success) throw new UnityWebRequestException(request);
            return request;
        }

        public static CancellationToken GetCancellationTokenOnDestroy(this MonoBehaviour monoBehaviour) => GetCancellationTokenOnDestroy(monoBehaviour.gameObject);

        public static CancellationToken GetCancellationTokenOnDestroy(this GameObject gameObject)
        {
            if (gameObject == null) return new CancellationToken(true);
            var trigger = gameObject.GetComponent<AsyncDestroyTrigger>();
            if (trigger == null) trigger = gameObject.AddComponent<AsyncDestroyTrigger>();
            return trigger.CancellationToken;
        }
    }
}

namespace Cysharp.Threading.Tasks.Triggers
{
    /// <summary>Added to a GameObject; its token is cancelled when the object is destroyed.</summary>
    public sealed class AsyncDestroyTrigger : MonoBehaviour
    {
        private readonly CancellationTokenSource source = new CancellationTokenSource();

        public CancellationToken CancellationToken => source.Token;

        /// <summary>
        /// Unity calls OnDestroy only on objects that were once active, so a token from a
        /// never-activated GameObject is never cancelled here; UniTask's trigger watches for that
        /// case and cancels the token anyway.
        /// </summary>
        private void OnDestroy()
        {
            source.Cancel();
        }
    }
}
