// Stand-in servers' shared helpers: tolerant JSON reading, JSON/status replies and the request's own base URL.
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace CantWaitToLearn.Server
{
    public static class Json
    {
        /// <summary>
        /// Skips comments and accepts trailing commas, both of which strict JSON rejects;
        /// server.json, request bodies and stored documents are all parsed with these options.
        /// </summary>
        public static readonly JsonDocumentOptions Tolerant = new JsonDocumentOptions
        {
            CommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        };

        public static readonly JsonSerializerOptions Indented = new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        public static readonly JsonSerializerOptions Compact = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static JsonNode Parse(string text)
        {
            return JsonNode.Parse(text, null, Tolerant);
        }

        public static async Task<string> ReadBody(HttpContext ctx)
        {
            using var reader = new StreamReader(ctx.Request.Body, Encoding.UTF8);
            return await reader.ReadToEndAsync();
        }

        public static async Task<byte[]> ReadBytes(HttpContext ctx)
        {
            using var buffer = new MemoryStream();
            await ctx.Request.Body.CopyToAsync(buffer);
            return buffer.ToArray();
        }

        /// <summary>
        /// The scheme, host and port this request came in on, e.g. "http://127.0.0.1:5280".
        /// </summary>
        public static string BaseUrl(HttpContext ctx)
        {
            return ctx.Request.Scheme + "://" + ctx.Request.Host.Value;
        }

        public static Task Reply(HttpContext ctx, int status, JsonNode body)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            return ctx.Response.WriteAsync(body?.ToJsonString(Compact) ?? "null");
        }

        public static Task Reply(HttpContext ctx, int status, string contentType, byte[] body)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength = body.Length;
            return ctx.Response.Body.WriteAsync(body, 0, body.Length);
        }

        public static Task Status(HttpContext ctx, int status, string message = null)
        {
            ctx.Response.StatusCode = status;
            if (message == null)
            {
                return Task.CompletedTask;
            }

            ctx.Response.ContentType = "text/plain; charset=utf-8";
            return ctx.Response.WriteAsync(message);
        }
    }
}
