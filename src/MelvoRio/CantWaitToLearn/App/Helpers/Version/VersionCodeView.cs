/*
 * On start, fills a text field with a long version label: app version, a fixed build number 0,
 * stage name, Demo or Release, and a git revision in parentheses.
 */
using UnityEngine;
using Syvovo.Version;
using TMPro;
using Syvovo.Demo;
using Syvovo.Stage;

namespace MelvoRio.CantWaitToLearn.App.Helpers.Version
{
	public class VersionCodeView : MonoBehaviour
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
			var buildVersionNumber = "0";
			var versionHash = GetVersionHash();

			return $"{appVersion}.{buildVersionNumber}.{stageAsString}-{demoAsString} ({versionHash})";
		}

		public static string GetVersionHash()
		{
			// A missing resource or a non-text asset gives null, so the label then shows the
			// fallback text.
			TextAsset resource = Resources.Load("GitHash")  as TextAsset;
			return resource?.text ?? "unknown git revision";
		}
	}
}
