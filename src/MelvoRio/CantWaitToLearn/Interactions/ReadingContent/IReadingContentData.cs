using System.Collections.Generic;

namespace MelvoRio.CantWaitToLearn.Interactions.ReadingContent
{
    /// <summary>
    /// Any type of data that has a unique ID can be used in reading content
    /// </summary>
    public interface IReadingContentData
    {
        string Id { get; }
        
        /// <summary>
        /// Items match on Id alone; null items and items with a null Id all compare equal to one
        /// another.
        /// </summary>
        public class IdEqualityComparer<TData> : IEqualityComparer<TData> where TData : IReadingContentData
        {
            public bool Equals(TData x, TData y)
            {
                return (x?.Id) == (y?.Id);
            }

            public int GetHashCode(TData obj)
            {
                // Both null cases hash to 0, keeping equal items on one hash.
                return obj?.Id?.GetHashCode() ?? 0;
            }
        }
    }
}
