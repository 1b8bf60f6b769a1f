using System.Collections.Generic;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Content;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Character
{
	public class CharacterProfileProvider
	{
		[Inject] protected PersistentContentService contentService;
		protected Dictionary<string, CharacterProfile> characterProfiles;

		public CharacterProfile GetCharacterProfile(string characterId)
		{
			if (characterProfiles == null)
			{
				InitializeCharacterProfiles();
			}

			// An unknown id leaves characterProfile at its default, so the caller gets null.
			characterProfiles.TryGetValue(characterId, out var characterProfile);

			return characterProfile;
		}

		protected void InitializeCharacterProfiles()
		{
			var fileNames = contentService.GetAllFileNamesWithoutExtension("content", "characters", "*.json");

			characterProfiles = new Dictionary<string, CharacterProfile>();
			
			foreach (var fileName in fileNames)
			{
				var profile = contentService.LoadJson<CharacterProfile>("content", $"characters/{fileName}.json");
				
				// Keys come from each file's CharacterId, not its file name. Add throws if two
				// files share an id.
				characterProfiles.Add(profile.CharacterId, profile);
			}
		}
	}
}
