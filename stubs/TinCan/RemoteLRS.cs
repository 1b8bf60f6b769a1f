// Stand-in for TinCan (RemoteLRS, TinCan.Documents, TinCan.LRSResponses): an xAPI 1.0.3 REST client sending real, synchronous HTTP with basic auth.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json.Linq;
using TinCan.Documents;
using TinCan.LRSResponses;

namespace TinCan.LRSResponses
{
    public class LRSResponse
    {
        public bool success;
        public Exception httpException;
        public string errMsg;
    }

    public class StatementLRSResponse : LRSResponse
    {
        public Statement content;
    }
}

namespace TinCan.Documents
{
    public abstract class Document
    {
        public string id;
        public string etag;
        public DateTime? timestamp;
        public string contentType;
        public byte[] content;
    }

    public class StateDocument : Document
    {
        public Agent agent;
        public Activity activity;
        public Guid? registration;
    }

    public class AgentProfileDocument : Document
    {
        public Agent agent;
    }
}

namespace TinCan
{
    /// <summary>
    /// Only saving is offered here: statements, state documents and agent profiles. The library's
    /// RemoteLRS can also retrieve, query and void statements, and can retrieve and delete
    /// documents.
    /// </summary>
    public class RemoteLRS
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public Uri endpoint;
        public string auth;
        /// <summary>
        /// This is a plain string here. The library types this field as TCAPIVersion.
        /// </summary>
        public string version = "1.0.3";

        public RemoteLRS(string endpoint, string username, string password)
        {
            this.endpoint = new Uri(endpoint);
            if (username != null)
            {
                auth = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
            }
        }

        /// <summary>PUT statements?statementId= when the statement has an id, else POST statements (the id the LRS gives is set on it).</summary>
        public StatementLRSResponse SaveStatement(Statement statement)
        {
            var response = new StatementLRSResponse();
            byte[] body = Encoding.UTF8.GetBytes(statement.ToJSON());
            HttpMethod method = statement.id == null ? HttpMethod.Post : HttpMethod.Put;
            var query = new Dictionary<string, string>();
            if (statement.id != null)
            {
                query["statementId"] = statement.id.Value.ToString();
            }

            string reply = Send(response, method, "statements", query, body, "application/json", null);
            if (response.success)
            {
                if (statement.id == null && !string.IsNullOrEmpty(reply))
                {
                    statement.id = Guid.Parse(JArray.Parse(reply)[0].Value<string>());
                }
                response.content = statement;
            }
            return response;
        }

        public LRSResponse SaveState(StateDocument state)
        {
            var query = new Dictionary<string, string>
            {
                ["stateId"] = state.id,
                ["activityId"] = state.activity?.id,
                ["agent"] = state.agent?.ToJSON()
            };
            if (state.registration != null)
            {
                query["registration"] = state.registration.Value.ToString();
            }
            var response = new LRSResponse();
            Send(response, HttpMethod.Put, "activities/state", query, state.content, state.contentType, state.etag);
            return response;
        }

        public LRSResponse SaveAgentProfile(AgentProfileDocument profile)
        {
            var query = new Dictionary<string, string>
            {
                ["profileId"] = profile.id,
                ["agent"] = profile.agent?.ToJSON()
            };
            var response = new LRSResponse();
            Send(response, HttpMethod.Put, "agents/profile", query, profile.content, profile.contentType, profile.etag);
            return response;
        }

        private string Send(LRSResponse response, HttpMethod method, string resource, Dictionary<string, string> query, byte[] body, string contentType, string etag)
        {
            try
            {
                string baseAddress = endpoint.ToString();
                baseAddress = baseAddress.EndsWith("/") ? baseAddress : baseAddress + "/";
                var url = new StringBuilder(baseAddress).Append(resource);
                char separator = '?';
                foreach (KeyValuePair<string, string> parameter in query)
                {
                    if (parameter.Value == null)
                    {
                        continue;
                    }
                    url.Append(separator).Append(parameter.Key).Append('=').Append(Uri.EscapeDataString(parameter.Value));
                    separator = '&';
                }

                using var message = new HttpRequestMessage(method, url.ToString());
                message.Headers.Add("X-Experience-API-Version", version);
                if (auth != null)
                {
                    message.Headers.TryAddWithoutValidation("Authorization", auth);
                }
                if (etag != null)
                {
                    message.Headers.TryAddWithoutValidation("If-Match", etag);
                }
                message.Content = new ByteArrayContent(body ?? Array.Empty<byte>());
                message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType ?? "application/octet-stream");

                using HttpResponseMessage reply = client.Send(message);
                string text = reply.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.success = reply.IsSuccessStatusCode;
                if (!response.success)
                {
                    response.errMsg = string.IsNullOrEmpty(text) ? $"{(int)reply.StatusCode} {reply.ReasonPhrase}" : text;
                }
                return text;
            }
            catch (Exception e)
            {
                response.success = false;
                response.httpException = e;
                response.errMsg = e.Message;
                return null;
            }
        }
    }
}
