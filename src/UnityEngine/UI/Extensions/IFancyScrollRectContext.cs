using System;

namespace UnityEngine.UI.Extensions
{
    /// <summary>
    /// Context interface to accept parameter information for <see cref="FancyScrollView{TItemData, TContext}"/> from the outside.
    /// </summary>
    /// <remarks>
    /// Pass an instance of a class that implements this interface to from the outside as a <see cref="FancyScrollView{TItemData, TContext}"/> context.
    /// </remarks>
    public interface IFancyScrollRectContext
    {
        /// <summary>
        /// Scroll direction.
        /// </summary>
        ScrollDirection ScrollDirection { get; set; }
        /// <summary>
        /// Return viewport size and content size in scroll direction.
        /// </summary>
        Func<(float viewportSize, float contentSize)> CalculateScrollSize { get; set; }
    }
}
