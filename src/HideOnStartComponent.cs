/*
 * Deactivates its own GameObject when Start runs, so the object is active only until its first
 * frame.
 */
using UnityEngine;

public class HideOnStartComponent : MonoBehaviour
{
    private void Start()
    {
        gameObject.SetActive(false);
    }
}
