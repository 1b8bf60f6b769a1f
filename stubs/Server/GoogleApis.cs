// Stand-in for Google: the OAuth token endpoints (sign-in stand-in), Drive v3 files (list, create/update by resumable upload, get media, delete) and the Classroom v1 calls the game makes, kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace CantWaitToLearn.Server
{
    /// <summary>
    /// Users and courses are seeded from server.json ("google"). A bearer token issued by /google/token
    /// belongs to its user; an unknown bearer token counts as the first configured user (the
    /// configured local user); no token is 401.
    /// </summary>
    public sealed class GoogleApis
    {
        public sealed class DriveFile
        {
            public string Id;
            public string Owner;
            public string Name;
            public string MimeType;
            public List<string> Parents = new List<string>();
            public byte[] Content = Array.Empty<byte>();
            public DateTimeOffset Created;
            public DateTimeOffset Modified;
        }

        private sealed class UploadSession
        {
            public string Owner;
            public string FileId;
            public JsonObject Metadata;
            public MemoryStream Received = new MemoryStream();
        }

        private readonly object gate = new object();
        private readonly List<JsonObject> users;
        private readonly List<JsonObject> courses;
        private readonly List<JsonObject> courseWork = new List<JsonObject>();
        private readonly List<JsonObject> submissions = new List<JsonObject>();
        private readonly Dictionary<string, string> codes = new Dictionary<string, string>();
        private readonly Dictionary<string, string> accessTokens = new Dictionary<string, string>();
        private readonly Dictionary<string, string> refreshTokens = new Dictionary<string, string>();
        private readonly Dictionary<string, DriveFile> files = new Dictionary<string, DriveFile>();
        private readonly Dictionary<string, UploadSession> uploads = new Dictionary<string, UploadSession>();
        private long nextId = 1000;

        public GoogleApis(JsonNode settings)
        {
            users = settings?["users"]?.AsArray().OfType<JsonObject>().ToList() ?? new List<JsonObject>();
            courses = settings?["courses"]?.AsArray().OfType<JsonObject>().ToList() ?? new List<JsonObject>();
        }

        public IReadOnlyList<DriveFile> Files()
        {
            lock (gate)
            {
                return files.Values.ToList();
            }
        }

        public JsonArray DriveListing()
        {
            lock (gate)
            {
                return new JsonArray(files.Values.Select(f => (JsonNode)new JsonObject
                {
                    ["id"] = f.Id, ["owner"] = f.Owner, ["name"] = f.Name, ["parents"] = new JsonArray(f.Parents.Select(p => (JsonNode)p).ToArray()),
                    ["size"] = f.Content.Length
                }).ToArray());
            }
        }

        /// <summary>
        /// Issues an access token for a configured user (by id or email), as a finished sign-in would.
        /// </summary>
        public string IssueAccessToken(string user)
        {
            lock (gate)
            {
                string token = "ya29.stub-" + NewId();
                accessTokens[token] = FindUser(user)?["id"]?.ToString() ?? (string)users.First()["id"];
                return token;
            }
        }

        // ---- OAuth ----------------------------------------------------------------------------

        public async Task HandleOAuth(HttpContext ctx, string path)
        {
            switch (path)
            {
                case "auth":
                {
                    // The consent screen is skipped: the hinted (or first) user agrees at once.
                    var q = ctx.Request.Query;
                    string redirect = q["redirect_uri"];
                    if (string.IsNullOrEmpty(redirect))
                    {
                        await GoogleError(ctx, 400, "redirect_uri is required", "INVALID_ARGUMENT");
                        return;
                    }

                    string code;
                    lock (gate)
                    {
                        code = "4/stub-" + NewId();
                        codes[code] = (string)(FindUser(q["login_hint"]) ?? users.First())["id"];
                    }

                    string separator = redirect.Contains('?') ? "&" : "?";
                    ctx.Response.Redirect(redirect + separator + "code=" + Uri.EscapeDataString(code) + "&state=" + Uri.EscapeDataString(q["state"].ToString()) + "&scope=" + Uri.EscapeDataString(q["scope"].ToString()));
                    return;
                }
                case "token":
                    await Token(ctx);
                    return;
                case "userinfo":
                {
                    var user = await Authenticate(ctx);
                    if (user != null)
                    {
                        await Json.Reply(ctx, 200, new JsonObject
                        {
                            ["sub"] = (string)user["id"], ["email"] = (string)user["email"], ["email_verified"] = true,
                            ["given_name"] = (string)user["givenName"], ["family_name"] = (string)user["familyName"], ["name"] = FullName(user)
                        });
                    }
                    return;
                }
                default:
                    await Json.Status(ctx, 404);
                    return;
            }
        }

        private async Task Token(HttpContext ctx)
        {
            if (!HttpMethods.IsPost(ctx.Request.Method) || !ctx.Request.HasFormContentType)
            {
                await Json.Reply(ctx, 400, new JsonObject { ["error"] = "invalid_request" });
                return;
            }

            var form = await ctx.Request.ReadFormAsync();
            string grant = form["grant_type"];
            string userId = null;
            string refresh = null;
            lock (gate)
            {
                // No client_secret, redirect_uri or PKCE code_verifier is checked before the code
                // is swapped for tokens, while Google rejects a token request whose client or
                // redirect does not match the one the code was issued for.
                if (grant == "authorization_code" && codes.Remove(form["code"].ToString(), out userId))
                {
                    refresh = "1//stub-" + NewId();
                    refreshTokens[refresh] = userId;
                }
                else if (grant == "refresh_token")
                {
                    refreshTokens.TryGetValue(form["refresh_token"].ToString(), out userId);
                }
            }

            if (userId == null)
            {
                await Json.Reply(ctx, 400, new JsonObject { ["error"] = "invalid_grant", ["error_description"] = "Bad Request" });
                return;
            }

            string access = IssueAccessToken(userId);
            var user = FindUser(userId);
            string payload = Base64Url(new JsonObject
            {
                ["iss"] = "https://accounts.google.com", ["sub"] = userId, ["email"] = (string)user["email"], ["aud"] = form["client_id"].ToString(),
                ["iat"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), ["exp"] = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds()
            }.ToJsonString());
            // The reply claims the access token expires in 3599 seconds, but the token issued here
            // stays valid for as long as the process runs, whereas Google access tokens stop
            // working after about an hour; the id_token is also unsigned (alg none), where Google
            // signs it with RS256.
            var reply = new JsonObject
            {
                ["access_token"] = access,
                ["expires_in"] = 3599,
                ["scope"] = form["scope"].ToString() ?? "",
                ["token_type"] = "Bearer",
                ["id_token"] = Base64Url("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + payload + "."
            };
            if (refresh != null)
            {
                reply["refresh_token"] = refresh;
            }

            await Json.Reply(ctx, 200, reply);
        }

        // ---- Drive ----------------------------------------------------------------------------

        public async Task HandleDrive(HttpContext ctx, string path, bool upload)
        {
            var user = await Authenticate(ctx);
            if (user == null)
            {
                return;
            }

            string owner = (string)user["id"];
            string method = ctx.Request.Method;
            var segments = (path ?? "").Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (segments.Length == 0 || segments[0] != "files")
            {
                await GoogleError(ctx, 404, "Not Found", "NOT_FOUND");
                return;
            }

            string fileId = segments.Length > 1 ? segments[1] : null;
            if (upload)
            {
                await HandleUpload(ctx, owner, fileId);
                return;
            }

            if (fileId == null && HttpMethods.IsGet(method))
            {
                await ListFiles(ctx, owner);
                return;
            }

            if (fileId == null && HttpMethods.IsPost(method))
            {
                var created = Store(owner, null, Json.Parse(await Json.ReadBody(ctx)) as JsonObject ?? new JsonObject(), null);
                await Json.Reply(ctx, 200, FileResource(created, ctx.Request.Query["fields"]));
                return;
            }

            DriveFile file;
            lock (gate)
            {
                files.TryGetValue(fileId ?? "", out file);
            }

            if (file == null || file.Owner != owner)
            {
                await GoogleError(ctx, 404, "File not found: " + fileId + ".", "NOT_FOUND");
                return;
            }

            if (HttpMethods.IsDelete(method))
            {
                lock (gate)
                {
                    files.Remove(file.Id);
                }

                await Json.Status(ctx, 204);
                return;
            }

            if (HttpMethods.IsGet(method) && ctx.Request.Query["alt"] == "media")
            {
                await SendMedia(ctx, file);
                return;
            }

            if (HttpMethods.IsGet(method))
            {
                await Json.Reply(ctx, 200, FileResource(file, ctx.Request.Query["fields"]));
                return;
            }

            if (HttpMethods.IsPatch(method))
            {
                // Only name and mimeType from the body are applied; the addParents and
                // removeParents query parameters, which Drive uses to move a file between folders,
                // are ignored in this stub.
                Store(owner, file.Id, Json.Parse(await Json.ReadBody(ctx)) as JsonObject ?? new JsonObject(), null);
                await Json.Reply(ctx, 200, FileResource(file, ctx.Request.Query["fields"]));
                return;
            }

            await GoogleError(ctx, 405, "Method not allowed", "INVALID_ARGUMENT");
        }

        private async Task ListFiles(HttpContext ctx, string owner)
        {
            var spaces = (ctx.Request.Query["spaces"].ToString() ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            bool appData = spaces.Contains("appDataFolder");
            bool drive = spaces.Length == 0 || spaces.Contains("drive");
            var filter = Query(ctx.Request.Query["q"]);
            List<DriveFile> found;
            lock (gate)
            {
                // pageSize and pageToken are ignored, so every match comes back in one reply with
                // no nextPageToken, while Drive splits long results into pages; ordering is always
                // by creation time, whatever orderBy asks for.
                found = files.Values
                    .Where(f => f.Owner == owner)
                    .Where(f => f.Parents.Contains("appDataFolder") ? appData : drive)
                    .Where(filter)
                    .OrderBy(f => f.Created)
                    .ToList();
            }

            string fields = ctx.Request.Query["fields"];
            var match = fields == null ? null : Regex.Match(fields, @"files\(([^)]*)\)");
            string fileFields = match != null && match.Success ? match.Groups[1].Value : null;
            await Json.Reply(ctx, 200, new JsonObject
            {
                ["kind"] = "drive#fileList",
                ["incompleteSearch"] = false,
                ["files"] = new JsonArray(found.Select(f => (JsonNode)FileResource(f, fileFields)).ToArray())
            });
        }

        /// <summary>
        /// Resumable upload: POST (create) or PATCH (update) with the metadata opens a session whose
        /// URI is in Location; PUTs to it carry the bytes (Content-Range) and the last one answers
        /// with the file.
        /// </summary>
        private async Task HandleUpload(HttpContext ctx, string owner, string fileId)
        {
            string method = ctx.Request.Method;
            string uploadId = ctx.Request.Query["upload_id"];
            if (uploadId == null)
            {
                if (ctx.Request.Query["uploadType"] != "resumable" || !(HttpMethods.IsPost(method) || HttpMethods.IsPatch(method)))
                {
                    await GoogleError(ctx, 400, "Only uploadType=resumable is supported here", "INVALID_ARGUMENT");
                    return;
                }

                if (fileId != null && !OwnsFile(owner, fileId))
                {
                    await GoogleError(ctx, 404, "File not found: " + fileId + ".", "NOT_FOUND");
                    return;
                }

                string body = await Json.ReadBody(ctx);
                var session = new UploadSession { Owner = owner, FileId = fileId, Metadata = string.IsNullOrWhiteSpace(body) ? new JsonObject() : Json.Parse(body) as JsonObject };
                string id;
                lock (gate)
                {
                    id = "stub-upload-" + NewId();
                    uploads[id] = session;
                }

                string fields = ctx.Request.Query["fields"];
                ctx.Response.Headers.Location = Json.BaseUrl(ctx) + "/upload/drive/v3/files" + (fileId == null ? "" : "/" + fileId)
                    + "?uploadType=resumable&upload_id=" + id + (fields == null ? "" : "&fields=" + Uri.EscapeDataString(fields));
                ctx.Response.Headers["X-GUploader-UploadID"] = id;
                await Json.Status(ctx, 200);
                return;
            }

            UploadSession open;
            lock (gate)
            {
                uploads.TryGetValue(uploadId, out open);
            }

            if (open == null || open.Owner != owner || !HttpMethods.IsPut(method))
            {
                await GoogleError(ctx, 404, "Upload session not found", "NOT_FOUND");
                return;
            }

            byte[] chunk = await Json.ReadBytes(ctx);
            long? total = null;
            var range = Regex.Match(ctx.Request.Headers["Content-Range"].ToString(), @"bytes (\*|(\d+)-(\d+))/(\*|\d+)");
            if (range.Success)
            {
                if (range.Groups[2].Success && long.Parse(range.Groups[2].Value) != open.Received.Length)
                {
                    await GoogleError(ctx, 400, "Content-Range does not continue the upload", "INVALID_ARGUMENT");
                    return;
                }

                if (range.Groups[4].Value != "*")
                {
                    total = long.Parse(range.Groups[4].Value);
                }
            }
            else
            {
                total = open.Received.Length + chunk.Length;
            }

            open.Received.Write(chunk, 0, chunk.Length);
            if (total == null || open.Received.Length < total)
            {
                if (open.Received.Length > 0)
                {
                    ctx.Response.Headers["Range"] = "bytes=0-" + (open.Received.Length - 1);
                }

                await Json.Status(ctx, 308);
                return;
            }

            lock (gate)
            {
                uploads.Remove(uploadId);
            }

            var file = Store(owner, open.FileId, open.Metadata, open.Received.ToArray());
            await Json.Reply(ctx, 200, FileResource(file, ctx.Request.Query["fields"]));
        }

        private DriveFile Store(string owner, string fileId, JsonObject metadata, byte[] content)
        {
            lock (gate)
            {
                var now = DateTimeOffset.UtcNow;
                if (fileId == null || !files.TryGetValue(fileId, out var file))
                {
                    // A file created without a parents array keeps an empty parent list here,
                    // whereas Drive places such a file in the user's root folder and reports that
                    // folder as its parent.
                    file = new DriveFile { Id = "1stub" + NewId(), Owner = owner, Name = "Untitled", MimeType = "application/octet-stream", Created = now };
                    files[file.Id] = file;
                    if (metadata?["parents"] is JsonArray parents)
                    {
                        file.Parents = parents.Select(p => (string)p).ToList();
                    }
                }

                file.Name = (string)metadata?["name"] ?? file.Name;
                file.MimeType = (string)metadata?["mimeType"] ?? file.MimeType;
                file.Content = content ?? file.Content;
                file.Modified = now;
                return file;
            }
        }

        private static async Task SendMedia(HttpContext ctx, DriveFile file)
        {
            var range = Regex.Match(ctx.Request.Headers["Range"].ToString(), @"bytes=(\d+)-(\d*)");
            if (!range.Success)
            {
                await Json.Reply(ctx, 200, file.MimeType, file.Content);
                return;
            }

            long from = long.Parse(range.Groups[1].Value);
            long to = range.Groups[2].Value.Length > 0 ? Math.Min(long.Parse(range.Groups[2].Value), file.Content.Length - 1) : file.Content.Length - 1;
            if (from >= file.Content.Length)
            {
                ctx.Response.Headers["Content-Range"] = "bytes */" + file.Content.Length;
                await Json.Status(ctx, 416);
                return;
            }

            ctx.Response.Headers["Content-Range"] = $"bytes {from}-{to}/{file.Content.Length}";
            await Json.Reply(ctx, 206, file.MimeType, file.Content[(int)from..(int)(to + 1)]);
        }

        private static JsonObject FileResource(DriveFile file, string fields)
        {
            var all = new JsonObject
            {
                ["kind"] = "drive#file",
                ["id"] = file.Id,
                ["name"] = file.Name,
                ["mimeType"] = file.MimeType,
                ["parents"] = new JsonArray(file.Parents.Select(p => (JsonNode)p).ToArray()),
                ["size"] = file.Content.Length.ToString(),
                ["createdTime"] = file.Created.ToString("o"),
                ["modifiedTime"] = file.Modified.ToString("o")
            };
            var wanted = string.IsNullOrEmpty(fields) ? new[] { "kind", "id", "name", "mimeType" } : fields == "*" ? null : fields.Split(',', StringSplitOptions.TrimEntries);
            if (wanted == null)
            {
                return all;
            }

            var result = new JsonObject();
            foreach (var name in wanted.Where(all.ContainsKey))
            {
                result[name] = all[name].DeepClone();
            }

            return result;
        }

        /// <summary>
        /// The q clauses the game uses, joined by "and": name = 'x', name contains 'x' (matched where
        /// a word of the name starts), mimeType = 'x', 'p' in parents, trashed = false.
        /// </summary>
        private static Func<DriveFile, bool> Query(string q)
        {
            if (string.IsNullOrWhiteSpace(q))
            {
                return _ => true;
            }

            var tests = new List<Func<DriveFile, bool>>();
            foreach (var clause in Regex.Split(q, @"\s+and\s+", RegexOptions.IgnoreCase))
            {
                Match m;
                if ((m = Regex.Match(clause, @"^\s*name\s*=\s*'((?:[^'\\]|\\.)*)'\s*$")).Success)
                {
                    string name = Unescape(m.Groups[1].Value);
                    tests.Add(f => f.Name == name);
                }
                else if ((m = Regex.Match(clause, @"^\s*name\s+contains\s+'((?:[^'\\]|\\.)*)'\s*$")).Success)
                {
                    string part = Unescape(m.Groups[1].Value);
                    tests.Add(f => WordStarts(f.Name, part));
                }
                else if ((m = Regex.Match(clause, @"^\s*mimeType\s*=\s*'((?:[^'\\]|\\.)*)'\s*$")).Success)
                {
                    string type = Unescape(m.Groups[1].Value);
                    tests.Add(f => f.MimeType == type);
                }
                else if ((m = Regex.Match(clause, @"^\s*'((?:[^'\\]|\\.)*)'\s+in\s+parents\s*$")).Success)
                {
                    string parent = Unescape(m.Groups[1].Value);
                    tests.Add(f => f.Parents.Contains(parent));
                }
                else if (!Regex.IsMatch(clause, @"^\s*trashed\s*=\s*false\s*$"))
                {
                    throw new BadHttpRequestException("Invalid Value: q");
                }
            }

            return f => tests.All(t => t(f));
        }

        private static bool WordStarts(string name, string part)
        {
            for (int at = name.IndexOf(part, StringComparison.OrdinalIgnoreCase); at >= 0; at = name.IndexOf(part, at + 1, StringComparison.OrdinalIgnoreCase))
            {
                if (at == 0 || !char.IsLetterOrDigit(name[at - 1]))
                {
                    return true;
                }
            }

            return false;
        }

        private static string Unescape(string text)
        {
            return Regex.Replace(text, @"\\(.)", "$1");
        }

        private bool OwnsFile(string owner, string fileId)
        {
            lock (gate)
            {
                return files.TryGetValue(fileId, out var file) && file.Owner == owner;
            }
        }

        // ---- Classroom ------------------------------------------------------------------------

        public async Task HandleClassroom(HttpContext ctx, string path)
        {
            var user = await Authenticate(ctx);
            if (user == null)
            {
                return;
            }

            string me = (string)user["id"];
            var s = (path ?? "").Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
            string method = ctx.Request.Method;
            var q = ctx.Request.Query;

            if (s.Length == 2 && s[0] == "userProfiles" && HttpMethods.IsGet(method))
            {
                var profileUser = s[1] == "me" ? user : FindUser(s[1]);
                if (profileUser == null)
                {
                    await GoogleError(ctx, 404, "Requested entity was not found.", "NOT_FOUND");
                    return;
                }

                await Json.Reply(ctx, 200, Profile(profileUser));
                return;
            }

            if (s.Length == 1 && s[0] == "courses" && HttpMethods.IsGet(method))
            {
                string teacher = ResolveUserId(q["teacherId"], me);
                string student = ResolveUserId(q["studentId"], me);
                var list = courses
                    .Where(c => IsTeacher(c, me) || IsStudent(c, me))
                    .Where(c => teacher == null || IsTeacher(c, teacher))
                    .Where(c => student == null || IsStudent(c, student))
                    .Select(Course).ToArray();
                await Json.Reply(ctx, 200, list.Length == 0 ? new JsonObject() : new JsonObject { ["courses"] = new JsonArray(list) });
                return;
            }

            var course = s.Length >= 2 && s[0] == "courses" ? courses.FirstOrDefault(c => (string)c["id"] == s[1]) : null;
            if (course == null || !(IsTeacher(course, me) || IsStudent(course, me)))
            {
                await GoogleError(ctx, 404, "Requested entity was not found.", "NOT_FOUND");
                return;
            }

            string courseId = (string)course["id"];
            if (s.Length == 3 && s[2] == "students" && HttpMethods.IsGet(method))
            {
                var students = Ids(course, "studentIds").Select(id => (JsonNode)new JsonObject
                {
                    ["courseId"] = courseId, ["userId"] = id, ["profile"] = Profile(FindUser(id) ?? new JsonObject { ["id"] = id })
                }).ToArray();
                await Json.Reply(ctx, 200, students.Length == 0 ? new JsonObject() : new JsonObject { ["students"] = new JsonArray(students) });
                return;
            }

            if (s.Length == 3 && s[2] == "courseWork")
            {
                if (HttpMethods.IsGet(method))
                {
                    JsonNode[] work;
                    lock (gate)
                    {
                        // Every state, DRAFT included, is returned to teachers and students alike,
                        // while Classroom returns only PUBLISHED work when courseWorkStates is not
                        // given and withholds drafts from students.
                        work = courseWork.Where(w => (string)w["courseId"] == courseId).Select(w => w.DeepClone()).ToArray();
                    }

                    await Json.Reply(ctx, 200, work.Length == 0 ? new JsonObject() : new JsonObject { ["courseWork"] = new JsonArray(work) });
                    return;
                }

                if (HttpMethods.IsPost(method))
                {
                    if (!IsTeacher(course, me))
                    {
                        await GoogleError(ctx, 403, "The caller does not have permission", "PERMISSION_DENIED");
                        return;
                    }

                    var created = Json.Parse(await Json.ReadBody(ctx)) as JsonObject;
                    if (created == null || created["title"] == null || created["workType"] == null)
                    {
                        await GoogleError(ctx, 400, "title and workType are required", "INVALID_ARGUMENT");
                        return;
                    }

                    lock (gate)
                    {
                        var now = DateTimeOffset.UtcNow.ToString("o");
                        created["id"] = NewId();
                        created["courseId"] = courseId;
                        created["creatorUserId"] = me;
                        created["creationTime"] = now;
                        created["updateTime"] = now;
                        created["state"] ??= "DRAFT";
                        courseWork.Add(created);
                        foreach (var studentId in Ids(course, "studentIds"))
                        {
                            submissions.Add(new JsonObject
                            {
                                ["courseId"] = courseId, ["courseWorkId"] = (string)created["id"], ["id"] = "Cg" + NewId(), ["userId"] = studentId,
                                ["creationTime"] = now, ["updateTime"] = now, ["state"] = "CREATED", ["courseWorkType"] = (string)created["workType"]
                            });
                        }
                    }

                    await Json.Reply(ctx, 200, created.DeepClone());
                    return;
                }
            }

            var work1 = s.Length >= 4 && s[2] == "courseWork" ? FindCourseWork(courseId, s[3]) : null;
            if (work1 == null)
            {
                await GoogleError(ctx, 404, "Requested entity was not found.", "NOT_FOUND");
                return;
            }

            if (s.Length == 4 && HttpMethods.IsPatch(method))
            {
                if (!IsTeacher(course, me))
                {
                    await GoogleError(ctx, 403, "The caller does not have permission", "PERMISSION_DENIED");
                    return;
                }

                var patch = Json.Parse(await Json.ReadBody(ctx)) as JsonObject ?? new JsonObject();
                string mask = q["updateMask"];
                if (string.IsNullOrEmpty(mask))
                {
                    await GoogleError(ctx, 400, "updateMask: Update mask is required", "INVALID_ARGUMENT");
                    return;
                }

                lock (gate)
                {
                    foreach (var field in mask.Split(',', StringSplitOptions.TrimEntries))
                    {
                        // Any field named in updateMask is written, id and courseId included, and
                        // a field missing from the body is set to null; Classroom accepts only a
                        // fixed set of patchable courseWork fields and rejects a mask that names
                        // others.
                        work1[field] = patch[field]?.DeepClone();
                    }

                    work1["updateTime"] = DateTimeOffset.UtcNow.ToString("o");
                }

                await Json.Reply(ctx, 200, work1.DeepClone());
                return;
            }

            if (s.Length == 5 && s[4] == "studentSubmissions" && HttpMethods.IsGet(method))
            {
                bool teacher = IsTeacher(course, me);
                JsonNode[] found;
                lock (gate)
                {
                    found = submissions
                        .Where(x => (string)x["courseId"] == courseId && (string)x["courseWorkId"] == (string)work1["id"])
                        .Where(x => teacher || (string)x["userId"] == me)
                        .Select(x => x.DeepClone()).ToArray();
                }

                await Json.Reply(ctx, 200, found.Length == 0 ? new JsonObject() : new JsonObject { ["studentSubmissions"] = new JsonArray(found) });
                return;
            }

            await GoogleError(ctx, 404, "Requested entity was not found.", "NOT_FOUND");
        }

        private JsonObject FindCourseWork(string courseId, string id)
        {
            lock (gate)
            {
                return courseWork.FirstOrDefault(w => (string)w["courseId"] == courseId && (string)w["id"] == id);
            }
        }

        private string ResolveUserId(string value, string me)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            return value == "me" ? me : (string)FindUser(value)?["id"] ?? value;
        }

        private static bool IsTeacher(JsonObject course, string userId) => Ids(course, "teacherIds").Contains(userId) || (string)course["ownerId"] == userId;

        private static bool IsStudent(JsonObject course, string userId) => Ids(course, "studentIds").Contains(userId);

        private static List<string> Ids(JsonObject course, string name) => course[name]?.AsArray().Select(n => (string)n).ToList() ?? new List<string>();

        private static JsonNode Course(JsonObject course)
        {
            var result = new JsonObject { ["courseState"] = "ACTIVE" };
            foreach (var (name, value) in course.Where(p => p.Key != "teacherIds" && p.Key != "studentIds"))
            {
                result[name] = value?.DeepClone();
            }

            return result;
        }

        private static JsonObject Profile(JsonObject user)
        {
            return new JsonObject
            {
                ["id"] = (string)user["id"],
                ["name"] = new JsonObject { ["givenName"] = (string)user["givenName"], ["familyName"] = (string)user["familyName"], ["fullName"] = FullName(user) },
                ["emailAddress"] = (string)user["email"],
                ["verifiedTeacher"] = (bool?)user["verifiedTeacher"] ?? false
            };
        }

        // ---- shared ---------------------------------------------------------------------------

        private async Task<JsonObject> Authenticate(HttpContext ctx)
        {
            string header = ctx.Request.Headers.Authorization;
            string token = header != null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Trim() : ctx.Request.Query["access_token"].ToString();
            if (string.IsNullOrEmpty(token))
            {
                await GoogleError(ctx, 401, "Request is missing required authentication credential. Expected OAuth 2 access token, login cookie or other valid authentication credential.", "UNAUTHENTICATED");
                return null;
            }

            lock (gate)
            {
                // An unknown or expired token is treated as the first configured user instead of
                // being refused, whereas Google answers such a request with 401 UNAUTHENTICATED.
                return accessTokens.TryGetValue(token, out var id) ? FindUser(id) : users.FirstOrDefault();
            }
        }

        private JsonObject FindUser(string idOrEmail)
        {
            return string.IsNullOrEmpty(idOrEmail) ? null : users.FirstOrDefault(u => (string)u["id"] == idOrEmail || (string)u["email"] == idOrEmail);
        }

        private static string FullName(JsonObject user) => ((string)user["givenName"] + " " + (string)user["familyName"]).Trim();

        private string NewId() => (++nextId).ToString() + Random.Shared.Next(100000, 999999);

        private static string Base64Url(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        private static Task GoogleError(HttpContext ctx, int code, string message, string status)
        {
            return Json.Reply(ctx, code, new JsonObject
            {
                ["error"] = new JsonObject
                {
                    ["code"] = code,
                    ["message"] = message,
                    ["errors"] = new JsonArray(new JsonObject { ["message"] = message, ["domain"] = "global", ["reason"] = status.ToLowerInvariant() }),
                    ["status"] = status
                }
            });
        }
    }
}
