// Stand-in for Lean Touch's drag camera (Lean.Touch.LeanDragCamera): moves the camera by finger drags; headless there is no touch device, so it never moves.
using UnityEngine;

namespace Lean.Touch
{
    public class LeanDragCamera : MonoBehaviour
    {
        /// <summary>Where the real component applies the fingers' drag; no fingers exist headlessly.</summary>
        protected virtual void LateUpdate()
        {
        }
    }
}
