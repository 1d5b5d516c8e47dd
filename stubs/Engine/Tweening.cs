// Stand-in for DOTween: tweens that run over their duration on the engine's frames, with the eases the
// game uses and OnComplete. Only what the game calls.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum Ease { OutQuad, OutElastic }

    public delegate void TweenCallback();

    public class Tween
    {
        internal Func<bool> alive;
        internal Action<float> apply;
        internal float duration, elapsed, amplitude, period;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;

        internal float Eased(float t)
        {
            switch (ease)
            {
                case Ease.OutElastic:
                    if (t <= 0 || t >= 1) return t <= 0 ? 0 : 1;
                    float p = period > 0 ? period : 0.3f, a = amplitude, s;
                    if (a < 1) { a = 1; s = p / 4; }
                    else s = p / (2 * MathF.PI) * MathF.Asin(1 / a);
                    return a * MathF.Pow(2, -10 * t) * MathF.Sin((t - s) * (2 * MathF.PI) / p) + 1;
                default: return t * (2 - t);
            }
        }
    }

    public class Tweener : Tween { }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();

        internal static Tweener To(UnityEngine.Object target, Action<float> apply, float duration)
        {
            var t = new Tweener { alive = () => target != null, apply = apply, duration = duration };
            tweens.Add(t);
            return t;
        }

        internal static void Step(float dt)
        {
            foreach (var t in tweens.ToArray())
            {
                if (!t.alive()) { tweens.Remove(t); continue; }
                t.elapsed += dt;
                float k = t.duration > 0 ? Math.Min(t.elapsed / t.duration, 1) : 1;
                try
                {
                    t.apply(t.Eased(k));
                    if (k < 1) continue;
                    tweens.Remove(t);
                    t.onComplete?.Invoke();
                }
                catch (Exception e) { tweens.Remove(t); Debug.LogException(e); }
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease, float amplitude = 1.70158f, float period = 0) where T : Tween
        {
            t.ease = ease; t.amplitude = amplitude; t.period = period;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOOrthoSize(this Camera target, float endValue, float duration)
        {
            float from = target.orthographicSize;
            return DOTween.To(target, k => target.orthographicSize = from + (endValue - from) * k, duration);
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            Color from = target.color;
            return DOTween.To(target, k => target.color = new Color(
                from.r + (endValue.r - from.r) * k, from.g + (endValue.g - from.g) * k, from.b + (endValue.b - from.b) * k, from.a + (endValue.a - from.a) * k), duration);
        }

        public static Tweener DOFade(this TMP_Text target, float endValue, float duration)
        {
            float from = target.color.a;
            return DOTween.To(target, k => { var c = target.color; c.a = from + (endValue - from) * k; target.color = c; }, duration);
        }
    }
}
