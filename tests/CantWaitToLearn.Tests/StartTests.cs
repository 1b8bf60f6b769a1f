using System.IO;
using MelvoRio.CantWaitToLearn.App;
using UnityEngine;
using Xunit;

namespace CantWaitToLearn.Tests
{
    public class StartTests : GameTest
    {
        [Fact]
        public void FirstRunGoesFromSplashThroughStartupToChooseContext()
        {
            LoadScene(SceneHelper.Splash);

            Assert.True(RunUntil(() => IsLoaded(SceneHelper.ChooseContext), 3000));
            // Start-up fetched the localization and the demo packages from the server into the content cache.
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "localization", "app-localization.csv")));
            Assert.True(Directory.Exists(Path.Combine(Application.persistentDataPath, "ua-uk-math", "content")));
            Assert.Empty(LoggedExceptions);
        }
    }
}
