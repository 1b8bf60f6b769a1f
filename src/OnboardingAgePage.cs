/*
 * Component with empty Start and Update hooks. It holds no state and does nothing at runtime.
 */
using UnityEngine;

public class OnboardingAgePage : MonoBehaviour
{
    private void Start()
    {
    }

    private void Update()
    {
    }
}
