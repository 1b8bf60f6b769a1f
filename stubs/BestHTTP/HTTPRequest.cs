// Stand-in for BestHTTP (HTTPRequest, HTTPResponse, HTTPManager...): real HTTP through HttpClient; callbacks run on the engine's main loop.
using System;
using System.Collections;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using StandIns.OtherLibs;

namespace BestHTTP
{
    public enum HTTPMethods
    {
        Get,
        Head,
        Post,
        Put,
        Delete,
        Patch
    }

    public enum HTTPRequestStates
    {
        Initial,
        Queued,
        Processing,
        Finished,
        Error,
        Aborted,
        ConnectionTimedOut,
        TimedOut
    }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public delegate void OnDownloadProgressDelegate(HTTPRequest originalRequest, long downloaded, long downloadLength);

    public delegate bool OnStreamingDataDelegate(HTTPRequest request, HTTPResponse response, byte[] dataFragment, int dataFragmentLength);

    public static class HTTPManager
    {
        private static readonly Lazy<HttpClient> client = new Lazy<HttpClient>(() =>
        {
            var handler = new SocketsHttpHandler { ConnectTimeout = TimeSpan.FromSeconds(20), AllowAutoRedirect = true };
            return new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
        });

        /// <summary>
        /// This stub has no response cache, so this flag, like DisableCache, only adds a
        /// Cache-Control no-cache header to outgoing requests, whereas in BestHTTP it switches off
        /// its own local cache.
        /// </summary>
        public static bool IsCachingDisabled { get; set; }

        internal static HttpClient Client => client.Value;
    }

    public class HTTPResponse
    {
        public int StatusCode { get; internal set; }
        public string Message { get; internal set; }
        public bool IsSuccess => StatusCode >= 200 && StatusCode < 300;
        public byte[] Data { get; internal set; }
        public string DataAsText => Data == null ? null : System.Text.Encoding.UTF8.GetString(Data);
    }

    /// <summary>
    /// Send starts the request on the thread pool. Progress, streamed fragments and the finished
    /// callback are posted, in that order, to the synchronization context current at Send (the
    /// engine's main loop); the request counts as done (awaiter, IEnumerator) after the callback ran.
    /// </summary>
    public class HTTPRequest : IEnumerator
    {
        private readonly TaskCompletionSource<HTTPRequest> completion = new TaskCompletionSource<HTTPRequest>(TaskCreationOptions.RunContinuationsAsynchronously);
        private CancellationTokenSource abort;
        private bool started;

        public HTTPRequest(Uri uri) : this(uri, HTTPMethods.Get, null)
        {
        }

        public HTTPRequest(Uri uri, HTTPMethods methodType) : this(uri, methodType, null)
        {
        }

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback)
        {
        }

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            Callback = callback;
        }

        public Uri Uri { get; }
        public Uri CurrentUri => Uri;
        public HTTPMethods MethodType { get; }
        public OnRequestFinishedDelegate Callback { get; }
        public OnDownloadProgressDelegate OnDownloadProgress { get; set; }
        public OnStreamingDataDelegate OnStreamingData { get; set; }
        public bool DisableCache { get; set; }
        public bool EnableTimoutForStreaming { get; set; } = true;
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
        public HTTPRequestStates State { get; private set; } = HTTPRequestStates.Initial;
        public HTTPResponse Response { get; private set; }
        public Exception Exception { get; private set; }
        public bool IsDone => completion.Task.IsCompleted;

        public HTTPRequest Send()
        {
            if (started)
            {
                return this;
            }
            started = true;
            State = HTTPRequestStates.Queued;
            abort = new CancellationTokenSource();
            SynchronizationContext context = MainThreadPost.Capture();
            Task.Run(() => RunAsync(context));
            return this;
        }

        public void Abort()
        {
            abort?.Cancel();
        }

        public TaskAwaiter<HTTPRequest> GetAwaiter()
        {
            return completion.Task.GetAwaiter();
        }

        public object Current => null;

        public bool MoveNext()
        {
            return !IsDone;
        }

        public void Reset()
        {
        }

        private async Task RunAsync(SynchronizationContext context)
        {
            HTTPResponse response = null;
            HTTPRequestStates state;
            Exception exception = null;
            bool headersReceived = false;
            bool streaming = OnStreamingData != null;
            using var timeout = new CancellationTokenSource();
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(abort.Token, timeout.Token);
            if (!streaming || EnableTimoutForStreaming)
            {
                timeout.CancelAfter(Timeout);
            }

            try
            {
                State = HTTPRequestStates.Processing;
                using HttpRequestMessage message = BuildMessage();
                using HttpResponseMessage reply = await HTTPManager.Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, linked.Token);
                headersReceived = true;
                response = new HTTPResponse { StatusCode = (int)reply.StatusCode, Message = reply.ReasonPhrase };

                long length = reply.Content.Headers.ContentLength ?? -1;
                using Stream body = await reply.Content.ReadAsStreamAsync(linked.Token);
                var all = streaming ? null : new MemoryStream();
                var buffer = new byte[64 * 1024];
                long downloaded = 0;
                int read;
                while ((read = await body.ReadAsync(buffer, 0, buffer.Length, linked.Token)) > 0)
                {
                    downloaded += read;
                    if (streaming)
                    {
                        byte[] fragment = new byte[read];
                        Buffer.BlockCopy(buffer, 0, fragment, 0, read);
                        HTTPResponse current = response;
                        // The listener's bool return value is ignored and each fragment is a fresh
                        // copy, whereas BestHTTP uses that return to decide whether the fragment
                        // buffer goes back to its pool.
                        MainThreadPost.Post(context, () => OnStreamingData?.Invoke(this, current, fragment, fragment.Length));
                    }
                    else
                    {
                        all.Write(buffer, 0, read);
                    }
                    long progress = downloaded;
                    long total = length >= 0 ? length : downloaded;
                    MainThreadPost.Post(context, () => OnDownloadProgress?.Invoke(this, progress, total));
                }
                response.Data = all?.ToArray();
                state = HTTPRequestStates.Finished;
            }
            catch (OperationCanceledException) when (abort.IsCancellationRequested)
            {
                state = HTTPRequestStates.Aborted;
                response = null;
            }
            catch (OperationCanceledException e)
            {
                state = headersReceived ? HTTPRequestStates.TimedOut : HTTPRequestStates.ConnectionTimedOut;
                exception = e;
                response = null;
            }
            catch (Exception e)
            {
                state = HTTPRequestStates.Error;
                exception = Unwrap(e);
                response = null;
            }

            MainThreadPost.Post(context, () =>
            {
                State = state;
                Exception = exception;
                Response = response;
                try
                {
                    Callback?.Invoke(this, response);
                }
                finally
                {
                    completion.TrySetResult(this);
                }
            });
        }

        private HttpRequestMessage BuildMessage()
        {
            // Only the method and URI are sent: this stub offers no request headers, body or form
            // fields, which BestHTTP sets through members such as AddHeader and RawData.
            var message = new HttpRequestMessage(ToHttpMethod(MethodType), Uri);
            if (DisableCache || HTTPManager.IsCachingDisabled)
            {
                message.Headers.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true };
            }
            return message;
        }

        private static HttpMethod ToHttpMethod(HTTPMethods method)
        {
            switch (method)
            {
                case HTTPMethods.Head: return HttpMethod.Head;
                case HTTPMethods.Post: return HttpMethod.Post;
                case HTTPMethods.Put: return HttpMethod.Put;
                case HTTPMethods.Delete: return HttpMethod.Delete;
                case HTTPMethods.Patch: return HttpMethod.Patch;
                default: return HttpMethod.Get;
            }
        }

        /// <summary>Connection failures surface as the socket or IO error underneath, as BestHTTP reports them.</summary>
        private static Exception Unwrap(Exception e)
        {
            for (Exception inner = e; inner != null; inner = inner.InnerException)
            {
                if (inner is SocketException || inner is IOException)
                {
                    return inner;
                }
            }
            return e;
        }
    }
}
