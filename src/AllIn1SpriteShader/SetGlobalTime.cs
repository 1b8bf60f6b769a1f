/*
 * Each frame, including in edit mode, this sets a global shader float to Time.time / 20, using the
 * property ID cached in Start.
 */
using UnityEngine;

namespace AllIn1SpriteShader
{
    [ExecuteInEditMode]
    public class SetGlobalTime:MonoBehaviour
    {
        int globalTime;
        
        void Start()
        {
            globalTime = Shader.PropertyToID("globalUnscaledTime");
        }

        void Update()
        {
            Shader.SetGlobalFloat(globalTime, Time.time/20);
        }
    }
}
