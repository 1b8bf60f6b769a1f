using System;

namespace MelvoRio.CantWaitToLearn.Content
{
    /// <summary>
    /// A character as read from the content's characters/*.json files.
    /// </summary>
    [Serializable]
    public class CharacterProfile
    {
        public string CharacterId;
        public string CharacterName;
    }
}
