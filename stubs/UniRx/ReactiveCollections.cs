// Stand-in for UniRx ReactiveCollection/ReactiveDictionary (UniRx): collections that push count changes and replacements.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UniRx
{
    public readonly struct CollectionReplaceEvent<T>
    {
        public CollectionReplaceEvent(int index, T oldValue, T newValue)
        {
            Index = index;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public int Index { get; }
        public T OldValue { get; }
        public T NewValue { get; }
    }

    public readonly struct DictionaryReplaceEvent<TKey, TValue>
    {
        public DictionaryReplaceEvent(TKey key, TValue oldValue, TValue newValue)
        {
            Key = key;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public TKey Key { get; }
        public TValue OldValue { get; }
        public TValue NewValue { get; }
    }

    public interface IReactiveCollection<T> : IList<T>
    {
        IObservable<int> ObserveCountChanged();
        IObservable<CollectionReplaceEvent<T>> ObserveReplace();
    }

    public interface IReactiveDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        IObservable<int> ObserveCountChanged();
        IObservable<DictionaryReplaceEvent<TKey, TValue>> ObserveReplace();
    }

    /// <summary>
    /// Only count changes and replacements are pushed here. UniRx's collection also has add,
    /// remove, move and reset streams, and it is disposable, which completes its streams. This stub
    /// has neither.
    /// </summary>
    [Serializable]
    public class ReactiveCollection<T> : Collection<T>, IReactiveCollection<T>
    {
        [NonSerialized] private readonly Subject<int> countChanged = new Subject<int>();
        [NonSerialized] private readonly Subject<CollectionReplaceEvent<T>> replaced = new Subject<CollectionReplaceEvent<T>>();

        public ReactiveCollection()
        {
        }

        public ReactiveCollection(IEnumerable<T> collection)
        {
            foreach (var item in collection) Items.Add(item);
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            countChanged.OnNext(Count);
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            countChanged.OnNext(Count);
        }

        protected override void SetItem(int index, T item)
        {
            var old = this[index];
            base.SetItem(index, item);
            replaced.OnNext(new CollectionReplaceEvent<T>(index, old, item));
        }

        protected override void ClearItems()
        {
            var before = Count;
            base.ClearItems();
            if (before > 0) countChanged.OnNext(Count);
        }

        /// <summary>
        /// UniRx takes an optional notifyCurrentCount flag that first pushes the present count.
        /// This stub has no such flag, so subscribers get only later changes, and a collection
        /// whose count never changes pushes nothing.
        /// </summary>
        public IObservable<int> ObserveCountChanged() => countChanged.AsObservable();

        public IObservable<CollectionReplaceEvent<T>> ObserveReplace() => replaced.AsObservable();
    }

    /// <summary>
    /// UniRx's dictionary also offers add, remove and reset streams and is disposable. Here only
    /// count changes and replacements exist, as with the collection above.
    /// </summary>
    [Serializable]
    public class ReactiveDictionary<TKey, TValue> : IReactiveDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> inner;
        [NonSerialized] private readonly Subject<int> countChanged = new Subject<int>();
        [NonSerialized] private readonly Subject<DictionaryReplaceEvent<TKey, TValue>> replaced = new Subject<DictionaryReplaceEvent<TKey, TValue>>();

        public ReactiveDictionary()
        {
            inner = new Dictionary<TKey, TValue>();
        }

        public ReactiveDictionary(Dictionary<TKey, TValue> innerDictionary)
        {
            inner = innerDictionary;
        }

        public TValue this[TKey key]
        {
            get => inner[key];
            set
            {
                if (inner.TryGetValue(key, out var old))
                {
                    inner[key] = value;
                    replaced.OnNext(new DictionaryReplaceEvent<TKey, TValue>(key, old, value));
                }
                else
                {
                    inner[key] = value;
                    countChanged.OnNext(inner.Count);
                }
            }
        }

        public int Count => inner.Count;
        public Dictionary<TKey, TValue>.KeyCollection Keys => inner.Keys;
        public Dictionary<TKey, TValue>.ValueCollection Values => inner.Values;
        ICollection<TKey> IDictionary<TKey, TValue>.Keys => inner.Keys;
        ICollection<TValue> IDictionary<TKey, TValue>.Values => inner.Values;
        bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly => false;

        public void Add(TKey key, TValue value)
        {
            inner.Add(key, value);
            countChanged.OnNext(inner.Count);
        }

        public bool Remove(TKey key)
        {
            if (!inner.Remove(key)) return false;
            countChanged.OnNext(inner.Count);
            return true;
        }

        public void Clear()
        {
            var before = inner.Count;
            inner.Clear();
            if (before > 0) countChanged.OnNext(0);
        }

        public bool ContainsKey(TKey key) => inner.ContainsKey(key);
        public bool TryGetValue(TKey key, out TValue value) => inner.TryGetValue(key, out value);
        public Dictionary<TKey, TValue>.Enumerator GetEnumerator() => inner.GetEnumerator();

        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);
        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)inner).Contains(item);
        void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, TValue>>)inner).CopyTo(array, arrayIndex);

        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
        {
            if (!((ICollection<KeyValuePair<TKey, TValue>>)inner).Remove(item)) return false;
            countChanged.OnNext(inner.Count);
            return true;
        }

        IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator() => inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => inner.GetEnumerator();

        /// <summary>
        /// As on the collection, UniRx's notifyCurrentCount flag is absent, so a subscriber never
        /// receives the count it starts from.
        /// </summary>
        public IObservable<int> ObserveCountChanged() => countChanged.AsObservable();

        public IObservable<DictionaryReplaceEvent<TKey, TValue>> ObserveReplace() => replaced.AsObservable();
    }
}
