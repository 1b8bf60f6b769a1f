/*
 * This context-menu action lines the direct children up along local X, paddingX apart, and sets y
 * and z to zero. With a paddingX of 10, the third child lands at x = 20.
 */
using UnityEngine;

namespace AllIn1SpriteShader
{
    public class DemoRepositionExpositor:MonoBehaviour
    {
        [SerializeField]
        private float paddingX = 10;
        
        [ContextMenu("RepositionExpositor")]
        private void RepositionExpositor()
        {
            int i = 0;
            var newPos = Vector3.zero;
            foreach(Transform child in transform)
            {                
                newPos.x = i * paddingX;
                child.localPosition = newPos;
                i++;
            }
        }        
    }
}
