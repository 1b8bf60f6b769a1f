/*
 * Declares a store of Unity objects keyed by path that can be queried, filled and cleared.
 */
using System;
using UniRx;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Content
{
    public interface IContentCache<T> where T : UnityEngine.Object
    {
        T GetContent(string path);
        bool HasContent(string path);
        void SetContent(string path, T media);
        void Clear();
    }
}
