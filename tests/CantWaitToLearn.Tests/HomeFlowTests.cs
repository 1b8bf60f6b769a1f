using MelvoRio.CantWaitToLearn.ChooseContext;
using UnityEngine;
using Xunit;

namespace CantWaitToLearn.Tests
{
    /// <summary>B1 choose context.</summary>
    public class HomeFlowTests : GameTest
    {
        [Fact]
        public void HomeLeadsToContextInformationOnFirstUseAndSchoolToClassroomLogin()
        {
            LoadScene("ChooseContext");
            SceneContainer("ChooseContext").Resolve<ChooseContextView>().NonSchoolButtonPressed();
            Assert.True(RunUntil(() => IsLoaded("ContextInformation")));
            Assert.Equal(0, PlayerPrefs.GetInt("ClassroomMode", -1));

            LoadScene("ChooseContext");
            SceneContainer("ChooseContext").Resolve<ChooseContextView>().SchoolButtonPressed();
            Assert.True(RunUntil(() => IsLoaded("ClassroomLogin")));
            Assert.Equal(1, PlayerPrefs.GetInt("ClassroomMode", -1));
        }
    }
}
