/*
 * Chooses between two autocomplete search approaches: array sorting or LINQ.
 */
using UnityEngine.EventSystems;
namespace UnityEngine.UI.Extensions
{
    public enum AutoCompleteSearchType
    {
        ArraySort,
        Linq,
    }
}
