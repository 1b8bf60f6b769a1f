/*
 * Shows frame-by-frame animations from spritesheets inside Unity UI. A wrapper RectTransform is
 * sized to one frame and masked, and a child Image holds a whole sheet, which is moved so that
 * only the current frame shows through the mask. Start builds that hierarchy, and CreateAnimation
 * registers named animation data. PlayAnimation picks an animation, loads its first sheet and
 * starts a UniRx timer at the animation's frame rate. On each tick UpdateAnimation moves to the
 * next frame, steps on to the next sheet when needed and repositions the Image. Start must run
 * before PlayAnimation, because the sheet setup uses the objects that Start creates.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class AnimationComponent : MonoBehaviour
{
    [SerializeField] private bool playing = false;
    [SerializeField] private int curFramesPerSecond = 12;
    [SerializeField] private bool raycast = true;

    /// <summary>
    /// Picking a name here while playing makes the next tick switch to that animation.
    /// </summary>
    [Dropdown("animationsDebug")] [SerializeField]
    private string curAnimationNameDebug;

    /// <summary>
    /// Animations are keyed by name, and a later definition under an existing name is ignored.
    /// </summary>
    private Dictionary<string, AnimationData> animations = new Dictionary<string, AnimationData>();
    /// <summary>
    /// Supplies the dropdown choices in the order the animations were created.
    /// </summary>
    private List<string> animationsDebug = new List<string>();

    private GameObject spritesheetGO;
    private GameObject wrapperGo;
    private RectTransform rt;
    private List<Sprite> spritesheets;

    public void Start()
    {
        // A second call keeps the existing hierarchy instead of building another one.
        if (wrapperGo != null) return;
        //Wrapper
        GameObject prefabWrapperGO = new GameObject("Wrapper", typeof(RectTransform));
        RectTransform wrapperRt = prefabWrapperGO.GetComponent<RectTransform>();
        // The wrapper is anchored and pivoted at its top centre, so the frame window hangs down
        // from the parent's top edge.
        wrapperRt.anchorMin = new Vector2(0.5f, 1);
        wrapperRt.anchorMax = new Vector2(0.5f, 1);
        wrapperRt.pivot = new Vector2(0.5f, 1);

        wrapperGo = Instantiate(prefabWrapperGO, transform);
        // Clips the child sheet to the wrapper's rect, so only one frame is visible.
        wrapperGo.AddComponent<RectMask2D>();

        //Spritesheet
        GameObject prefabSpritesheetGO = new GameObject("Spritesheet", typeof(Image));
        // The raycast flag is read only here, so changing it later does not affect the Image that
        // has already been built.
        prefabSpritesheetGO.GetComponent<Image>().raycastTarget = raycast;
        RectTransform spritesheetRt = prefabSpritesheetGO.GetComponent<RectTransform>();
        // A top-left pivot and anchor let the sheet be placed by its top-left corner, which is the
        // point the positioning maths aligns.
        spritesheetRt.pivot = new Vector2(0, 1);
        spritesheetRt.sizeDelta = Vector2.zero;
        spritesheetRt.anchorMin = new Vector2(0, 1);
        spritesheetRt.anchorMax = new Vector2(0, 1);

        spritesheetGO = Instantiate(prefabSpritesheetGO, wrapperGo.transform);
    }

    IDisposable interval;

    private void SetInterval(float fps)
    {
        // Disposing the previous timer keeps a single timer running.
        if (interval != null) interval.Dispose();
        // The period is 1/fps seconds, for example about 0.083 s at 12 fps, and AddTo ends the
        // subscription when this component is destroyed.
        interval = Observable
            .Interval(System.TimeSpan.FromSeconds(1f / fps))
            .Subscribe(x => UpdateAnimation())
            .AddTo(this);
    }

    private void UpdateAnimation()
    {
        if (playing)
        {
            if (curAnimationName != curAnimationNameDebug) PlayAnimation(curAnimationNameDebug);
            // The frame is advanced before it is drawn, so after PlayAnimation shows frame 0 the
            // first tick shows frame 1.
            frame++;

            // Empty frames on the last sheet are skipped; e.g. a 512x256 sheet of 128x128 frames
            // holds 8 frames, and with 2 empty frames the frame after 5 moves to the next sheet.
            if (frame > curMaxFramesPerSpriteSheet - curEmptyFrames - 1)
            {
                curSpritesheetNum++;
                // After the last sheet the animation wraps back to the first one and loops.
                curSpritesheetNum %= spritesheets.Count;

                SetCurrentSpritesheet(curSpritesheetNum);
                curEmptyFrames = (curSpritesheetNum == spritesheets.Count - 1) ? curAnimationData.emptyFrames : 0;
                frame = 0;
            }

            // Frames run row by row, so frame 5 with 4 frames per line is column 1, row 1.
            var column = (frame % curFramesPerLine);
            var row = Mathf.FloorToInt((frame / curFramesPerLine));

            SetSpritesheetPositionTo(column, row);
        }
    }

    private void SetSpritesheetPositionTo(int frameX, int frameY)
    {
        // The sheet moves left by whole frame widths and up by whole frame heights, so the wanted
        // frame lands on the wrapper's top-left corner.
        float xPos = -(frameX * curFrameWidth);
        float yPos = (frameY * curFrameHeight);

        Vector3[] v = new Vector3[4];
        // GetWorldCorners returns bottom-left, top-left, top-right, bottom-right, so index 1 is
        // the top-left corner.
        wrapperGo.GetComponent<RectTransform>().GetWorldCorners(v);
        var leftUpper = v[1];
        // scale factor
        var sf = transform.lossyScale.x;

        spritesheetGO.transform.position =
            new Vector3(leftUpper.x + xPos * sf, leftUpper.y + yPos * sf, transform.position.z);
    }

    public bool HasAnimation(string name)
    {
        return animations.ContainsKey(name);
    }

    /// <summary>
    /// The images list is stored as given, without a copy.
    /// </summary>
    public void CreateAnimation(string name, Vector2 frameSize, List<Sprite> images, int emptyFrames,
        int framesPerSecond)
    {
        if (HasAnimation(name)) return;

        var animationData = new AnimationData
        {
            frameSize = frameSize,
            images = images,
            emptyFrames = emptyFrames,
            framesPerSecond = framesPerSecond,
            
        };
        animations.Add(name, animationData);
        animationsDebug.Add(name);
    }

    public void CreateAnimation(string name, SpritesheetData spritesheetData)
    {
        CreateAnimation(name,
            new Vector2(spritesheetData.frameWidth, spritesheetData.frameHeight),
            spritesheetData.spritesheets,
            spritesheetData.emptyFrames,
            spritesheetData.framesPerSecond);
    }

    public void PlayAnimation(string name)
    {
        // Requesting the current animation again does not restart it; use Replay for that.
        if (name == curAnimationName) return;

        // Keeps the dropdown in step, so that UpdateAnimation does not switch back to an older
        // choice.
        curAnimationNameDebug = name;

        curAnimationName = name;
        // An unregistered name throws KeyNotFoundException from the dictionary indexer.
        curAnimationData = animations[name];
        // The animation's own rate replaces any value set in the Inspector.
        curFramesPerSecond = curAnimationData.framesPerSecond;

        curFrameWidth = curAnimationData.frameSize.x;
        curFrameHeight = curAnimationData.frameSize.y;
        spritesheets = curAnimationData.images;
        curSpritesheetNum = 0;
        SetCurrentSpritesheet(curSpritesheetNum);

        SetInterval(curFramesPerSecond);
        Replay();
    }


    private void OnValidate()
    {
        // Editing values in the Inspector restarts the timer at the Inspector's frame rate.
        SetInterval(curFramesPerSecond);
    }

    private void SetCurrentSpritesheet(int curSpritesheetNum)
    {
        curSpritesheet = spritesheets[curSpritesheetNum];
        curSpritesheetWidth = curSpritesheet.textureRect.width;
        curSpritesheetHeight = curSpritesheet.textureRect.height;
        // The frame count is floor((sheetW/frameW)*(sheetH/frameH)), for example
        // (512/128)*(256/128)=8.
        curMaxFramesPerSpriteSheet =
            Mathf.FloorToInt(curSpritesheetWidth / curFrameWidth * (curSpritesheetHeight / curFrameHeight));
        curEmptyFrames = (curSpritesheetNum == spritesheets.Count - 1) ? curAnimationData.emptyFrames : 0;
        curFramesPerLine = Mathf.RoundToInt(curSpritesheetWidth / curFrameWidth);
        // Sizing the wrapper to one frame makes the mask show exactly one frame.
        wrapperGo.GetComponent<RectTransform>().sizeDelta = new Vector2(curFrameWidth, curFrameHeight);
        var spritesheetImage = spritesheetGO.GetComponent<Image>();
        spritesheetImage.sprite = curSpritesheet;
        // Sizes the Image to the sprite's pixel size, which the offset maths assumes.
        spritesheetImage.SetNativeSize();
        SetSpritesheetPositionTo(0, 0);
    }

    public void Replay()
    {
        // Resets only the frame within the current sheet, not the sheet index.
        frame = 0;
        Play();
    }

    public void Play()
    {
        // Play and Stop only toggle the flag, and the timer keeps ticking either way.
        playing = true;
    }

    public void Stop()
    {
        playing = false;
    }

    /// <summary>
    /// These values are cached from the current animation and sheet by PlayAnimation and
    /// SetCurrentSpritesheet.
    /// </summary>
    private string curAnimationName;
    private AnimationData curAnimationData;
    private Sprite curSpritesheet;
    private float curSpritesheetWidth;
    private float curSpritesheetHeight;
    private int curMaxFramesPerSpriteSheet;
    private int curEmptyFrames;
    private float curFrameHeight;
    private float curFrameWidth;
    private int curFramesPerLine;
    private int curSpritesheetNum;
    private int frame;
}
