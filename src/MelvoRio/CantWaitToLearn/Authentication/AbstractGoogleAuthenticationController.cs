using Cdm.Authentication.Clients;
using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn.BuildPipeline;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Authentication
{
    /// <summary>
    /// Signs the user in with Google and hands back the tokens; the client id, secret and
    /// redirect come from the feature flags.
    /// </summary>
    public abstract class AbstractGoogleAuthenticationController
    {
        /// <summary>
        /// Read and write the signed-in user's Classroom data and the app's own Drive space.
        /// </summary>
        private const string Scopes = "openid email profile"
            + " https://www.googleapis.com/auth/classroom.profile.emails"
            + " https://www.googleapis.com/auth/classroom.courses.readonly"
            + " https://www.googleapis.com/auth/classroom.rosters.readonly"
            + " https://www.googleapis.com/auth/classroom.coursework.students"
            + " https://www.googleapis.com/auth/classroom.coursework.me"
            + " https://www.googleapis.com/auth/drive.appdata";

        [Inject]
        protected FeatureFlags featureFlags;

        public abstract UniTask<OAuthTokenData> Authenticate();

        /// <summary>
        /// With a Google API base address set, sign-in goes to that host instead of Google's.
        /// </summary>
        internal static AuthorizationCodeFlow CreateAuthorizationCodeFlow(FeatureFlags featureFlags)
        {
            var flow = new GoogleAuth(new AuthorizationCodeFlow.Configuration
            {
                clientId = featureFlags.GoogleOauthClientId,
                clientSecret = featureFlags.GoogleOauthClientSecret,
                redirectUri = featureFlags.GoogleOauthRedirectUri,
                scope = Scopes
            });
            if (!string.IsNullOrEmpty(featureFlags.GoogleApiBaseUrl))
            {
                flow.authorizationUrl = featureFlags.GoogleApiBaseUrl + "google/auth";
                flow.accessTokenUrl = featureFlags.GoogleApiBaseUrl + "google/token";
            }
            return flow;
        }
    }
}
