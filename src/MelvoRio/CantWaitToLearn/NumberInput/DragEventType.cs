/*
 * Holds the same three drag phases as the DragAndDrop enum, but as a separate type.
 */
namespace MelvoRio.CantWaitToLearn.NumberInput
{
    public enum DragEventType
    {
        OnBegin,
        OnDrag,
        OnEnd,
    }
}
