/*
 * Serializable holder for a list of asset references, each of which pairs a name with a file path
 * and a file type string.
 */
using System;
using System.Collections.Generic;

namespace MelvoRio.CantWaitToLearn.Exercise.Model
{
    [Serializable]
    public class AssetReferenceCollection
    {
        /// <summary>
        /// Has no initializer, so it stays null until it is set.
        /// </summary>
        public List<AssetReference> AssetReferences { get; set; }
    }

    [Serializable]
    public class AssetReference
    {
        public string Name { get; set; }
        public string FilePath { get; set; }
        public string FileType { get; set; }
    }
}
