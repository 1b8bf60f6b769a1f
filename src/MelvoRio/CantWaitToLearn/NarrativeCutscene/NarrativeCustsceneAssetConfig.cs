/*
 * Resolves cutscene character sprites and voice clips from an inspector-edited list of character
 * entries keyed by an id string. Both lookups take the first entry whose id matches exactly. When
 * no entry matches, they log an error naming the id and return null. A missing pose falls back to
 * the character's default sprite, but a missing audio id has no fallback and returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Character;

namespace MelvoRio.CantWaitToLearn.NarrativeCutscene
{
  [CreateAssetMenu(fileName = "NarrativeCustsceneAssetConfig", menuName = "Streetwise/Create Narrative Cutscene Assets Config")]
  public class NarrativeCustsceneAssetConfig : ScriptableObject
  {
    public List<CharacterAsset> characterAssets;

    /// <summary>
    /// A null or empty poseId skips the pose search and returns the default sprite. Pose names
    /// match ignoring case, so "Happy" finds a pose stored as "happy". A matching pose whose sprite
    /// is null counts as not found.
    /// </summary>
    public UnityEngine.Sprite GetCharacterSprite(string characterId, string poseId = null)
    {
      CharacterAsset characterAsset = characterAssets.Find((CharacterAsset c) => c.CharacterId.Id == characterId);
      if (characterAsset == null)
      {
        Debug.LogError($"[{GetType().Name}] No character found for cutscene with id '{characterId}'");
        return null;
      }

      if (!string.IsNullOrEmpty(poseId))
      {
        Sprite poseSprite = characterAsset.Poses.Find((CharacterPoseAsset p) => string.Equals(p.Pose, poseId, StringComparison.OrdinalIgnoreCase))?.Sprite;
        if (poseSprite == null)
        {
          // Lists the configured pose names, each quoted and comma-separated, so the log shows
          // which ids would have matched.
          string availablePoses = string.Join(",", characterAsset.Poses.Select(p => $"'{p.Pose}'"));
          Debug.LogError($"[{GetType().Name}] No pose found for cutscene character '{characterId}' with id '{poseId}'. Using default instead. Available poses: {availablePoses}");
        }
        else
        {
          return poseSprite;
        }
      }

      return characterAsset.CharacterSprite;
    }

    public UnityEngine.AudioClip GetCharacterAudioClip(string characterId, string audioClipId)
    {
      CharacterAsset characterAsset = characterAssets.Find((CharacterAsset c) => c.CharacterId.Id == characterId);
      if (characterAsset == null)
      {
        Debug.LogError($"[{GetType().Name}] No character found for cutscene with id '{characterId}'");
        return null;
      }

      List<CharacterAudioAsset> audioAssets = characterAsset.Audio;

      // Unlike the character lookup, audio ids compare ignoring case, so "Laugh" finds an entry
      // stored as "laugh".
      CharacterAudioAsset audioAsset = audioAssets.Find((CharacterAudioAsset a) => string.Equals(a.Id, audioClipId, StringComparison.InvariantCultureIgnoreCase));
      if (audioAsset == null)
      {
        string availableAudio = string.Join(",", audioAssets.Select(a => $"'{a.Id}'"));
        Debug.LogError($"[{GetType().Name}] No audio found for cutscene character '{characterId}' with id '{audioClipId}'. Available audio: {availableAudio}");
        return null;
      }

      return audioAsset.AudioClip;
    }

    [Serializable]
    public class CharacterAsset
    {
      public CharacterIdConfig CharacterId;

      public UnityEngine.Sprite CharacterSprite;
      public List<CharacterPoseAsset> Poses;
      public List<CharacterAudioAsset> Audio;
    }

    [Serializable]
    public class CharacterPoseAsset
    {
      public string Pose;
      public UnityEngine.Sprite Sprite;
    }

    [Serializable]
    public class CharacterAudioAsset
    {
      public string Id;
      public AudioClip AudioClip;
    }
  }
}
