/*
 * Shows the objects under this one one at a time in an endless loop. Start hides and recentres
 * each active descendant, then turns totalTime into a per-item slot. A coroutine then switches
 * each of them on for one slot before moving to the next.
 */
using System.Collections;
using UnityEngine;

namespace AllIn1SpriteShader
{
    public class Demo2AutoScroll:MonoBehaviour
    {
        Transform[] children;
        public float totalTime;
        public GameObject sceneDescription;
        
        private void Start()
        {
            sceneDescription.SetActive(false);
            Camera.main.fieldOfView = 60;
            children = GetComponentsInChildren<Transform>();
            for(int i = 0;i < children.Length;i++)
            {
                if(children[i].gameObject !=gameObject)
                {
                    children[i].gameObject.SetActive(false);
                    children[i].localPosition = Vector3.zero;
                }
            }
            // The array also holds this object, so a totalTime of 10 with four children gives 10 /
            // 5 = 2 seconds each.
            totalTime /= children.Length;
            StartCoroutine(ScrollElements());
        }
        
        IEnumerator ScrollElements()
        {
            int index = 0;
            while (true)
            {
                // The root is in the array. It is stepped past without waiting, and the index
                // wraps to 0 by modulo.
                if(children[index].gameObject == gameObject)
                {
                    index = ++index % children.Length;
                    continue;
                }

                children[index].gameObject.SetActive(true);
                yield return new WaitForSeconds(totalTime);
                children[index].gameObject.SetActive(false);
                index = ++index % children.Length;
            }
        }
    }
}
