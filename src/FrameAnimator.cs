/*
 * Plays a sprite list on this object's Image as a frame animation, forward or in reverse. The
 * coroutine is started from OnEnable, and also from Start when playOnStart is set. Each frame is
 * held for animDuration. With loop off, the animation stops after one pass and can deactivate
 * parentGameObject. The forward loop can also hide the image for a pause between passes.
 */
using UnityEngine;
using UnityEngine.UI;
using RSG;

public class FrameAnimator : MonoBehaviour
{
    private Image linesImage;
    public Sprite[] lineSprite;
    public bool deactivateAfterPlay = false;
    public bool pause = false;
    public float pauseDuration;
    public bool playOnStart=false;
    public bool loop=true;
    public GameObject parentGameObject;
    [HideInInspector]
    public bool inverseAnimation;
    public float animDuration = 0.15f;
    

    void Start()
    {
        // Start launches a loop only when playOnStart is set. parentGameObject falls back to this
        // object only on this path.
        if (!playOnStart)
        {
            return;
        }
        if (parentGameObject == null)
        {
            parentGameObject = gameObject;
        }
        if (!inverseAnimation)
        {
            StartCoroutine(LinesLoop());
        }
        else
        {
            StartCoroutine(InverseLoop());
        }

    }


    void OnEnable()
    {

        // Fetches the Image on every enable. Both loops do nothing when it is missing.
        linesImage = this.GetComponent<Image>();
        linesImage.enabled = true;
        if (!inverseAnimation)
        {
            StartCoroutine(LinesLoop());
        }
        else
        {
            StartCoroutine(InverseLoop());
        }
    }

    System.Collections.IEnumerator LinesLoop()
    {

        if (linesImage != null && !linesImage.gameObject.activeSelf)
        {
            linesImage.gameObject.SetActive(true);
        }
        if (linesImage != null)
        {
            bool looping = true;
            while (looping)
            {
                // With 4 sprites and animDuration 0.15, one pass shows frames 0 to 3 for 0.15 s
                // each, 0.6 s in total.
                for (int i = 0; i < lineSprite.Length; i++)
                {
                    linesImage.sprite = lineSprite[i];
                    yield return new WaitForSeconds(animDuration);
                    // The stop check runs after the last frame's wait. The image is hidden, and
                    // the outer while ends after this pass.
                    if (!loop && i == lineSprite.Length - 1)
                    {
                        looping = false;
                        linesImage.enabled = false;
                        if (deactivateAfterPlay)
                        {
                            parentGameObject.SetActive(false);
                        }
                    }
                    // With pause set, the image is hidden for pauseDuration after each full pass,
                    // before the next pass starts.
                    if (pause && i == lineSprite.Length - 1)
                    {
                        linesImage.enabled = false;
                        yield return new WaitForSeconds(pauseDuration);
                        linesImage.enabled = true;
                    }
                }
            }
        }
    }
    System.Collections.IEnumerator InverseLoop()
    {

        if (linesImage != null && !linesImage.gameObject.activeSelf)
        {
            linesImage.gameObject.SetActive(true);
        }
        if (linesImage != null)
        {
            bool looping = true;
            while (looping)
            {
                // Counts down from Length-1 to 0. The post-decrement test runs before the body, so
                // i never equals Length inside it.
                for (int i = lineSprite.Length; i-- > 0;)
                {
                    linesImage.sprite = lineSprite[i];
                    yield return new WaitForSeconds(animDuration);
                    // Unlike the forward loop, finishing here leaves the image enabled, and pause
                    // is not applied.
                    if (!loop && i == 0)
                    {
                        looping = false;
                        if (deactivateAfterPlay)
                        {
                            parentGameObject.SetActive(false);
                        }
                    }
                }
            }
        }
    }
}
