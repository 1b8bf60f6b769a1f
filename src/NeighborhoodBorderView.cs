/*
 * Switches two object groups in opposite directions: lock elements are active only while locked,
 * and unlock elements only while unlocked. A null list is skipped.
 */
using System.Collections.Generic;
using UnityEngine;

public class NeighborhoodBorderView : MonoBehaviour
{
    [SerializeField] protected List<GameObject> lockElements;
    [SerializeField] protected List<GameObject> unlockElements;
    
    public void SetUnlocked(bool isUnlocked)
    {
        lockElements?.ForEach(g => g.SetActive(!isUnlocked));
        unlockElements?.ForEach(g => g.SetActive(isUnlocked));
    }
}
