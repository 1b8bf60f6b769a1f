using UnityEngine;

/// <summary>
/// Swings the icon back and forth around its starting Z angle.
/// </summary>
public class LoadingIconAnimation : MonoBehaviour
{
    [SerializeField]
    private float rotationOffset = 30f;
    [SerializeField]
    private float speed = 1f;
    float startRotZ;
    // Start is called before the first frame update
    void Start()
    {
        startRotZ = transform.rotation.eulerAngles.z;
    }

    // Update is called once per frame
    void Update()
    {
        // Unscaled time keeps it moving while Time.timeScale is zero; range is ±rotationOffset,
        // default ±30 degrees.
        float rot = Mathf.Sin(Time.unscaledTime * speed) * rotationOffset;
        transform.rotation = Quaternion.Euler(transform.rotation.x, transform.rotation.y, startRotZ + rot);
    }
}
