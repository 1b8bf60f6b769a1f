/*
 * Extends ButtonFeedback with a positive scale pop and a negative horizontal shake. The positive
 * pop can add a burst from one particle system shared by all buttons, moved to this button's
 * position, and can play a sound; the negative shake plays an error sound. ShowFeedback picks one
 * of the two, and OnPointerUpCustom can trigger either on tap or through the inspector debug
 * state. The first negative feedback records the button's local x, so later shakes and presses
 * return to it. startScale, scaleMultiplier, audioController, button and CheckIfBringInFront come
 * from the base class.
 */
using UnityEngine.EventSystems;
using DG.Tweening;
using Coffee.UIExtensions;
using UnityEngine;
using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Interactions.Shared.View;

public class ButtonPosNegFeedback : ButtonFeedback
{
    /// <summary>
    /// When positiveEffectOnTap is off, Positive or Negative here makes every successful pointer-up
    /// play that feedback, and InActive plays nothing.
    /// </summary>
    [SerializeField]
    private DebugState debugState; //DEBUG


    [SerializeField]
    private GameObject particlesView;
    [SerializeField]
    private bool playClickSound = false;
    /// <summary>
    /// Used as the particle shape scale whenever PositiveFeedback is called with the -1 sentinel
    /// for shapeScale.
    /// </summary>
    [SerializeField]
    private float shapeScaleDefault = 4.7f;
    [SerializeField]
    private bool positiveEffectOnTap = false;
    [SerializeField]
    private bool playPositiveSound = true;

    /// <summary>
    /// Set on the first NegativeFeedback only. Until then, pressing the button does not slide it
    /// back to startX.
    /// </summary>
    private bool hasSetStartX = false;
    private float startX;

    protected override void Start()
    {
        base.Start();
    }

    public void VisualisePositiveFeedback()
    {
        float animDur_reverse = 0.25f;
        float animDur_backToNormal = 0.63F;
        float delay = 0.5f;
        float overshoot = 3f;

        // After a 0.5 s delay, grows to 1.2 times startScale over 0.25 s, then settles back over
        // 0.63 s with OutBack overshoot 3. Unlike PositiveFeedback, it does not kill tweens that
        // are already running.
        transform.DOScale(startScale * 1.2f, animDur_reverse).SetEase(Ease.OutSine).SetDelay(delay).OnComplete(() =>
        {
            transform.DOScale(startScale, animDur_backToNormal).SetEase(Ease.OutBack).easeOvershootOrAmplitude = overshoot;
        });
 
    }

    public void ShowFeedback(bool isCorrect, bool showParticles = true, float shapeScale = -1f)
    {

        if (isCorrect)
        {
            // Uses a pop multiplier of 1.1. Neither returned UniTask is awaited, so ShowFeedback
            // returns as soon as the effects start.
            PositiveFeedback(showParticles, 1.1F, shapeScale);
        }
        else
        {
            NegativeFeedback();
        }
    }

    public async UniTask PositiveFeedback(bool showParticles = true, float popupMultiplier = 1.1f, float shapeScale = -1f, bool playSound = true)
    {
        // Killing every tween on this transform first keeps an earlier pop or shake from fighting
        // the new scale tween.
        DOTween.Kill(transform);

        // Pops to startScale × scaleMultiplier × popupMultiplier in 0.15 s, then returns to
        // startScale in 0.55 s with overshoot 1.4.
        transform.DOScale(startScale * scaleMultiplier * popupMultiplier, 0.15f).SetEase(Ease.OutQuad).OnComplete(() =>
        {
            transform.DOScale(startScale, 0.55f).SetEase(Ease.OutBack).easeOvershootOrAmplitude = 1.4f;
        });

        if (showParticles)
        {
            Canvas canvasParent = null;
            // Climbs the parents until one has a Canvas. The canvas's scale and height are needed
            // below to place the particles.
            for (var transformParent = transform.parent.gameObject; transformParent; transformParent = transformParent.transform.parent.gameObject)
            {
                canvasParent = transformParent.GetComponent<Canvas>();
                if (canvasParent)
                    break;
            }

            if (particlesView != null)
            {
                ParticleSystem particleSystem = null;
                // The lookup by name finds the shared instance made on an earlier call;
                // DontDestroyOnLoad keeps it across scene loads.
                GameObject particleObject = GameObject.Find("Particle System Button");

                // create object and save it so that is doesn't get destroyed between scene switches;
                // the other option is to instantiate a new particle object at this place for EVERY single button,
                // which is extremely wastefull. so here we keep just one particle object for ALL buttons
                if (particleObject == null)
                {
                    GameObject newInstance = Instantiate(particlesView);
                    // The system lives on the prefab instance's first child, which is renamed so
                    // that the Find above matches it on later calls.
                    particleObject = newInstance.transform.GetChild(0).gameObject;
                    particleSystem = particleObject.GetComponent<ParticleSystem>();

                    particleSystem.gameObject.name = "Particle System Button";
                    particleSystem.gameObject.SetActive(true);

                    DontDestroyOnLoad(newInstance);
                }
                else
                {
                    particleSystem = particleObject.GetComponent<ParticleSystem>();
                }

                float particleScale = particleObject.GetComponent<UIParticle>().scale;

                var canvasScale = canvasParent.transform.localScale.x;
                // Converts the button's world position into particle units. For example, position
                // (540, 960), particle scale 10 and canvas scale 0.5 give shapePos (108, 192); a
                // canvas height of 1920 then makes the y below 192 − 192 = 0.
                Vector3 shapePos = transform.position / particleScale * (1f / canvasScale);

                // position
                var particlesShape = particleSystem.shape;
                var canvasHeight = canvasParent.GetComponent<RectTransform>().rect.height;
                particlesShape.position = new Vector3(shapePos.x, shapePos.y - (canvasHeight / particleScale), 0);

                // scale
                if (shapeScale != -1)
                {
                    particlesShape.scale = new Vector3(shapeScale, shapeScale, 1);
                }
                else
                {
                    particlesShape.scale = new Vector3(shapeScaleDefault, shapeScaleDefault, 1);
                }

                particleSystem.Play();
            }
        }

        if (playClickSound) 
        {
            audioController?.PlayOneShot(AudioIds.Click);
        }

        // The correct-answer sound plays only when both the inspector flag and the playSound
        // argument are true.
        if (playPositiveSound)
        {
            if (playSound)
            {
                audioController?.PlayOneShot(AudioIds.CorrectFeedback);
            }
        }

        CheckIfBringInFront();

        // The returned task finishes 360 ms after the effects start, whether or not the tweens
        // have ended.
        await UniTask.Delay(360);
    }

    public void SetNonInteractive()
    {

        if (button != null)
        {
            button.interactable = false;
        }
    }


    public async UniTask NegativeFeedback(float overshoot = -1f)
    {
        // Stops any running pop or shake and eases back to startScale over 0.2 s.
        DOTween.Kill(transform);

        transform.DOScale(startScale, 0.2f).SetEase(Ease.OutCubic);

        if (!hasSetStartX)
        {
            startX = transform.localPosition.x;
            hasSetStartX = true;
        }
        else
        {
            // On later calls, x is snapped back to the stored start before shaking, so an offset
            // left by a killed shake does not build up.
            transform.localPosition = new Vector3(startX, transform.localPosition.y, transform.localPosition.z);
        }

        //Shake horizontally
        Tweener shake = transform.DOShakePosition(1, Vector3.right * 35, 5, 0).SetEase(Ease.OutQuad);

        CheckIfBringInFront();

        audioController?.PlayOneShot(MelvoRio.CantWaitToLearn.Audio.AudioIds.IncorrectFeedback);

        await shake;
    }

    public override bool OnPointerDownCustom(PointerEventData eventData)
    {
        if (base.OnPointerDownCustom(eventData))
        {
            if (hasSetStartX)
            {
                // On press, slides back to the recorded x over 0.2 s in case a shake left the
                // button off its place.
                transform.DOLocalMoveX(startX, 0.2f);
            }

            return true;
        }

        return false;
    }

    public override bool OnPointerUpCustom(PointerEventData eventData)
    {
        if (base.OnPointerUpCustom(eventData))
        {
            if (positiveEffectOnTap)
            {
                // A tap plays the pop without particles and does not wait for it.
                PositiveFeedback(false);
            }
            else
            {
                switch (debugState)
                {
                    case DebugState.Positive:
                        PositiveFeedback(true);
                        break;
                    case DebugState.Negative:
                        NegativeFeedback();
                        break;
                }
            }

            return true;
        }

        return false;
    }

    private enum DebugState
    {
        InActive,
        Positive,
        Negative
    }
}
