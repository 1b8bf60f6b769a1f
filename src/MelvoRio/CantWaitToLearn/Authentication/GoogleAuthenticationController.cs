using Cdm.Authentication;
using Cdm.Authentication.Browser;
using Cysharp.Threading.Tasks;

namespace MelvoRio.CantWaitToLearn.Authentication
{
    /// <summary>
    /// Signs in through the system browser, which returns to the redirect address with the
    /// authorization code; the code is then exchanged for the tokens.
    /// </summary>
    public class GoogleAuthenticationController : AbstractGoogleAuthenticationController
    {
        public override async UniTask<OAuthTokenData> Authenticate()
        {
            using (var session = new AuthenticationSession(CreateAuthorizationCodeFlow(featureFlags), new StandaloneBrowser()))
            {
                return new OAuthTokenData(await session.AuthenticateAsync());
            }
        }
    }
}
