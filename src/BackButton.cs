using UnityEngine;

/// <summary>
/// Empty component; it holds no behaviour.
/// </summary>
public class BackButton : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
