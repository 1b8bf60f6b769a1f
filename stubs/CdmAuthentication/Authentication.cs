// Stand-in for Cdm.Authentication (OAuth2 sign-in: .Clients, .Browser): sign-in is not rebuilt; the browser step yields a code and the token endpoint is asked with a plain HTTP POST.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Cdm.Authentication.Browser;
using Cdm.Authentication.Clients;
using Newtonsoft.Json;

namespace Cdm.Authentication.Clients
{
    public class AccessTokenResponse
    {
        [JsonProperty("access_token")] public string accessToken;
        [JsonProperty("token_type")] public string tokenType;
        [JsonProperty("expires_in")] public long? expiresIn;
        [JsonProperty("refresh_token")] public string refreshToken;
        [JsonProperty("scope")] public string scope;
        [JsonProperty("issued_at")] public DateTime issuedAt = DateTime.UtcNow;

        public DateTime? expiresAt => expiresIn == null ? (DateTime?)null : issuedAt.AddSeconds(expiresIn.Value);

        public bool IsNullOrExpired()
        {
            return string.IsNullOrEmpty(accessToken) || (expiresAt != null && DateTime.UtcNow >= expiresAt.Value);
        }
    }

    public class AuthorizationCodeFlow
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public class Configuration
        {
            public string clientId;
            public string clientSecret;
            public string redirectUri;
            public string scope;
        }

        public AuthorizationCodeFlow(Configuration configuration, string authorizationUrl, string accessTokenUrl)
        {
            this.configuration = configuration;
            this.authorizationUrl = authorizationUrl;
            this.accessTokenUrl = accessTokenUrl;
        }

        public Configuration configuration { get; }
        public string authorizationUrl { get; set; }
        public string accessTokenUrl { get; set; }

        public string GetAuthorizationUrl()
        {
            return authorizationUrl
                + "?response_type=code&client_id=" + Uri.EscapeDataString(configuration.clientId ?? "")
                + "&redirect_uri=" + Uri.EscapeDataString(configuration.redirectUri ?? "")
                + "&scope=" + Uri.EscapeDataString(configuration.scope ?? "");
        }

        public Task<AccessTokenResponse> ExchangeCodeForAccessTokenAsync(string code, CancellationToken cancellationToken = default)
        {
            return PostAsync(new Dictionary<string, string>
            {
                ["grant_type"] = "authorization_code",
                ["code"] = code,
                ["redirect_uri"] = configuration.redirectUri
            }, cancellationToken);
        }

        /// <summary>A reply without a refresh token keeps the one sent, as token endpoints usually do.</summary>
        public async Task<AccessTokenResponse> RefreshTokenAsync(string refreshToken, CancellationToken cancellationToken = default)
        {
            AccessTokenResponse response = await PostAsync(new Dictionary<string, string>
            {
                ["grant_type"] = "refresh_token",
                ["refresh_token"] = refreshToken
            }, cancellationToken);
            response.refreshToken ??= refreshToken;
            return response;
        }

        private async Task<AccessTokenResponse> PostAsync(Dictionary<string, string> form, CancellationToken cancellationToken)
        {
            form["client_id"] = configuration.clientId;
            if (configuration.clientSecret != null)
            {
                form["client_secret"] = configuration.clientSecret;
            }
            var fields = new List<KeyValuePair<string, string>>();
            foreach (KeyValuePair<string, string> field in form)
            {
                if (field.Value != null)
                {
                    fields.Add(field);
                }
            }

            using HttpResponseMessage reply = await client.PostAsync(accessTokenUrl, new FormUrlEncodedContent(fields), cancellationToken);
            string text = await reply.Content.ReadAsStringAsync(cancellationToken);
            if (!reply.IsSuccessStatusCode)
            {
                throw new AuthenticationException($"Token request failed: {(int)reply.StatusCode} {text}");
            }
            AccessTokenResponse response = JsonConvert.DeserializeObject<AccessTokenResponse>(text);
            response.issuedAt = DateTime.UtcNow;
            return response;
        }
    }

    public class GoogleAuth : AuthorizationCodeFlow
    {
        public GoogleAuth(Configuration configuration)
            : base(configuration, "https://accounts.google.com/o/oauth2/v2/auth", "https://oauth2.googleapis.com/token")
        {
        }
    }
}

namespace Cdm.Authentication.Browser
{
    public enum BrowserStatus
    {
        Success,
        UserCanceled,
        UnknownError
    }

    public class BrowserResult
    {
        public BrowserResult(BrowserStatus status, string redirectUrl)
        {
            this.status = status;
            this.redirectUrl = redirectUrl;
        }

        public BrowserStatus status { get; }
        public string redirectUrl { get; }
    }

    public interface IBrowser
    {
        Task<BrowserResult> StartAsync(string loginUrl, string redirectUrl, CancellationToken cancellationToken = default);
    }

    /// <summary>No browser exists headless: the user is taken as signed in and the redirect carries <see cref="Code"/>.</summary>
    public class StandaloneBrowser : IBrowser
    {
        public static string Code { get; set; } = "stand-in-authorization-code";

        /// <summary>
        /// loginUrl and cancellationToken are ignored and the result is ready at once; Cdm's
        /// StandaloneBrowser opens the system browser and waits on a local listener for the
        /// redirect.
        /// </summary>
        public Task<BrowserResult> StartAsync(string loginUrl, string redirectUrl, CancellationToken cancellationToken = default)
        {
            string separator = redirectUrl.Contains("?") ? "&" : "?";
            return Task.FromResult(new BrowserResult(BrowserStatus.Success, redirectUrl + separator + "code=" + Uri.EscapeDataString(Code)));
        }
    }
}

namespace Cdm.Authentication
{
    public class AuthenticationException : Exception
    {
        public AuthenticationException(string message) : base(message)
        {
        }
    }

    /// <summary>Browser step for the code, then the code is exchanged for tokens at the token endpoint.</summary>
    public class AuthenticationSession : IDisposable
    {
        private readonly AuthorizationCodeFlow client;
        private readonly IBrowser browser;

        public AuthenticationSession(AuthorizationCodeFlow client, IBrowser browser)
        {
            this.client = client;
            this.browser = browser;
        }

        public async Task<AccessTokenResponse> AuthenticateAsync(CancellationToken cancellationToken = default)
        {
            BrowserResult result = await browser.StartAsync(client.GetAuthorizationUrl(), client.configuration.redirectUri, cancellationToken);
            if (result.status != BrowserStatus.Success)
            {
                throw new AuthenticationException("Sign-in was not completed: " + result.status);
            }
            string code = null;
            int queryStart = result.redirectUrl.IndexOf('?');
            if (queryStart >= 0)
            {
                foreach (string pair in result.redirectUrl.Substring(queryStart + 1).Split('&'))
                {
                    string[] parts = pair.Split('=', 2);
                    if (parts[0] == "code" && parts.Length == 2)
                    {
                        code = Uri.UnescapeDataString(parts[1]);
                    }
                }
            }
            if (code == null)
            {
                throw new AuthenticationException("The sign-in redirect carried no authorization code");
            }
            return await client.ExchangeCodeForAccessTokenAsync(code, cancellationToken);
        }

        public Task<AccessTokenResponse> RefreshTokenAsync(string refreshToken, CancellationToken cancellationToken = default)
        {
            return client.RefreshTokenAsync(refreshToken, cancellationToken);
        }

        public void Dispose()
        {
        }
    }
}
