using System;
using UnityEngine;

namespace UnityEngine.UI.Extensions
{
    /// <summary>
    /// 外部から <see cref="FancyGridView{TItemData, TContext}"/> のパラメータ情報を受け取るためのコンテキスト用インターフェイスです.
    /// </summary>
    /// <remarks>
    /// <see cref="FancyGridView{TItemData, TContext}.UpdateContents"/> に対して
    /// 当インターフェイスを実装したクラスのインスタンスを渡すことで
    /// 渡したインスタンスから FancyGridView が Cell の生成に必要な情報を取得できるようになります.
    /// </remarks>
    public interface IFancyGridViewContext :
        IFancyScrollRectContext,
        IFancyCellGroupContext
    {
        /// <summary>
        /// 水平方向、または垂直方向のセルのサイズを返します.
        /// </summary>
        Func<float> GetCellSize { get; set; }
        /// <summary>
        /// 行間、または列間のパディングを返します.
        /// </summary>
        Func<float> GetStartAxisSpacing { get; set; }
    }
}
