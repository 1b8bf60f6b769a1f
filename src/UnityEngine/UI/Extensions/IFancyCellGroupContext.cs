using System;
using UnityEngine;

namespace UnityEngine.UI.Extensions
{
    /// <summary>
    /// Context interface for <see cref="FancyCellGroup{TItemData, TContext}"/>.
    /// </summary>
    /// <remarks>
    /// If you pass an object with this interface implemented to <see cref="FancyCellGroup{TItemData, TContext}.UpdateContent(TContext)"/>,
    /// the <see cref="FancyGridView{TItemData, TContext}"/> that owns the Cell to be updated will be able to generate Cells.
    /// </remarks>
    public interface IFancyCellGroupContext
    {
        /// <summary>
        /// GetGroupCount returns the number of cells to render in the group.
        /// </summary>
        /// <remarks>
        /// Please return a constant value from the method to be assigned.
        /// If you need to change the number of cells to render in the group, please do so by means of conditional branching.
        /// </remarks>
        Func<int> GetGroupCount { get; set; }
        /// <summary>
        /// Cell to use as the original for cell generation.
        /// </summary>
        GameObject CellTemplate { get; set; }
    }
}
