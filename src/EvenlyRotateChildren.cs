using UnityEngine;


/// <summary>
/// Spreads direct children evenly around Z whenever children change, in edit mode too.
/// </summary>
[ExecuteInEditMode]
public class EvenlyRotateChildren : MonoBehaviour
{
    void Start()
    {
        
    }

    void OnTransformChildrenChanged()
    {
        // The array holds this transform and its direct children, so the angle is 360 divided
        // by the count minus one.
        var childTransforms = new Transform[transform.childCount + 1];
        childTransforms[0] = transform;
        for(int c = 0; c < transform.childCount; c++) childTransforms[c + 1] = transform.GetChild(c);
        float angle = 360f / (childTransforms.Length - 1);
        for(int i = 0; i < childTransforms.Length; i++) 
        {
            if(childTransforms[i].gameObject != gameObject)
            {
                float y = i * angle;
                childTransforms[i].transform.eulerAngles = new Vector3(childTransforms[i].rotation.x, childTransforms[i].rotation.y, y);
            }
        }

    }
}
