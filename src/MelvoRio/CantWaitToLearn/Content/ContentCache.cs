/*
 * Stores Unity objects in a dictionary keyed by Path.GetFullPath of the given path, so equivalent
 * spellings share one entry. For example, "a/../b.png" and "b.png" resolve to the same key from
 * the same working directory.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Content
{
    public class ContentCache<T> : IContentCache<T>
        where T : Object
    {
        /// <summary>
        /// A live view of the stored values, which the caching loaders walk on Reset to destroy
        /// assets.
        /// </summary>
        public IEnumerable<T> Entries => contentByPath.Values;

        private readonly Dictionary<string, T> contentByPath = new();

        public T GetContent(string path)
        {
            string pathKey = ResolvePath(path);
            // A miss returns null.
            return !contentByPath.TryGetValue(pathKey, out T result) ? default : result;
        }

        public bool HasContent(string path)
        {
            string pathKey = ResolvePath(path);
            return contentByPath.ContainsKey(pathKey);
        }

        public void SetContent(string path, T media)
        {
            string pathKey = ResolvePath(path);
            // An existing entry is replaced without destroying the old object.
            contentByPath[pathKey] = media;
        }

        public void Clear()
        {
            contentByPath.Clear();
        }

        private string ResolvePath(string path)
        {
            return Path.GetFullPath(path);
        }
    }
}
