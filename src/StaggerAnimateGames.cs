using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class StaggerAnimateGames : MonoBehaviour
{
    public RectTransform[] rect;

    private float endYPos;
    public float duration = 1f;
    public float startingScale = 0.5f;
    public float staggerTime = 0.2f;

    public bool animateOnStart = false;
    public bool animateTransparency = false;

    private Image image;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    /// <summary>
    /// With no rects assigned, every direct child is used, in hierarchy order.
    /// </summary>
    private void OnEnable()
    {
        if (rect.Length == 0)
        {
            rect = new RectTransform[this.gameObject.transform.childCount];

            for (int i = 0; i < transform.childCount; i++)
            {
                rect[i] = this.gameObject.transform.GetChild(i).GetComponent<RectTransform>();
            }
        }
      

        if (animateOnStart)
            StartAnimationCoRoutine();
    }

    /// <summary>
    /// First hides each item (alpha 0, or inactive and shrinking to startingScale), then reveals
    /// them one by one.
    /// </summary>
    public void StartAnimationCoRoutine()
    {
        for (int i = 0; i < rect.Length; i++)
        {
            if (animateTransparency)
            {
                image = rect[i].gameObject.GetComponent<Image>();
                image.color = new Color(image.color.r, image.color.g, image.color.b, 0);
            }
            else
            {
                rect[i].gameObject.SetActive(false);
                rect[i].DOScale(new Vector3(startingScale, startingScale, startingScale), duration);
            }
            
        }

        StartCoroutine(PlayAnimation());
    }

    /// <summary>
    /// Items are appended to one sequence, so each waits for the previous to finish; staggerTime
    /// only delays when each is added, and playback begins once the last is added. With duration 1,
    /// item 3 starts around 2s after that.
    /// </summary>
    IEnumerator PlayAnimation()
    {
        var mySequence = DOTween.Sequence();
        mySequence.Pause();

        for (int i = 0; i < rect.Length; i++)
        {
            if (animateTransparency)
            {
                image = rect[i].gameObject.GetComponent<Image>();
                mySequence.Append(image.DOColor(new Color(image.color.r, image.color.g, image.color.b, 1), duration));
            }
            else
            {
                rect[i].gameObject.SetActive(true);
                mySequence.Append(rect[i].transform.DOScale(new Vector3(1, 1, 1), duration));
            }
            
            yield return new WaitForSeconds(staggerTime);
        }

        mySequence.Play();
    }
}
