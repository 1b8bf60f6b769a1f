using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn.BuildPipeline;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Authentication
{
    /// <summary>
    /// Trades the refresh token of a sign-in for a new access token at the token endpoint.
    /// </summary>
    public class AccessTokenRefresher
    {
        [Inject]
        protected FeatureFlags featureFlags;

        public async UniTask<OAuthTokenData> RefreshAccessToken(OAuthTokenData tokenData)
        {
            var flow = AbstractGoogleAuthenticationController.CreateAuthorizationCodeFlow(featureFlags);
            return new OAuthTokenData(await flow.RefreshTokenAsync(tokenData.RefreshToken));
        }
    }
}
