/*
 * Raises the current EventSystem's drag threshold in proportion to screen DPI against a 160 dpi
 * baseline, and never lowers it; for example, a threshold of 10 at 480 dpi becomes 30.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Syvovo.UI
{
    public class DragSensibilityScaler : MonoBehaviour
    {
        protected void Start()
        {
            ApplyScaleToDrag();
        }

        public void ApplyScaleToDrag()
        {
            EventSystem eventSystem = EventSystem.current;

            if (eventSystem != null)
                eventSystem.pixelDragThreshold = Mathf.Max(eventSystem.pixelDragThreshold, (int)(eventSystem.pixelDragThreshold * Screen.dpi / 160));
            else Debug.LogError("[DragSensibilityScaler] Could not get a EventSystem for scene: " + SceneManager.GetActiveScene().name);
        }
    }
}
