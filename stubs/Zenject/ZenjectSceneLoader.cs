// Stand-in for Zenject.ZenjectSceneLoader: loads a scene through SceneManager and hands the new scene context its
// extra bindings and its parent container (project, or the loading scene for Child, or its parent for Sibling).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Zenject
{
    public class ZenjectSceneLoader
    {
        internal sealed class Pending
        {
            public Action<DiContainer> ExtraBindings;
            public DiContainer Parent;
        }

        private static readonly Dictionary<string, Queue<Pending>> pending = new Dictionary<string, Queue<Pending>>();

        private readonly DiContainer container;

        public ZenjectSceneLoader(DiContainer container)
        {
            this.container = container;
        }

        public void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single, null, LoadSceneRelationship.None);

        public void LoadScene(string sceneName, LoadSceneMode loadMode, Action<DiContainer> extraBindings = null,
            LoadSceneRelationship containerMode = LoadSceneRelationship.None)
        {
            var entry = Prepare(sceneName, extraBindings, containerMode);
            try
            {
                SceneManager.LoadScene(sceneName, loadMode);
            }
            catch
            {
                Withdraw(sceneName, entry);
                throw;
            }
        }

        public AsyncOperation LoadSceneAsync(string sceneName, Action<DiContainer> extraBindings) =>
            LoadSceneAsync(sceneName, LoadSceneMode.Single, extraBindings, LoadSceneRelationship.None);

        public AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode loadMode = LoadSceneMode.Single,
            Action<DiContainer> extraBindings = null, LoadSceneRelationship containerMode = LoadSceneRelationship.None)
        {
            var entry = Prepare(sceneName, extraBindings, containerMode);
            try
            {
                return SceneManager.LoadSceneAsync(sceneName, loadMode);
            }
            catch
            {
                Withdraw(sceneName, entry);
                throw;
            }
        }

        /// <summary>
        /// Child or Sibling is accepted here even for a LoadSceneMode.Single load, unlike Zenject,
        /// which asserts that Single loads use LoadSceneRelationship.None and throws otherwise.
        /// </summary>
        private Pending Prepare(string sceneName, Action<DiContainer> extraBindings, LoadSceneRelationship containerMode)
        {
            DiContainer parent;
            switch (containerMode)
            {
                case LoadSceneRelationship.Child:
                    parent = container;
                    break;
                case LoadSceneRelationship.Sibling:
                    parent = container.ParentContainer;
                    break;
                default:
                    parent = null;
                    break;
            }
            var entry = new Pending { ExtraBindings = extraBindings, Parent = parent };
            if (!pending.TryGetValue(sceneName, out var queue)) pending[sceneName] = queue = new Queue<Pending>();
            queue.Enqueue(entry);
            return entry;
        }

        private static void Withdraw(string sceneName, Pending entry)
        {
            if (!pending.TryGetValue(sceneName, out var queue)) return;
            var rest = new Queue<Pending>();
            foreach (var p in queue)
                if (p != entry) rest.Enqueue(p);
            pending[sceneName] = rest;
        }

        internal static Pending TakePending(string sceneName)
        {
            if (sceneName == null || !pending.TryGetValue(sceneName, out var queue) || queue.Count == 0) return null;
            return queue.Dequeue();
        }

        internal static void ClearPending() => pending.Clear();
    }
}
