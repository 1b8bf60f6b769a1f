// Stand-in for DOTween (DG.Tweening): the DOxxx shortcut extensions on engine components.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    internal static class Shortcut
    {
        /// <summary>
        /// The fixed seed makes every shake in this stub repeat the same sequence of offsets from
        /// run to run, whereas DOTween draws its shake directions from Unity's random generator, so
        /// they differ on each call.
        /// </summary>
        private static readonly System.Random random = new System.Random(12345);

        public static TweenerCore<Vector3, Vector3, VectorOptions> Vector3(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter,
            Vector3 endValue, float duration, bool snapping, AxisConstraint axis = AxisConstraint.None)
        {
            var t = DOTween.ApplyTo(getter, setter, endValue, duration, Vector3Plugin.Instance);
            t.plugOptions.snapping = snapping;
            t.plugOptions.axisConstraint = axis;
            t.target = target;
            return t;
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> Vector2(object target, DOGetter<Vector2> getter, DOSetter<Vector2> setter,
            Vector2 endValue, float duration, bool snapping, AxisConstraint axis = AxisConstraint.None)
        {
            var t = DOTween.ApplyTo(getter, setter, endValue, duration, Vector2Plugin.Instance);
            t.plugOptions.snapping = snapping;
            t.plugOptions.axisConstraint = axis;
            t.target = target;
            return t;
        }

        public static TweenerCore<float, float, FloatOptions> Float(object target, DOGetter<float> getter, DOSetter<float> setter,
            float endValue, float duration, bool snapping = false)
        {
            var t = DOTween.ApplyTo(getter, setter, endValue, duration, FloatPlugin.Instance);
            t.plugOptions.snapping = snapping;
            t.target = target;
            return t;
        }

        public static TweenerCore<Color, Color, ColorOptions> Color(object target, DOGetter<Color> getter, DOSetter<Color> setter,
            Color endValue, float duration, bool alphaOnly)
        {
            var t = DOTween.ApplyTo(getter, setter, endValue, duration, ColorPlugin.Instance);
            t.plugOptions.alphaOnly = alphaOnly;
            t.target = target;
            return t;
        }

        public static TweenerCore<Color, Color, ColorOptions> Fade(object target, DOGetter<Color> getter, DOSetter<Color> setter,
            float endAlpha, float duration) =>
            Color(target, getter, setter, new Color(0f, 0f, 0f, endAlpha), duration, true);

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> Rotation(object target, DOGetter<Quaternion> getter,
            DOSetter<Quaternion> setter, Vector3 endValue, float duration, RotateMode mode)
        {
            var t = DOTween.ApplyTo(getter, setter, endValue, duration, QuaternionPlugin.Instance);
            t.plugOptions.rotateMode = mode;
            t.target = target;
            return t;
        }

        public static Tweener Offsets(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3[] offsets,
            float duration, bool snapping)
        {
            var t = DOTween.ApplyTo(getter, setter, offsets, duration, new Vector3ArrayPlugin());
            t.plugOptions.snapping = snapping;
            t.target = target;
            return t;
        }

        /// <summary>Alternating swings that shrink to zero; backward swings are scaled by elasticity.</summary>
        public static Vector3[] Punch(Vector3 punch, float duration, int vibrato, float elasticity)
        {
            var steps = Math.Max(2, (int)MathF.Round(vibrato * duration));
            elasticity = Math.Clamp(elasticity, 0f, 1f);
            var offsets = new Vector3[steps + 1];
            for (var i = 0; i < steps; i++)
            {
                var decay = (steps - i) / (float)steps;
                offsets[i] = Vec.Scale(punch, i % 2 == 0 ? decay : -decay * elasticity);
            }
            offsets[steps] = UnityEngine.Vector3.zero;
            return offsets;
        }

        /// <summary>Random offsets within strength (per axis), each turning about 180 degrees +- randomness from the last.</summary>
        public static Vector3[] Shake(Vector3 strength, float duration, int vibrato, float randomness, bool fadeOut)
        {
            var steps = Math.Max(2, (int)MathF.Round(vibrato * duration));
            var offsets = new Vector3[steps + 1];
            var angle = (float)(random.NextDouble() * 360.0);
            for (var i = 0; i < steps; i++)
            {
                if (i > 0) angle += 180f + (float)((random.NextDouble() * 2.0 - 1.0) * randomness);
                var magnitude = fadeOut ? (steps - i) / (float)steps : 1f;
                var rad = angle * MathF.PI / 180f;
                var dx = MathF.Cos(rad);
                var dy = MathF.Sin(rad);
                var dz = (float)(random.NextDouble() * 2.0 - 1.0);
                offsets[i] = new Vector3(strength.x * dx * magnitude, strength.y * dy * magnitude, strength.z * dz * magnitude);
            }
            offsets[steps] = UnityEngine.Vector3.zero;
            return offsets;
        }
    }

    public static class ShortcutExtensions
    {
        // Transform: position

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            Shortcut.Vector3(target, () => target.position, x => target.position = x, endValue, duration, snapping);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
            Shortcut.Vector3(target, () => target.position, x => target.position = x, new Vector3(endValue, 0f, 0f), duration, snapping, AxisConstraint.X);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            Shortcut.Vector3(target, () => target.position, x => target.position = x, new Vector3(0f, endValue, 0f), duration, snapping, AxisConstraint.Y);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            Shortcut.Vector3(target, () => target.localPosition, x => target.localPosition = x, endValue, duration, snapping);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
            Shortcut.Vector3(target, () => target.localPosition, x => target.localPosition = x, new Vector3(endValue, 0f, 0f), duration, snapping, AxisConstraint.X);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            Shortcut.Vector3(target, () => target.localPosition, x => target.localPosition = x, new Vector3(0f, endValue, 0f), duration, snapping, AxisConstraint.Y);

        public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            var jump = DOTween.ApplyTo(() => target.position, x => target.position = x, endValue, duration, new JumpPlugin(jumpPower, numJumps));
            jump.plugOptions.snapping = snapping;
            jump.target = target;
            jump.SetEase(Ease.Linear);
            return DOTween.Sequence().Append(jump).SetTarget(target);
        }

        /// <summary>
        /// This stub ignores resolution and gizmoColor; in DOTween, resolution sets how many points
        /// each curved path segment is divided into.
        /// </summary>
        public static TweenerCore<Vector3, Path, PathOptions> DOPath(this Transform target, Vector3[] path, float duration,
            PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
        {
            var t = DOTween.ApplyTo(() => target.position, x => target.position = x, new Path(pathType, path), duration, new PathPlugin());
            t.plugOptions.mode = pathMode;
            t.target = target;
            return t;
        }

        public static Tweener DOBlendableMoveBy(this Transform target, Vector3 byValue, float duration, bool snapping = false)
        {
            var applied = Vector3.zero;
            return Shortcut.Vector3(target, () => applied, x =>
            {
                var diff = x - applied;
                applied = x;
                target.position = target.position + diff;
            }, byValue, duration, snapping);
        }

        public static Tweener DOBlendableScaleBy(this Transform target, Vector3 byValue, float duration)
        {
            var applied = Vector3.zero;
            return Shortcut.Vector3(target, () => applied, x =>
            {
                var diff = x - applied;
                applied = x;
                target.localScale = target.localScale + diff;
            }, byValue, duration, false);
        }

        // Transform: rotation

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration,
            RotateMode mode = RotateMode.Fast) =>
            Shortcut.Rotation(target, () => target.rotation, x => target.rotation = x, endValue, duration, mode);

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration,
            RotateMode mode = RotateMode.Fast) =>
            Shortcut.Rotation(target, () => target.localRotation, x => target.localRotation = x, endValue, duration, mode);

        // Transform: scale

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration) =>
            Shortcut.Vector3(target, () => target.localScale, x => target.localScale = x, endValue, duration, false);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration) =>
            Shortcut.Vector3(target, () => target.localScale, x => target.localScale = x, new Vector3(endValue, endValue, endValue), duration, false);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleX(this Transform target, float endValue, float duration) =>
            Shortcut.Vector3(target, () => target.localScale, x => target.localScale = x, new Vector3(endValue, 0f, 0f), duration, false, AxisConstraint.X);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleY(this Transform target, float endValue, float duration) =>
            Shortcut.Vector3(target, () => target.localScale, x => target.localScale = x, new Vector3(0f, endValue, 0f), duration, false, AxisConstraint.Y);

        // Transform: punches and shakes

        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f,
            bool snapping = false) =>
            Shortcut.Offsets(target, () => target.localPosition, x => target.localPosition = x,
                Shortcut.Punch(punch, duration, vibrato, elasticity), duration, snapping);

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
            Shortcut.Offsets(target, () => target.localScale, x => target.localScale = x,
                Shortcut.Punch(punch, duration, vibrato, elasticity), duration, false);

        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
            Shortcut.Offsets(target, () => target.localRotation.eulerAngles, x => target.localRotation = Quaternion.Euler(x),
                Shortcut.Punch(punch, duration, vibrato, elasticity), duration, false);

        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10,
            float randomness = 90f, bool snapping = false, bool fadeOut = true) =>
            DOShakePosition(target, duration, new Vector3(strength, strength, strength), vibrato, randomness, snapping, fadeOut);

        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10,
            float randomness = 90f, bool snapping = false, bool fadeOut = true) =>
            Shortcut.Offsets(target, () => target.localPosition, x => target.localPosition = x,
                Shortcut.Shake(strength, duration, vibrato, randomness, fadeOut), duration, snapping).SetEase(Ease.Linear);

        public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10,
            float randomness = 90f, bool fadeOut = true) =>
            Shortcut.Offsets(target, () => target.localRotation.eulerAngles, x => target.localRotation = Quaternion.Euler(x),
                Shortcut.Shake(strength, duration, vibrato, randomness, fadeOut), duration, false).SetEase(Ease.Linear);

        // Control by target

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        public static int DOComplete(this Component target, bool withCallbacks = false) => DOTween.Complete(target, withCallbacks);
    }

    public static class DOTweenModuleUI
    {
        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration) =>
            Shortcut.Float(target, () => target.alpha, x => target.alpha = x, endValue, duration);

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Graphic target, float endValue, float duration) =>
            Shortcut.Fade(target, () => target.color, x => target.color = x, endValue, duration);

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration) =>
            Shortcut.Color(target, () => target.color, x => target.color = x, endValue, duration, false);

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Image target, float endValue, float duration) =>
            Shortcut.Fade(target, () => target.color, x => target.color = x, endValue, duration);

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Image target, Color endValue, float duration) =>
            Shortcut.Color(target, () => target.color, x => target.color = x, endValue, duration, false);

        public static TweenerCore<float, float, FloatOptions> DOFillAmount(this Image target, float endValue, float duration) =>
            Shortcut.Float(target, () => target.fillAmount, x => target.fillAmount = Math.Clamp(x, 0f, 1f), endValue, duration);

        public static TweenerCore<float, float, FloatOptions> DOValue(this Slider target, float endValue, float duration, bool snapping = false) =>
            Shortcut.Float(target, () => target.value, x => target.value = x, endValue, duration, snapping);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration,
            bool snapping = false) =>
            Shortcut.Vector2(target, () => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration, snapping);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration,
            bool snapping = false) =>
            Shortcut.Vector2(target, () => target.anchoredPosition, x => target.anchoredPosition = x, new Vector2(endValue, 0f), duration,
                snapping, AxisConstraint.X);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration,
            bool snapping = false) =>
            Shortcut.Vector2(target, () => target.anchoredPosition, x => target.anchoredPosition = x, new Vector2(0f, endValue), duration,
                snapping, AxisConstraint.Y);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration,
            bool snapping = false) =>
            Shortcut.Vector2(target, () => target.sizeDelta, x => target.sizeDelta = x, endValue, duration, snapping);
    }

    public static class DOTweenModuleAudio
    {
        public static TweenerCore<float, float, FloatOptions> DOFade(this AudioSource target, float endValue, float duration) =>
            Shortcut.Float(target, () => target.volume, x => target.volume = Math.Clamp(x, 0f, 1f), endValue, duration);
    }

    public static class DOTweenModuleSprite
    {
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this SpriteRenderer target, float endValue, float duration) =>
            Shortcut.Fade(target, () => target.color, x => target.color = x, endValue, duration);

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this SpriteRenderer target, Color endValue, float duration) =>
            Shortcut.Color(target, () => target.color, x => target.color = x, endValue, duration, false);
    }

    public static class ShortcutExtensionsTMPText
    {
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this TMP_Text target, float endValue, float duration) =>
            Shortcut.Fade(target, () => target.color, x => target.color = x, endValue, duration);

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this TMP_Text target, Color endValue, float duration) =>
            Shortcut.Color(target, () => target.color, x => target.color = x, endValue, duration, false);

        /// <summary>
        /// This stub ignores scrambleChars; in DOTween, it supplies the characters used for
        /// scrambled letters when scrambleMode is Custom.
        /// </summary>
        public static TweenerCore<string, string, StringOptions> DOText(this TMP_Text target, string endValue, float duration,
            bool richTextEnabled = true, ScrambleMode scrambleMode = ScrambleMode.None, string scrambleChars = null)
        {
            var t = DOTween.ApplyTo(() => target.text, x => target.text = x, endValue ?? "", duration, StringPlugin.Instance);
            t.plugOptions.richTextEnabled = richTextEnabled;
            t.plugOptions.scrambleMode = scrambleMode;
            t.target = target;
            return t;
        }
    }
}
