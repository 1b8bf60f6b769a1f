/*
 * Extensions that turn changes to a UniRx reactive collection, dictionary or property into one
 * stream that emits the changed container itself, so a subscriber can react to any change in one
 * place.
 */
using System;
using UniRx;

namespace MelvoRio.CantWaitToLearn.Utils
{
    public static class UniRxExtensions
    {
        public static IObservable<object> ObserveAnyChange<T>(this IReactiveCollection<T> collection)
        {
            // Adds and removes change the count and assignments fire Replace; a Move, which
            // changes neither, is not reported.
            return Observable.Merge(
                collection.ObserveCountChanged().Select(_ => collection),
                collection.ObserveReplace().Select(_ => collection) );
        }

        public static IObservable<object> ObserveAnyChange<TKey, TValue>(
            this IReactiveDictionary<TKey, TValue> dictionary)
        {
            return Observable.Merge(
                dictionary.ObserveCountChanged().Select(_ => dictionary),
                dictionary.ObserveReplace().Select(_ => dictionary) );
        }

        public static IObservable<object> ObserveAnyChange<T>(this IReactiveProperty<T> property)
        {
            // Emits the property object on each value the property publishes.
            return property.AsObservable().Select(_ => property);
        }
    }
}
