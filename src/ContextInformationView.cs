/*
 * Runs a multi-step form whose screens are the grid's direct children. Initialize sizes each cell
 * to the screen, freezes the layout and hides every screen, so it must run before any navigation.
 * GotoScreen and its Next/Previous wrappers then slide and fade screens with DOTween, keeping the
 * current index in screen (-1 until the first screen is shown). EnterScreenRx and ExitScreenRx
 * publish screen names as screens enter and leave.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Shared;

public class ContextInformationView : MonoBehaviour
{
    [SerializeField] private Button backButton1, backButton2, backButton3;
    [SerializeField] private Button confirmButton1, confirmButton2;
    [SerializeField] private GridLayoutGroup gridLayoutGroup;
    [SerializeField] private TMP_InputField infoInputField;

    [SerializeField] private List<RadioButtonText> radioButtonTexts = new List<RadioButtonText>();

    [Header("Content Ready Panel")]
    [SerializeField] private GameObject contentReadyPanel;
    [SerializeField] private Button contentReadyConfirmationButton;

    public int CurrentScreen => screen;
    public int LastScreen => screens.Count - 1;

    public Button BackButton1 => backButton1;
    public Button BackButton2 => backButton2;
    public Button BackButton3 => backButton3;
    public Button ConfirmButton1 => confirmButton1;
    public Button ConfirmButton2 => confirmButton2;
    public GameObject GridLayoutGroupGO => gridLayoutGroup.gameObject;

    public List<RadioButtonText> RadioButtonTexts => radioButtonTexts;
    public TMP_InputField InfoInputField => infoInputField;

    public Button ContentReadyConfirmationButton => contentReadyConfirmationButton;

    private List<GameObject> screens = new List<GameObject>();

    /// <summary>
    /// -1 means no screen is shown yet, so the first GotoScreen(0) is treated as an entry with
    /// nothing to hide.
    /// </summary>
    private int screen = -1;
    public UniRx.ISubject<string> EnterScreenRx = new UniRx.Subject<string>();
    public UniRx.ISubject<string> ExitScreenRx = new UniRx.Subject<string>();

    private float t = 0.5f;
    private int offX = 500;

    private void Awake()
    {
        contentReadyPanel.gameObject.SetActive(false);
    }

    public void Initialize()
    {
        // Divides the screen size by the grid's x scale, which is used for both axes, so each cell
        // covers the whole screen; e.g. 1920x1080 at scale 0.5 gives 3840x2160 cells.
        gridLayoutGroup.cellSize = new Vector2(
            Screen.width / GridLayoutGroupGO.transform.lossyScale.x,
            Screen.height / GridLayoutGroupGO.transform.lossyScale.x
        );

        LayoutRebuilder.ForceRebuildLayoutImmediate(gridLayoutGroup.GetComponent<RectTransform>());
        // After one forced rebuild the grid is disabled, so children keep their laid-out places
        // and the position tweens are not undone by the layout.
        gridLayoutGroup.enabled = false;

        confirmButton1.gameObject.SetActive(false);
        confirmButton2.gameObject.SetActive(false);

        //  All fist level child GameObjects are screens
        foreach (Transform child in GridLayoutGroupGO.transform)
        {
            if (child != GridLayoutGroupGO.transform)
            {
                screens.Add(child.gameObject);
            }
        }

        //  All Screens must be disabled first, since they are all active from Unity Editor
        foreach (GameObject screen in screens)
        {
            screen.SetActive(false);
        }
    }

    public void GotoScreen(int screenTarget = 1, bool instant = false)
    {
        // dir is +1 forward, -1 backward and 0 when the target equals the current index; it picks
        // the side that screens slide from and to.
        int dir = System.Math.Sign(screenTarget - screen);

        bool isForwardScreen = dir == 1;
        int screenBefore = screen;
        screen = screenTarget;

        //  Show a screen
        System.Action<GameObject, float, bool> showScreen = (screenGO, delay, fromSide) =>
        {
            // With fromSide the screen slides from offX*dir (500 or -500) to x=0, otherwise it
            // only fades in place; it is activated only when the delayed tween actually starts.
            screenGO.transform.DOLocalMoveX(0, t * 0.85f).From(fromSide ? offX * dir : 0).SetEase(Ease.OutQuad).SetDelay(delay).OnStart(() =>
            {
                screenGO.SetActive(true);
                EnterScreenRx.OnNext(screens[screen].name);
            });

            screenGO.GetComponent<CanvasGroup>().DOFade(1f, t * 0.65f * 0.85f).From(0).SetEase(Ease.OutQuad).SetDelay(delay);
        };

        //  Hide out current screen
        System.Action<GameObject> hideScreen = (screenGO) =>
        {
            ExitScreenRx.OnNext(screenGO.name);

            // The old screen leaves toward the side opposite the incoming one and is deactivated
            // when its shorter fade (t*0.65) ends.
            screenGO.transform.DOLocalMoveX(-offX * dir, t).SetEase(Ease.InSine);
            screenGO.GetComponent<CanvasGroup>().DOFade(0, t * 0.65f).SetEase(Ease.InQuad).OnComplete(() =>
            {
                screenGO.SetActive(false);
            });
        };

        // Only reachable when going from -1 to 0: the first screen fades in place with no delay.
        if (isForwardScreen && screen == 0)
        {
            //  The first screen has to offset, since the has no animation previously animated
            showScreen(screens[screen], 0, false);
        }
        else
        {
            if (screenBefore != -1)
            {
                hideScreen(screens[screenBefore]);
            }

            // The 0.4s delay lets the old screen fade out before the new one appears; instant
            // removes both the delay and the slide.
            showScreen(screens[screen], instant ? 0 : 0.4f, !instant);
        }

        if (instant && screenBefore != -1)
        {
            //  During instant, when we can skip the previous animation
            GameObject lastScreen = screens[screenBefore];
            // DOComplete jumps the old screen's tweens to their end, which also runs the fade's
            // OnComplete and deactivates it.
            lastScreen.transform.DOComplete();
            lastScreen.GetComponent<CanvasGroup>().DOComplete();
        }
    }

    public async UniTask MoveScreenOut(GameObject screenGO, int dir = 1)
    {
        ExitScreenRx.OnNext(screens[screen].name);

        screenGO.transform.DOLocalMoveX(-offX * dir, t).SetEase(Ease.InSine);
        // Only the fade (t*0.65) is awaited, so this returns before the 0.5s slide ends; the
        // default dir of 1 moves the screen left.
        await screenGO.GetComponent<CanvasGroup>().DOFade(0, t * 0.65f).SetEase(Ease.InQuad).OnComplete(() =>
        {
            screenGO.SetActive(false);
        });
    }

    public async UniTask MoveCurrentScreenOut()
    {
        await MoveScreenOut(screens[CurrentScreen]);
    }

    public void NextScreen(bool instant = false)
    {
        // The current screen must not be the last one, or the list index is out of range;
        // OnLastScreen lets callers check first.
        GotoScreen(screen + 1, instant);
    }

    public void PreviousScreen(bool instant = false)
    {
        GotoScreen(screen - 1, instant);
    }

    public void PopupGameObject(GameObject go)
    {
        go.transform.localScale = Vector3.zero;
        // Grows from zero to full size in 0.35s, overshooting past 1 (OutBack, amplitude 1.6)
        // before settling.
        go.transform.DOScale(1, 0.35f).SetEase(Ease.OutBack).easeOvershootOrAmplitude = 1.6f;
    }

    public void PopDownGameObject(GameObject go)
    {
        go.transform.DOScale(0, 0.2f).SetEase(Ease.OutQuad);
    }

    public bool OnLastScreen()
    {
        return screen == screens.Count - 1;
    }

    public void ToggleContentConfirmation(bool isShow)
    {
        contentReadyPanel.gameObject.SetActive(isShow);
    }
}
