using System;

namespace MelvoRio.CantWaitToLearn.Content
{
    /// <summary>
    /// A narrative cutscene named in a content file, by its id.
    /// </summary>
    [Serializable]
    public class CutsceneReference
    {
        public string CutsceneId;
    }

    /// <summary>
    /// A neighborhood named in a content file, by its id.
    /// </summary>
    [Serializable]
    public class NeighborhoodReference
    {
        public string NeighborhoodId;
    }

    /// <summary>
    /// A neighborhood layout prefab named in a content file, by its id.
    /// </summary>
    [Serializable]
    public class NeighborhoodLayoutReference
    {
        public string LayoutId;
    }

    /// <summary>
    /// A zone of the overworld map named in a content file, by its id.
    /// </summary>
    [Serializable]
    public class OverworldZoneReference
    {
        public string ZoneId;
    }
}
