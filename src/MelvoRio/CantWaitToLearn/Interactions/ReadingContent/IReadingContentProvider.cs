/*
 * Declares lookup of reading content by id and a random take of a given count. Both except and
 * filter default to null, and items in except or failing filter are left out. BookType names six
 * book colours.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Interactions.ReadingContent
{
    public enum BookType
    {
        Aqua,
        Blue,
        Orange,
        Pink,
        Purple,
        Yellow
    }

    public interface IReadingContentProvider<TData>
        where TData : IReadingContentData
    {
        TData GetContent(string id);
        IEnumerable<TData> RandomTake(int count, IEnumerable<TData> except = null, Predicate<TData> filter = null);
    }
}
