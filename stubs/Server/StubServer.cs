// Stand-in for the game's servers: one in-process Kestrel host on 127.0.0.1 playing the config/content host, the xAPI LRS, Azure blob storage and the Google APIs.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace CantWaitToLearn.Server
{
    public sealed class StubServer : IAsyncDisposable
    {
        public const int DefaultPort = 5280;

        private WebApplication app;

        public string BaseUrl { get; private set; }
        public int Port { get; private set; }
        public string ContentRoot { get; private set; }
        public ContentHost Content { get; private set; }
        public LearningRecordStore Lrs { get; private set; }
        public BlobStorage Blobs { get; private set; }
        public GoogleApis Google { get; private set; }

        public static string DefaultContentRoot => Path.Combine(AppContext.BaseDirectory, "content");

        /// <summary>
        /// Starts on 127.0.0.1:port (0 picks a free port) serving contentRoot (default: the content
        /// folder beside the assembly).
        /// </summary>
        public static async Task<StubServer> StartAsync(int port = 0, string contentRoot = null)
        {
            var server = new StubServer { ContentRoot = Path.GetFullPath(contentRoot ?? DefaultContentRoot) };
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = server.ContentRoot });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
            var settings = JsonNode.Parse(File.ReadAllText(Path.Combine(server.ContentRoot, "server.json")), null, Json.Tolerant);
            server.Content = new ContentHost(server.ContentRoot, Path.Combine(AppContext.BaseDirectory, "keys", "development-public.pem"));
            server.Lrs = new LearningRecordStore(server.Content.ReadLrsCredentials());
            server.Blobs = new BlobStorage(settings["azure"]);
            server.Google = new GoogleApis(settings["google"]);
            builder.Services.AddRequestDecompression();
            server.app = builder.Build();
            server.app.UseRequestDecompression();
            server.Map();
            await server.app.StartAsync();

            var address = server.app.Services.GetRequiredService<Microsoft.AspNetCore.Hosting.Server.IServer>()
                .Features.Get<IServerAddressesFeature>().Addresses.First();
            server.Port = new Uri(address).Port;
            // Plain HTTP on loopback, where the real Google APIs and Azure Blob Storage answer
            // over HTTPS on their own host names.
            server.BaseUrl = "http://127.0.0.1:" + server.Port;
            return server;
        }

        private void Map()
        {
            app.Map("/content/{**path}", ctx => Content.Handle(ctx, (string)ctx.Request.RouteValues["path"]));
            app.Map("/lrs/{store}/{**resource}", ctx => Lrs.Handle(ctx, (string)ctx.Request.RouteValues["store"], (string)ctx.Request.RouteValues["resource"]));
            // The storage account is the first path segment here, while real Azure Blob Storage
            // takes it from the host name.
            app.Map("/blob/{account}/{container}/{**name}", ctx => Blobs.Handle(ctx, (string)ctx.Request.RouteValues["account"], (string)ctx.Request.RouteValues["container"], (string)ctx.Request.RouteValues["name"]));
            app.Map("/google/{**path}", ctx => Google.HandleOAuth(ctx, (string)ctx.Request.RouteValues["path"]));
            app.Map("/drive/v3/{**path}", ctx => Google.HandleDrive(ctx, (string)ctx.Request.RouteValues["path"], false));
            app.Map("/upload/drive/v3/{**path}", ctx => Google.HandleDrive(ctx, (string)ctx.Request.RouteValues["path"], true));
            app.Map("/classroom/v1/{**path}", ctx => Google.HandleClassroom(ctx, (string)ctx.Request.RouteValues["path"]));
            app.MapGet("/_stub/lrs", () => Results.Json(Lrs.Dump()));
            app.MapGet("/_stub/blobs", () => Results.Json(Blobs.List()));
            app.MapGet("/_stub/drive", () => Results.Json(Google.DriveListing()));
        }

        /// <summary>
        /// Completes when the host is asked to stop (Ctrl+C, SIGTERM or DisposeAsync).
        /// </summary>
        public Task WaitForShutdownAsync()
        {
            return app.WaitForShutdownAsync();
        }

        public async ValueTask DisposeAsync()
        {
            if (app != null)
            {
                await app.StopAsync();
                await app.DisposeAsync();
                app = null;
            }
        }
    }
}
