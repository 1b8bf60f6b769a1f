/*
 * Names the three phases of a drag: begin, drag and end.
 */
namespace MelvoRio.CantWaitToLearn.DragAndDrop
{
    public enum DragEventType
    {
        OnBegin,
        OnDrag,
        OnEnd,
    }
}
