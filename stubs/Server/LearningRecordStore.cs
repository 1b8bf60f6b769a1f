// Stand-in for the xAPI learning record store: statements, activity state and agent profiles per store, basic auth checked, kept in memory.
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
    /// Each store lives at /lrs/{store}/ with the xAPI 1.0.3 resources statements, activities/state,
    /// agents/profile and about. Requests need the X-Experience-API-Version header and the store's
    /// basic-auth key and secret.
    /// </summary>
    public sealed class LearningRecordStore
    {
        public const string Version = "1.0.3";

        private readonly Dictionary<string, (string Key, string Secret)> credentials;
        private readonly Dictionary<string, Store> stores = new Dictionary<string, Store>();
        private readonly object gate = new object();

        public LearningRecordStore(Dictionary<string, (string Key, string Secret)> credentials)
        {
            this.credentials = credentials;
        }

        public sealed class Document
        {
            public string ContentType;
            public byte[] Content;
            public DateTimeOffset Updated;
            public string ETag => "\"" + Convert.ToHexString(SHA1.HashData(Content)).ToLowerInvariant() + "\"";
            public string Text => Encoding.UTF8.GetString(Content);
        }

        public sealed class Store
        {
            public readonly List<JsonObject> Statements = new List<JsonObject>();
            public readonly Dictionary<string, Document> States = new Dictionary<string, Document>();
            public readonly Dictionary<string, Document> AgentProfiles = new Dictionary<string, Document>();
        }

        public IReadOnlyList<JsonObject> Statements(string store)
        {
            lock (gate)
            {
                return GetStore(store).Statements.ToList();
            }
        }

        public Store GetStore(string store)
        {
            lock (gate)
            {
                if (!stores.TryGetValue(store, out var s))
                {
                    stores[store] = s = new Store();
                }

                return s;
            }
        }

        public JsonObject Dump()
        {
            lock (gate)
            {
                var result = new JsonObject();
                foreach (var (id, store) in stores)
                {
                    result[id] = new JsonObject
                    {
                        ["statements"] = new JsonArray(store.Statements.Select(s => (JsonNode)s.DeepClone()).ToArray()),
                        ["state"] = Documents(store.States),
                        ["agentProfiles"] = Documents(store.AgentProfiles)
                    };
                }

                return result;
            }
        }

        public async Task Handle(HttpContext ctx, string storeId, string resource)
        {
            ctx.Response.Headers["X-Experience-API-Version"] = Version;
            resource = (resource ?? "").Trim('/');
            if (!credentials.ContainsKey(storeId))
            {
                await Json.Status(ctx, StatusCodes.Status404NotFound, "Unknown store " + storeId);
                return;
            }

            if (resource == "about")
            {
                await Json.Reply(ctx, StatusCodes.Status200OK, new JsonObject { ["version"] = new JsonArray(Version, "1.0.0") });
                return;
            }

            if (!Authorized(ctx, credentials[storeId]))
            {
                ctx.Response.Headers["WWW-Authenticate"] = "Basic realm=\"LRS\"";
                await Json.Status(ctx, StatusCodes.Status401Unauthorized, "Unauthorized");
                return;
            }

            // Only the header's presence is checked and any value passes, whereas xAPI 1.0.3 has
            // an LRS reject a version it does not support with 400.
            if (string.IsNullOrEmpty(ctx.Request.Headers["X-Experience-API-Version"]))
            {
                await Json.Status(ctx, StatusCodes.Status400BadRequest, "X-Experience-API-Version header is required");
                return;
            }

            var store = GetStore(storeId);
            try
            {
                switch (resource)
                {
                    case "statements":
                        await HandleStatements(ctx, store);
                        break;
                    case "activities/state":
                        await HandleDocument(ctx, store.States, StateKey(ctx), StateScope(ctx), true);
                        break;
                    case "agents/profile":
                        await HandleDocument(ctx, store.AgentProfiles, ProfileKey(ctx), AgentKey(Required(ctx, "agent")) + "|", false);
                        break;
                    default:
                        await Json.Status(ctx, StatusCodes.Status404NotFound);
                        break;
                }
            }
            catch (BadRequest e)
            {
                await Json.Status(ctx, StatusCodes.Status400BadRequest, e.Message);
            }
        }

        private async Task HandleStatements(HttpContext ctx, Store store)
        {
            var method = ctx.Request.Method;
            if (HttpMethods.IsGet(method))
            {
                await GetStatements(ctx, store);
                return;
            }

            if (!HttpMethods.IsPost(method) && !HttpMethods.IsPut(method))
            {
                await Json.Status(ctx, StatusCodes.Status405MethodNotAllowed);
                return;
            }

            JsonNode body;
            try
            {
                body = Json.Parse(await Json.ReadBody(ctx));
            }
            catch (Exception e)
            {
                throw new BadRequest("Invalid JSON: " + e.Message);
            }

            var statements = body is JsonArray array ? array.OfType<JsonObject>().ToList() : body is JsonObject one ? new List<JsonObject> { one } : null;
            if (statements == null || statements.Count == 0)
            {
                throw new BadRequest("Expected a statement or an array of statements");
            }

            if (HttpMethods.IsPut(method))
            {
                string id = Required(ctx, "statementId");
                if (statements.Count != 1 || (statements[0]["id"] != null && (string)statements[0]["id"] != id))
                {
                    throw new BadRequest("PUT takes one statement whose id matches statementId");
                }

                statements[0]["id"] = id;
            }

            var ids = new JsonArray();
            lock (gate)
            {
                foreach (var statement in statements)
                {
                    // Checks only that actor and object are JSON objects and that verb.id is
                    // present; the other statement rules of xAPI 1.0.3 are not enforced here.
                    Validate(statement);
                    statement["id"] ??= Guid.NewGuid().ToString();
                    string id = ((string)statement["id"]).ToLowerInvariant();
                    statement["id"] = id;
                    var existing = store.Statements.FirstOrDefault(s => (string)s["id"] == id);
                    if (existing != null)
                    {
                        // A resent statement is accepted once; a different one with the same id conflicts.
                        if (!SameStatement(existing, statement))
                        {
                            ctx.Response.StatusCode = StatusCodes.Status409Conflict;
                            return;
                        }

                        ids.Add(id);
                        continue;
                    }

                    var now = DateTimeOffset.UtcNow.ToString("o");
                    statement["timestamp"] ??= now;
                    // No authority is set, though xAPI has the LRS assign one from the credentials
                    // the request used.
                    statement["stored"] = now;
                    statement["version"] ??= Version;
                    store.Statements.Add(statement);
                    ids.Add(id);
                }
            }

            if (HttpMethods.IsPut(method))
            {
                await Json.Status(ctx, StatusCodes.Status204NoContent);
                return;
            }

            await Json.Reply(ctx, StatusCodes.Status200OK, ids);
        }

        private async Task GetStatements(HttpContext ctx, Store store)
        {
            var query = ctx.Request.Query;
            List<JsonObject> all;
            lock (gate)
            {
                all = store.Statements.ToList();
            }

            ctx.Response.Headers["X-Experience-API-Consistent-Through"] = DateTimeOffset.UtcNow.ToString("o");
            // statementId and voidedStatementId are looked up the same way; voiding is not
            // modelled, so a voided statement is still returned by statementId and by the filtered
            // query below.
            string single = query["statementId"].FirstOrDefault() ?? query["voidedStatementId"].FirstOrDefault();
            if (single != null)
            {
                var found = all.FirstOrDefault(s => (string)s["id"] == single.ToLowerInvariant());
                if (found == null)
                {
                    await Json.Status(ctx, StatusCodes.Status404NotFound);
                    return;
                }

                await Json.Reply(ctx, StatusCodes.Status200OK, found.DeepClone());
                return;
            }

            IEnumerable<JsonObject> selected = all;
            // Matches the actor only, by its identifier key; the xAPI agent filter also matches an
            // Agent in the object, and related_agents is not read.
            if (query.TryGetValue("agent", out var agent))
            {
                string key = AgentKey(agent);
                selected = selected.Where(s => s["actor"] != null && AgentKey(s["actor"].ToJsonString()) == key);
            }

            if (query.TryGetValue("verb", out var verb))
            {
                selected = selected.Where(s => (string)s["verb"]?["id"] == verb);
            }

            if (query.TryGetValue("activity", out var activity))
            {
                selected = selected.Where(s => (string)s["object"]?["id"] == activity);
            }

            selected = query["ascending"] == "true" ? selected : selected.Reverse();
            // limit only truncates and more is always empty, so the remaining statements cannot be
            // paged; since, until, registration, related_activities, related_agents, format and
            // attachments are not read.
            if (int.TryParse(query["limit"], out int limit) && limit > 0)
            {
                selected = selected.Take(limit);
            }

            await Json.Reply(ctx, StatusCodes.Status200OK, new JsonObject
            {
                ["statements"] = new JsonArray(selected.Select(s => (JsonNode)s.DeepClone()).ToArray()),
                ["more"] = ""
            });
        }

        /// <summary>
        /// GET one document (or the ids under the scope when no id is given), PUT replaces, POST
        /// merges JSON objects, DELETE removes; If-Match/If-None-Match are honoured.
        /// </summary>
        private async Task HandleDocument(HttpContext ctx, Dictionary<string, Document> documents, string key, string scope, bool isState)
        {
            string method = ctx.Request.Method;
            string idParam = isState ? "stateId" : "profileId";
            Document existing;
            lock (gate)
            {
                documents.TryGetValue(key ?? "", out existing);
            }

            if (HttpMethods.IsGet(method))
            {
                if (key == null)
                {
                    List<string> ids;
                    lock (gate)
                    {
                        // The since parameter that xAPI defines for this id list is not read.
                        ids = documents.Where(d => d.Key.StartsWith(scope, StringComparison.Ordinal)).Select(d => d.Key[scope.Length..]).ToList();
                    }

                    await Json.Reply(ctx, StatusCodes.Status200OK, new JsonArray(ids.Select(i => (JsonNode)i).ToArray()));
                    return;
                }

                if (existing == null)
                {
                    await Json.Status(ctx, StatusCodes.Status404NotFound);
                    return;
                }

                ctx.Response.Headers["ETag"] = existing.ETag;
                ctx.Response.Headers["Last-Modified"] = existing.Updated.ToString("R");
                await Json.Reply(ctx, StatusCodes.Status200OK, existing.ContentType, existing.Content);
                return;
            }

            if (HttpMethods.IsDelete(method))
            {
                lock (gate)
                {
                    foreach (var k in documents.Keys.Where(k => key != null ? k == key : k.StartsWith(scope, StringComparison.Ordinal)).ToList())
                    {
                        documents.Remove(k);
                    }
                }

                await Json.Status(ctx, StatusCodes.Status204NoContent);
                return;
            }

            if (!HttpMethods.IsPut(method) && !HttpMethods.IsPost(method))
            {
                await Json.Status(ctx, StatusCodes.Status405MethodNotAllowed);
                return;
            }

            if (key == null)
            {
                throw new BadRequest(idParam + " is required");
            }

            string ifMatch = ctx.Request.Headers["If-Match"];
            string ifNoneMatch = ctx.Request.Headers["If-None-Match"];
            if ((ifMatch != null && (existing == null || (ifMatch != "*" && ifMatch != existing.ETag))) || (ifNoneMatch == "*" && existing != null))
            {
                await Json.Status(ctx, StatusCodes.Status412PreconditionFailed);
                return;
            }

            var document = new Document
            {
                ContentType = ctx.Request.ContentType ?? "application/octet-stream",
                Content = await Json.ReadBytes(ctx),
                Updated = DateTimeOffset.UtcNow
            };

            if (HttpMethods.IsPost(method) && existing != null)
            {
                if (Json.Parse(existing.Text) is not JsonObject merged || Json.Parse(document.Text) is not JsonObject update)
                {
                    throw new BadRequest("POST merges JSON objects only");
                }

                foreach (var (name, value) in update.ToList())
                {
                    merged[name] = value?.DeepClone();
                }

                document.ContentType = "application/json";
                document.Content = Encoding.UTF8.GetBytes(merged.ToJsonString());
            }

            lock (gate)
            {
                documents[key] = document;
            }

            await Json.Status(ctx, StatusCodes.Status204NoContent);
        }

        private static JsonObject Documents(Dictionary<string, Document> documents)
        {
            var result = new JsonObject();
            foreach (var (key, doc) in documents)
            {
                JsonNode content;
                try
                {
                    content = Json.Parse(doc.Text);
                }
                catch (Exception)
                {
                    content = doc.Text;
                }

                result[key] = content;
            }

            return result;
        }

        private static void Validate(JsonObject statement)
        {
            if (statement["actor"] is not JsonObject || statement["verb"]?["id"] == null || statement["object"] is not JsonObject)
            {
                throw new BadRequest("A statement needs actor, verb.id and object");
            }
        }

        private static bool SameStatement(JsonObject a, JsonObject b)
        {
            return new[] { "actor", "verb", "object", "result", "context" }
                .All(name => (a[name]?.ToJsonString() ?? "") == (b[name]?.ToJsonString() ?? ""));
        }

        private static bool Authorized(HttpContext ctx, (string Key, string Secret) expected)
        {
            string header = ctx.Request.Headers.Authorization;
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            try
            {
                string pair = Encoding.UTF8.GetString(Convert.FromBase64String(header[6..].Trim()));
                return pair == expected.Key + ":" + expected.Secret;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private static string StateScope(HttpContext ctx)
        {
            return Required(ctx, "activityId") + "|" + AgentKey(Required(ctx, "agent")) + "|" + (ctx.Request.Query["registration"].FirstOrDefault() ?? "") + "|";
        }

        private static string StateKey(HttpContext ctx)
        {
            string id = ctx.Request.Query["stateId"].FirstOrDefault();
            return id == null ? null : StateScope(ctx) + id;
        }

        private static string ProfileKey(HttpContext ctx)
        {
            string id = ctx.Request.Query["profileId"].FirstOrDefault();
            return id == null ? null : AgentKey(Required(ctx, "agent")) + "|" + id;
        }

        /// <summary>
        /// An agent's identity: its mbox, mbox_sha1sum, openid or account (homePage and name).
        /// </summary>
        private static string AgentKey(string agentJson)
        {
            JsonNode agent;
            try
            {
                agent = Json.Parse(agentJson);
            }
            catch (Exception)
            {
                throw new BadRequest("agent is not JSON");
            }

            if (agent?["mbox"] != null) return "mbox:" + (string)agent["mbox"];
            if (agent?["mbox_sha1sum"] != null) return "sha1:" + (string)agent["mbox_sha1sum"];
            if (agent?["openid"] != null) return "openid:" + (string)agent["openid"];
            if (agent?["account"] is JsonObject account) return "account:" + (string)account["homePage"] + "|" + (string)account["name"];
            throw new BadRequest("agent has no identifier");
        }

        private static string Required(HttpContext ctx, string name)
        {
            return ctx.Request.Query[name].FirstOrDefault() ?? throw new BadRequest(name + " is required");
        }

        private sealed class BadRequest : Exception
        {
            public BadRequest(string message) : base(message)
            {
            }
        }
    }
}
