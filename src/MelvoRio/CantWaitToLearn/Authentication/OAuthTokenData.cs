using System;
using Cdm.Authentication.Clients;

namespace MelvoRio.CantWaitToLearn.Authentication
{
    /// <summary>
    /// The tokens of one Google sign-in. ExpiresAt is in UTC; the refresh token is kept so the
    /// access token can be renewed without signing in again.
    /// </summary>
    public class OAuthTokenData
    {
        public string AccessToken { get; }
        public string RefreshToken { get; }
        public DateTime ExpiresAt { get; }

        public OAuthTokenData(AccessTokenResponse response)
        {
            AccessToken = response.accessToken;
            RefreshToken = response.refreshToken;
            // A reply without a lifetime never counts as due for a refresh.
            ExpiresAt = response.expiresAt ?? DateTime.MaxValue;
        }
    }
}
