/*
 * Drives the choose-context screen: Home opens ContextInformation and stores ClassroomMode 0,
 * while School opens ClassroomLogin and stores 1.
 */
using MelvoRio.CantWaitToLearn.ChooseContext;
using MelvoRio.CantWaitToLearn.User.Providers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CantWaitToLearn.Tests
{
    /// <summary>B1 choose context.</summary>
    public class HomeFlowTests : GameTest
    {
        /// <summary>
        /// Finds the named child of the resolved view and invokes its button's click directly,
        /// without the pointer events the base Tap sends.
        /// </summary>
        private static void Tap(string button) =>
            SceneContainer("ChooseContext").Resolve<ChooseContextView>().transform.Find(button).GetComponent<Button>().onClick.Invoke();

        [Fact]
        public void HomeLeadsToContextInformationOnFirstUseAndSchoolToClassroomLogin()
        {
            // Start-up loads the users before the start screen.
            Await(Project.Resolve<IUserDataProvider>().Initialize());
            LoadScene("ChooseContext");
            Tap("HomeButton");
            Assert.True(RunUntil(() => IsLoaded("ContextInformation")));
            // The -1 default makes an unset key fail the check instead of reading as 0.
            Assert.Equal(0, PlayerPrefs.GetInt("ClassroomMode", -1));

            LoadScene("ChooseContext");
            Tap("SchoolButton");
            Assert.True(RunUntil(() => IsLoaded("ClassroomLogin")));
            Assert.Equal(1, PlayerPrefs.GetInt("ClassroomMode", -1));
        }
    }
}
