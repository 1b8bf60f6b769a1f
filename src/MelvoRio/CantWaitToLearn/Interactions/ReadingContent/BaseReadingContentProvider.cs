/*
 * Lazily builds a dictionary of reading content keyed by id on the first call to any accessor,
 * then serves single lookups, filtered random samples and full listings from it. Subclasses supply
 * the loading through CreateContentDictionary. Reset empties the dictionary and clears the loaded
 * flag, so the next access rebuilds it from scratch.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using IEnumerableExtensions;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Programme.Provider;

namespace MelvoRio.CantWaitToLearn.Interactions.ReadingContent
{
    public abstract class BaseReadingContentProvider<TData> : IReadingContentProvider<TData>, IProgrammeResettableProvider where TData : IReadingContentData
    {
        /// <summary>
        /// Replaced wholesale by the subclass's dictionary on load, so subclasses that read it
        /// directly must call EnsureContentIsLoaded first.
        /// </summary>
        protected Dictionary<string, TData> contentDataById = new();

        private bool isLoaded;
        private static readonly IReadOnlyList<TData> EmptyEnumerable = new List<TData>();

        protected abstract Dictionary<string, TData> CreateContentDictionary();

        public TData GetContent(string id)
        {
            EnsureContentIsLoaded();

            // A missing id leaves result as default(TData), so callers get null instead of an
            // exception; a null id still throws from the dictionary.
            contentDataById.TryGetValue(id, out var result);
            return result;
        }
        
        public IEnumerable<TData> RandomTake(int count, IEnumerable<TData> except = null, System.Predicate<TData> filter = null)
        {
            EnsureContentIsLoaded();

            // Except matches items by id through IdEqualityComparer and is set-based, so items
            // sharing an id collapse to one. ToList fixes the random pick at call time instead of
            // re-rolling on each enumeration.
            return contentDataById
                .Select(pair => pair.Value)
                .Except(except ?? EmptyEnumerable, new IReadingContentData.IdEqualityComparer<TData>())
                .Where(data => filter == null || filter.Invoke(data))
                .RandomTake(count)
                .ToList();
        }

        public IEnumerable<TData> GetAllContent()
        {
            EnsureContentIsLoaded();
            return contentDataById?.Values?.ToList();
        }
        
        public UniTask Reset()
        {
            contentDataById.Clear();
            isLoaded = false;
            return UniTask.CompletedTask;
        }
        
        public void EnsureContentIsLoaded()
        {
            if(isLoaded)
                return;
            
            // Runs at most once per reset.
            contentDataById = CreateContentDictionary();
            isLoaded = true;
        }
    }
}
