// Stand-in for the remote config and content host: serves the content folder, encrypts the config's marked fields, zips package folders on request.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;

namespace CantWaitToLearn.Server
{
    /// <summary>
    /// Files are served from the content folder as they are, with three rules for what a real host
    /// would have prepared: in every .json file "{{base}}" becomes this server's address and an object
    /// {"$encrypt": "text"} becomes the base64 RSA-OAEP-SHA256 ciphertext of the text (public key of the
    /// development pair); in an assets.v1.json the Version and ArchiveSizeBytes a package leaves out
    /// are filled from its folder; "x.zip" that is not a file but a folder "x" is zipped on request.
    /// </summary>
    public sealed class ContentHost
    {
        public const string RemoteConfigFile = "app-config.json";
        public const string ManifestFile = "assets.v1.json";
        private static readonly DateTimeOffset ZipEntryTime = new DateTimeOffset(2020, 1, 1, 0, 0, 0, TimeSpan.Zero);

        private readonly string root;
        private readonly RSA publicKey;
        private readonly FileExtensionContentTypeProvider contentTypes = new FileExtensionContentTypeProvider();

        public ContentHost(string root, string publicKeyPath)
        {
            this.root = root;
            publicKey = RSA.Create();
            publicKey.ImportFromPem(File.ReadAllText(publicKeyPath));
        }

        public async Task Handle(HttpContext ctx, string path)
        {
            if (!HttpMethods.IsGet(ctx.Request.Method) && !HttpMethods.IsHead(ctx.Request.Method))
            {
                await Json.Status(ctx, StatusCodes.Status405MethodNotAllowed);
                return;
            }

            string full = Resolve(path ?? "");
            if (full == null)
            {
                await Json.Status(ctx, StatusCodes.Status404NotFound);
                return;
            }

            if (File.Exists(full))
            {
                if (full.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                {
                    var body = Encoding.UTF8.GetBytes(Prepare(full, Json.BaseUrl(ctx)).ToJsonString(Json.Indented));
                    await Json.Reply(ctx, StatusCodes.Status200OK, "application/json; charset=utf-8", body);
                    return;
                }

                if (!contentTypes.TryGetContentType(full, out var type))
                {
                    type = "application/octet-stream";
                }

                await Results.File(full, type, enableRangeProcessing: true).ExecuteAsync(ctx);
                return;
            }

            if (full.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) && Directory.Exists(full[..^4]))
            {
                await Json.Reply(ctx, StatusCodes.Status200OK, "application/zip", Zip(full[..^4]));
                return;
            }

            await Json.Status(ctx, StatusCodes.Status404NotFound);
        }

        /// <summary>
        /// The JSON file as it is served to a client that reached this server at baseUrl.
        /// </summary>
        public JsonNode Prepare(string file, string baseUrl)
        {
            var node = Transform(Json.Parse(File.ReadAllText(file)), baseUrl);
            if (Path.GetFileName(file).Equals(ManifestFile, StringComparison.OrdinalIgnoreCase))
            {
                FillPackages(node, Path.GetDirectoryName(file));
            }

            return node;
        }

        /// <summary>
        /// Store id (the segment after /lrs/ in an endpoint) to basic-auth key and secret, taken from
        /// every ExperienceApiConfig block of the remote config.
        /// </summary>
        public Dictionary<string, (string Key, string Secret)> ReadLrsCredentials()
        {
            var result = new Dictionary<string, (string, string)>();
            var config = Json.Parse(File.ReadAllText(Path.Combine(root, RemoteConfigFile)));
            foreach (var store in Descendants(config).OfType<JsonObject>().Where(o => o.ContainsKey("RestApiEndpoint")))
            {
                var endpoint = (string)store["RestApiEndpoint"];
                int at = endpoint.IndexOf("/lrs/", StringComparison.Ordinal);
                if (at < 0)
                {
                    continue;
                }

                string id = endpoint[(at + 5)..].Trim('/');
                var secret = store["StoreSecret"] is JsonObject marked ? (string)marked["$encrypt"] : (string)store["StoreSecret"];
                result[id] = ((string)store["StoreKey"], secret);
            }

            return result;
        }

        public string Encrypt(string plain)
        {
            return Convert.ToBase64String(publicKey.Encrypt(Encoding.UTF8.GetBytes(plain), RSAEncryptionPadding.OaepSHA256));
        }

        /// <summary>
        /// A zip of every file under the folder, paths relative to it with '/' separators. Entry order
        /// and times are fixed, so the same folder always gives the same bytes.
        /// </summary>
        public static byte[] Zip(string folder)
        {
            using var buffer = new MemoryStream();
            using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create, true))
            {
                foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    var entry = zip.CreateEntry(Path.GetRelativePath(folder, file).Replace('\\', '/'), CompressionLevel.Optimal);
                    entry.LastWriteTime = ZipEntryTime;
                    using var target = entry.Open();
                    using var source = File.OpenRead(file);
                    source.CopyTo(target);
                }
            }

            return buffer.ToArray();
        }

        private JsonNode Transform(JsonNode node, string baseUrl)
        {
            switch (node)
            {
                case JsonObject obj when obj.Count == 1 && obj.ContainsKey("$encrypt"):
                    return JsonValue.Create(Encrypt(((string)obj["$encrypt"]).Replace("{{base}}", baseUrl)));
                case JsonObject obj:
                    foreach (var key in obj.Select(p => p.Key).ToList())
                    {
                        obj[key] = Transform(obj[key]?.DeepClone(), baseUrl);
                    }
                    return obj;
                case JsonArray array:
                    var items = array.Select(item => Transform(item?.DeepClone(), baseUrl)).ToList();
                    array.Clear();
                    items.ForEach(array.Add);
                    return array;
                case JsonValue value when value.TryGetValue(out string text):
                    return JsonValue.Create(text.Replace("{{base}}", baseUrl));
                default:
                    return node;
            }
        }

        private static void FillPackages(JsonNode manifest, string programmeFolder)
        {
            if (manifest?["Packages"] is not JsonArray packages)
            {
                return;
            }

            foreach (var package in packages.OfType<JsonObject>())
            {
                var url = (string)package["Url"];
                if (string.IsNullOrEmpty(url) || !url.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                string folder = Path.Combine(programmeFolder, url[..^4]);
                string file = Path.Combine(programmeFolder, url);
                byte[] archive = File.Exists(file) ? File.ReadAllBytes(file) : Directory.Exists(folder) ? Zip(folder) : null;
                if (archive == null)
                {
                    continue;
                }

                if (package["ArchiveSizeBytes"] == null)
                {
                    package["ArchiveSizeBytes"] = archive.LongLength;
                }

                if (package["Version"] == null)
                {
                    package["Version"] = Convert.ToHexString(SHA256.HashData(archive))[..12].ToLowerInvariant();
                }
            }
        }

        private string Resolve(string path)
        {
            string full = Path.GetFullPath(Path.Combine(root, path));
            return full.StartsWith(root, StringComparison.Ordinal) ? full : null;
        }

        private static IEnumerable<JsonNode> Descendants(JsonNode node)
        {
            yield return node;
            var children = node switch
            {
                JsonObject obj => obj.Select(p => p.Value),
                JsonArray array => array.AsEnumerable(),
                _ => Enumerable.Empty<JsonNode>()
            };
            foreach (var child in children.Where(c => c != null))
            {
                foreach (var d in Descendants(child))
                {
                    yield return d;
                }
            }
        }
    }
}
