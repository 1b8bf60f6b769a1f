/*
 * Each frame, moves this object horizontally by the reference's x movement since the last frame,
 * multiplied by distanceX.
 */
using UnityEngine;

public class Parallax : MonoBehaviour
{
    public Transform reference;
    public float distanceX;

    [HideInInspector] private Vector3 previousCamPos;

    void Start()
    {
        previousCamPos = reference.position;
    }

    void Update()
    {
        if (distanceX != 0)
        {
            // E.g. the reference moves 2 units with distanceX 0.5, so the object moves 1; at 0 it
            // stays put.
            float driftX = (reference.position.x - previousCamPos.x) * distanceX;

            Vector3 newPosition = new Vector3(transform.position.x + driftX, transform.position.y, transform.position.z);

            transform.position = newPosition;
        }

        previousCamPos = reference.position;
    }
}
