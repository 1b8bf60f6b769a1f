/*
 * Contract for box-selectable items: selected and preSelected flags plus the item's Transform.
 */
using UnityEngine;

namespace UnityEngine.UI.Extensions {

    public interface IBoxSelectable {
        bool selected { get; set; }
        bool preSelected { get; set; }
        Transform transform { get; }
    }
}
