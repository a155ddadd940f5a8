// Stand-in for the tweening package (DG.Tweening): each DO... call starts a tween on its target
// that runs for its duration in game time and moves the value there. Easing is not modelled; a
// shake only takes its time. A tween of duration 0 ends on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum Ease
    {
        Linear,
        InBack,
        OutQuad,
        Flash
    }

    public enum RotateMode
    {
        FastBeyond360,
        LocalAxisAdd
    }

    public enum LoopType
    {
        Incremental
    }

    public delegate void TweenCallback();

    public class Tween
    {
        internal object target;
        internal float duration, elapsed;
        internal int loops = 1;
        internal bool started, killed;
        internal Action begin;
        internal Action<float> apply;
        internal TweenCallback complete;

        public Tween SetEase(Ease ease) => this;

        /// <summary>-1 repeats forever.</summary>
        public Tween SetLoops(int count)
        {
            loops = count;
            return this;
        }

        /// <summary>
        /// The loop type is ignored in this stub: every loop replays from the values captured at
        /// the first start. In DOTween, Incremental loops continue from where the previous loop
        /// ended.
        /// </summary>
        public Tween SetLoops(int count, LoopType loopType) => SetLoops(count);

        public Tween OnComplete(TweenCallback action)
        {
            complete = action;
            return this;
        }
    }

    internal static class TweenRunner
    {
        private static readonly List<Tween> tweens = new List<Tween>();

        internal static Tween Add(object target, float duration, Action begin = null, Action<float> apply = null)
        {
            var tween = new Tween { target = target, duration = duration, begin = begin, apply = apply };
            tweens.Add(tween);
            return tween;
        }

        internal static int Kill(object target) =>
            tweens.RemoveAll(t => t.target == target && (t.killed = true));

        internal static void Clear() => tweens.Clear();

        internal static void Step(float deltaTime)
        {
            foreach (var tween in tweens.ToArray())
            {
                if (tween.killed)
                {
                    continue;
                }
                if (tween.target is UnityEngine.Object o && o == null)
                {
                    tween.killed = true;
                    continue;
                }
                if (!tween.started)
                {
                    tween.started = true;
                    tween.begin?.Invoke();
                }
                tween.elapsed += deltaTime;
                var progress = tween.duration <= 0 ? 1 : Math.Min(1, tween.elapsed / tween.duration);
                tween.apply?.Invoke(progress);
                if (progress < 1)
                {
                    continue;
                }
                if (tween.loops < 0 || --tween.loops > 0)
                {
                    tween.elapsed = 0;
                    continue;
                }
                tween.killed = true;
                tween.complete?.Invoke();
            }
            tweens.RemoveAll(t => t.killed);
        }
    }

    public static class ShortcutExtensions
    {
        /// <summary>Drops the target's tweens without completing them.</summary>
        public static int DOKill(this Component target, bool complete = false) => TweenRunner.Kill(target);

        public static Tween DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(Vector3.one * endValue, duration);

        public static Tween DOScale(this Transform target, Vector3 endValue, float duration)
        {
            var from = Vector3.zero;
            return TweenRunner.Add(target, duration, () => from = target.localScale,
                t => target.localScale = Vector3.Lerp(from, endValue, t));
        }

        public static Tween DOScaleX(this Transform target, float endValue, float duration)
        {
            var from = 0f;
            return TweenRunner.Add(target, duration, () => from = target.localScale.x, t =>
            {
                var scale = target.localScale;
                scale.x = from + (endValue - from) * t;
                target.localScale = scale;
            });
        }

        public static Tween DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            var from = 0f;
            return TweenRunner.Add(target, duration, () => from = target.localPosition.y, t =>
            {
                var position = target.localPosition;
                position.y = from + (endValue - from) * t;
                target.localPosition = position;
            });
        }

        /// <summary>An arc of the given height over each jump, ending on the end point.</summary>
        public static Tween DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration)
        {
            var from = Vector3.zero;
            return TweenRunner.Add(target, duration, () => from = target.position, t =>
            {
                var jump = t * numJumps % 1f;
                target.position = Vector3.Lerp(from, endValue, t) + Vector3.up * (jumpPower * 4 * jump * (1 - jump));
            });
        }

        public static Tween DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode)
        {
            Vector3 from = Vector3.zero, to = endValue;
            return TweenRunner.Add(target, duration, () =>
            {
                from = target.localEulerAngles;
                to = mode == RotateMode.LocalAxisAdd ? from + endValue : endValue;
            }, t => target.localEulerAngles = Vector3.Lerp(from, to, t));
        }

        public static Tween DOShakeScale(this Transform target, float duration, float strength, int vibrato = 10, float randomness = 90) =>
            TweenRunner.Add(target, duration);

        public static Tween DOShakeRotation(this Transform target, float duration, float strength, int vibrato, float randomness, bool fadeOut) =>
            TweenRunner.Add(target, duration);

        public static Tween DOAnchorPosX(this RectTransform target, float endValue, float duration)
        {
            var from = 0f;
            return TweenRunner.Add(target, duration, () => from = target.anchoredPosition.x,
                t => target.anchoredPosition = new Vector2(from + (endValue - from) * t, target.anchoredPosition.y));
        }

        public static Tween DOGradientColor(this Image target, Gradient gradient, float duration) =>
            TweenRunner.Add(target, duration, null, t => target.color = gradient.Evaluate(t));
    }
}
