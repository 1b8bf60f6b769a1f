/*
 * Empty view; the controller injects it and parents the upgrade copy under it.
 */
using UnityEngine;

public class MajorUpgradeReadingView : MonoBehaviour
{
    private void Start()
    {

    }
}
