using System.Collections.Generic;

using UnityEngine;

namespace Syvovo.InputUtils
{

    public static class TouchInputHelper
    {
        // Mouse Fake Touch configuration
        const int MOUSEBUTTONS = 3;

        /// <summary>
        ///   <para>Whether touches are the input provider instead of the mouse.</para>
        /// </summary>
        public static bool IsUsingTouch()
        {
            // In editor we consider mouse as the input provider
            return ((!Application.isEditor) && (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer));
        }

        /// <summary>
        ///   <para>Get number of touches that are currently registered.</para>
        /// </summary>
        public static int GetTouchCount()
        {
            if (IsUsingTouch())
                return Input.touchCount;
            else
                return (Input.GetMouseButton(0)) ? 1 : 0;
        }

        /// <summary>
        ///   <para>Returns the IDs for all touches with a current phase of TouchPhase.Began.</para>
        /// </summary>
        public static List<int> GetDownTouches(List<int> outPointerIds = null)
        {
            // Passing a list reuses it to avoid allocating every frame; with null a new list is
            // created.
            outPointerIds = outPointerIds ?? new List<int>();
            outPointerIds.Clear();

            if (IsUsingTouch())
            {
                for (int i = 0, imax = Input.touchCount; i < imax; i++)
                {
                    Touch touch = Input.GetTouch(i);
                    if (touch.phase == TouchPhase.Began)
                    {
                        outPointerIds.Add(touch.fingerId);
                    }
                }
            }
            else
            {
                for (int i = 0; i < MOUSEBUTTONS; i++)
                {
                    if (Input.GetMouseButtonDown(i))
                    {
                        // The mouse is reported as one pointer with id -1, whichever button was
                        // pressed, and with at most one entry per frame.
                        outPointerIds.Add(-1);
                        break;
                    }
                }
            }

            return outPointerIds;
        }

        /// <summary>
        ///   <para>Returns the Touch by FingerId.</para>
        /// </summary>
        private static Touch? GetTouchByFingerID(int id)
        {
            Touch[] touches = Input.touches;
            for (int i = 0; i < touches.Length; i++)
            {
                if (touches[i].fingerId == id)
                {
                    return touches[i];
                }
            }

            return null;
        }

        /// <summary>
        ///   <para>Helper to determine if a touch is currently being setup (ie: it has began being pressed).</para>
        /// </summary>
        public static bool IsDownTouch(int id)
        {
            if (IsUsingTouch())
            {
                var touch = GetTouchByFingerID(id);
                if (touch == null)
                    return false;
                // Ended and Canceled touches count as not down.
                return touch.Value.fingerId == id && (touch.Value.phase == TouchPhase.Began || touch.Value.phase == TouchPhase.Moved || touch.Value.phase == TouchPhase.Stationary);
            }
            else
                return Input.GetMouseButton(id);
        }

        /// <summary>
        ///   <para>Helper to get the touch position based on fingerId, if the fingerId doesn't exist, return default position (-1,-1).</para>
        /// </summary>        
        public static Vector2 GetTouchPosition(int id = -1)
        {
            if (IsUsingTouch())
            {
                // Negative ids never search the touches and go straight to the (-1, -1) fallback.
                var touch = id >= 0 ? GetTouchByFingerID(id) : null;
                if (touch != null)
                    return touch.Value.position;
                else
                    return Vector2.one * -1;
            }
            else
            {
                // Mouse input ignores the id and returns the cursor position, so the -1 pointer
                // from GetDownTouches resolves here.
                return Input.mousePosition;
            }
        }
    }
}
