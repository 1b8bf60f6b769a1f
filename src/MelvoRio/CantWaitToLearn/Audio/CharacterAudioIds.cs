/*
 * Supplies the string audio references for character voice lines. Fixed keys and the game guide
 * key are built here. Character introductions and MAU intros come from UpgradeInfoProvider and are
 * compared with the name the interpolated format would give. A mismatch is logged as an error.
 */
using UnityEngine;
using Zenject;
using MelvoRio.CantWaitToLearn.Upgrades;

namespace MelvoRio.CantWaitToLearn.Audio
{
	public class CharacterAudioIds
	{
		[Inject]
		private UpgradeInfoProvider upgradeInfoProvider;

		public static string AssessmentIntro = "character-assessment-intro";

		public static string AssessmentFailed = "character-assessment-failed";

        public static string PracticeSucceeded = "character-practice-succeeded";

        /// <summary>
        /// For example, gradeIndex 2 gives "character-gameguide-g2".
        /// </summary>
        public static string GetGameGuide(int gradeIndex)
		{
			return $"character-gameguide-g{gradeIndex}";
		}

		/// <summary>
		/// Grade 1, character 3 expects "character-introduction-g1-c3" and queries the provider
		/// with index 2. The provider's value is returned even when it differs or is null.
		/// </summary>
		public string GetIntroCharacter(int gradeNumber, int characterNumber)
		{
            string debugStr = $"character-introduction-g{gradeNumber}-c{characterNumber}";
            string sound = upgradeInfoProvider.GetCharacterIntroduction(gradeNumber, characterNumber - 1)?.StoryAudioReference;
            if (sound != debugStr) Debug.LogError($"[{GetType().Name}] GetIntroCharacter - Old interpolated filename is not the same as referenced filename. Interpolated: {debugStr}. Referenced: {sound}.");
            return sound;
        }
		
        public string GetMAUIntro(string mauId)
        {
            string debugStr = "character-mau-" + mauId;
            string sound = upgradeInfoProvider.GetMajorUpgrade(mauId)?.StoryAudioReference;
            if (sound != debugStr) Debug.LogError($"[{GetType().Name}] GetMAUIntro - Old interpolated filename is not the same as referenced filename. Interpolated: {debugStr}. Referenced: {sound}.");
            return sound;
        }
	}
}
