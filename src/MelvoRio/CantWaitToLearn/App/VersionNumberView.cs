/*
 * On start, fills a text field with a short version label: app version, then the build number from
 * BuildVersionService, then the first letter of the stage name and of Demo or Release.
 */
using UnityEngine;
using TMPro;
using Syvovo.Version;
using Syvovo.Stage;
using Syvovo.Demo;
using MelvoRio.CantWaitToLearn.BuildVersion;

namespace MelvoRio.CantWaitToLearn.App
{
	public class VersionNumberView : MonoBehaviour
	{
		[SerializeField] protected TextMeshProUGUI versionText;

		protected void Start()
		{
			versionText.text = CreateVersionString();
		}

		public string CreateVersionString()
		{
			var appVersion = AppVersion.GetAppVersion().GetVersionString(false);
			var stageAsString = AppStage.GetAppStage().Stage.ToString();
			var demoAsString = DemoMode.GetDemoMode().IsDemo ? "Demo" : "Release";
			int buildVersionNumber = new BuildVersionService().GetBuildVersionNumber();

			// For example, a stage whose name starts with S in a release build makes the label end
			// in SR.
			return string.Format("{0}.{1}.{2}{3}", appVersion,
												   buildVersionNumber,
												   stageAsString[0],
												   demoAsString[0]); 
		}
	}
}
