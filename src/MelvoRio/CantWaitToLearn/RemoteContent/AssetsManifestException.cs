/*
 * Exception types for failed BestHTTP content requests. Each one builds a single diagnostic
 * message from the request's state, its exception and its response, and keeps the request's
 * exception as the inner exception. Subclasses only supply the leading error text and the URL.
 */
using BestHTTP;
using MelvoRio.CantWaitToLearn.Network;

namespace MelvoRio.CantWaitToLearn.RemoteContent
{
    public abstract class RemoteContentRequestException : System.Exception
    {
        public RemoteContentRequestException(string errorMessage, string url, HTTPRequest request)
            : base(ToMessage(errorMessage, url, request), request.Exception)
        {
        }

        /// <summary>
        /// This is static because it runs inside the base-constructor call, before the instance
        /// exists. The null-conditional reads leave a part blank when there is no exception or no
        /// response, but the request itself must not be null.
        /// </summary>
        private static string ToMessage(string errorMessage, string url, HTTPRequest request) =>
$@"{errorMessage} At '{url}' Request error state: {request.State}. Exception Type?: '{request.Exception?.GetType().Name}' Exception Message?: '{request.Exception?.Message}' Status Code?: {request.Response?.StatusCode}. Response Message?: {request.Response?.Message}";
    }

    public class AssetsManifestRequestException : RemoteContentRequestException
    {
        /// <summary>
        /// Takes the HTTPRequest held by the WebRequest and passes it to the shared base.
        /// </summary>
        public AssetsManifestRequestException(string address, WebRequest request)
            : base("Failed to fetch manifest!", address, request.Request)
        {
        }
    }
    
    public class RemoteContentDownloadException : RemoteContentRequestException
    {
        public RemoteContentDownloadException(string fileName, string url, HTTPRequest request)
            : base($"Failed to download '{fileName}'!", url, request)
        {
        }
    }
}
