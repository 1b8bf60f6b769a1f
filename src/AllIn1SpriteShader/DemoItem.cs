/*
 * Each frame resets the rotation so that forward points along world +Z.
 */
using UnityEngine;

namespace AllIn1SpriteShader
{
    public class DemoItem:MonoBehaviour
    {
        static Vector3 lookAtZ = new Vector3(0, 0, 1);
        
        void Update()
        {
            transform.LookAt(transform.position + lookAtZ);
        }
    }
}
