// Stand-in for Azure blob storage: block blobs by account/container/name in memory; PUT needs a valid SharedKey signature, GET is anonymous (public container).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace CantWaitToLearn.Server
{
    /// <summary>
    /// Blobs live at /blob/{account}/{container}/{name}. The signature is checked the way the
    /// service checks it: HMAC-SHA256 with the account key over the verb, the standard headers, the
    /// x-ms-* headers and "/{account}/{container}/{name}".
    /// </summary>
    public sealed class BlobStorage
    {
        public sealed class Blob
        {
            public string ContentType;
            public byte[] Content;
            public DateTimeOffset LastModified;
            public string ETag;
        }

        private readonly Dictionary<string, string> accountKeys = new Dictionary<string, string>();
        private readonly Dictionary<string, Blob> blobs = new Dictionary<string, Blob>();
        private readonly object gate = new object();

        public BlobStorage(JsonNode settings)
        {
            foreach (var (name, key) in settings?["accounts"]?.AsObject() ?? new JsonObject())
            {
                accountKeys[name] = (string)key;
            }
        }

        public Blob Get(string account, string container, string name)
        {
            lock (gate)
            {
                return blobs.TryGetValue(account + "/" + container + "/" + name, out var blob) ? blob : null;
            }
        }

        public void Put(string account, string container, string name, string contentType, byte[] content)
        {
            lock (gate)
            {
                // The ETag here depends only on the bytes, so writing the same content again gives
                // the same ETag, while the service gives a new ETag on every write.
                blobs[account + "/" + container + "/" + name] = new Blob
                {
                    ContentType = contentType,
                    Content = content,
                    LastModified = DateTimeOffset.UtcNow,
                    ETag = "\"0x" + Convert.ToHexString(SHA256.HashData(content))[..16] + "\""
                };
            }
        }

        public List<string> List()
        {
            lock (gate)
            {
                return blobs.Keys.OrderBy(k => k, StringComparer.Ordinal).ToList();
            }
        }

        public async Task Handle(HttpContext ctx, string account, string container, string name)
        {
            ctx.Response.Headers["x-ms-version"] = "2023-01-03";
            if (!accountKeys.ContainsKey(account))
            {
                await Error(ctx, 404, "ResourceNotFound", "The specified account does not exist.");
                return;
            }

            if (HttpMethods.IsGet(ctx.Request.Method) || HttpMethods.IsHead(ctx.Request.Method))
            {
                var blob = Get(account, container, name);
                if (blob == null)
                {
                    await Error(ctx, 404, "BlobNotFound", "The specified blob does not exist.");
                    return;
                }

                ctx.Response.Headers["ETag"] = blob.ETag;
                ctx.Response.Headers["Last-Modified"] = blob.LastModified.ToString("R");
                ctx.Response.Headers["x-ms-blob-type"] = "BlockBlob";
                // A Range header is ignored here and the whole blob comes back with 200, whereas
                // the service answers a valid range with 206 and only those bytes.
                await Json.Reply(ctx, 200, blob.ContentType, HttpMethods.IsHead(ctx.Request.Method) ? Array.Empty<byte>() : blob.Content);
                return;
            }

            if (!HttpMethods.IsPut(ctx.Request.Method))
            {
                await Error(ctx, 405, "UnsupportedHttpVerb", "The resource doesn't support the specified HTTP verb.");
                return;
            }

            byte[] content = await Json.ReadBytes(ctx);
            string authorization = ctx.Request.Headers.Authorization;
            if (string.IsNullOrEmpty(authorization))
            {
                await Error(ctx, 401, "NoAuthenticationInformation", "Server failed to authenticate the request. Please refer to the information in the www-authenticate header.");
                return;
            }

            // Only the signature is compared: this stub does not check x-ms-date or Date against
            // the clock, while the service rejects requests whose time is more than 15 minutes
            // off.
            if (authorization != "SharedKey " + account + ":" + Sign(ctx, account, container, name, content.Length))
            {
                await Error(ctx, 403, "AuthenticationFailed", "Server failed to authenticate the request. Make sure the value of Authorization header is formed correctly including the signature.");
                return;
            }

            if (ctx.Request.Headers["x-ms-blob-type"] != "BlockBlob")
            {
                await Error(ctx, 400, "MissingRequiredHeader", "An HTTP header that's mandatory for this request is not specified.");
                return;
            }

            Put(account, container, name, ctx.Request.ContentType ?? "application/octet-stream", content);
            var stored = Get(account, container, name);
            ctx.Response.Headers["ETag"] = stored.ETag;
            ctx.Response.Headers["Last-Modified"] = stored.LastModified.ToString("R");
            ctx.Response.Headers["x-ms-request-server-encrypted"] = "true";
            ctx.Response.StatusCode = 201;
        }

        private string Sign(HttpContext ctx, string account, string container, string name, int contentLength)
        {
            var h = ctx.Request.Headers;
            string canonicalHeaders = string.Concat(h.Keys
                .Where(k => k.StartsWith("x-ms-", StringComparison.OrdinalIgnoreCase))
                .Select(k => k.ToLowerInvariant())
                .OrderBy(k => k, StringComparer.Ordinal)
                .Select(k => k + ":" + h[k].ToString().Trim() + "\n"));
            string stringToSign = string.Join("\n",
                ctx.Request.Method,
                h["Content-Encoding"], h["Content-Language"],
                contentLength == 0 ? "" : contentLength.ToString(),
                h["Content-MD5"], h["Content-Type"], h["Date"],
                h["If-Modified-Since"], h["If-Match"], h["If-None-Match"], h["If-Unmodified-Since"], h["Range"]) + "\n"
                + canonicalHeaders + "/" + account + "/" + container + "/" + name;
            using var hmac = new HMACSHA256(Convert.FromBase64String(accountKeys[account]));
            return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(stringToSign)));
        }

        private static Task Error(HttpContext ctx, int status, string code, string message)
        {
            ctx.Response.Headers["x-ms-error-code"] = code;
            var xml = $"<?xml version=\"1.0\" encoding=\"utf-8\"?><Error><Code>{code}</Code><Message>{message}</Message></Error>";
            return Json.Reply(ctx, status, "application/xml", Encoding.UTF8.GetBytes(xml));
        }
    }
}
