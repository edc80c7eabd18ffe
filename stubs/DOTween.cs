// Stand-in for the DOTween plug-in (DG.Tweening): each tween moves its value from start to end over
// its duration on the engine's frames.
using System;
using System.Collections.Generic;
using DG.Tweening.Core.Easing;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        Linear,
        OutCirc
    }

    public enum RotateMode
    {
        FastBeyond360
    }

    public delegate void TweenCallback();

    public class Tweener
    {
        private readonly UnityEngine.Object _target;
        private readonly float _duration;
        // Reads the start value when the tween begins and returns the setter for an eased fraction.
        private readonly Func<Action<float>> _begin;
        private Action<float> _setter;
        /// <summary>
        /// Tweens start out Linear here, where DOTween's default ease is OutQuad unless its
        /// settings change it.
        /// </summary>
        private Ease _ease = Ease.Linear;
        private int _loops = 1;
        private float _delay;
        private float _elapsed;
        private TweenCallback _onComplete;

        internal UnityEngine.Object Target
        {
            get { return _target; }
        }

        internal Tweener(UnityEngine.Object target, float duration, Func<Action<float>> begin)
        {
            _target = target;
            _duration = duration;
            _begin = begin;
            DOTween.Add(this);
        }

        public Tweener SetEase(Ease ease)
        {
            _ease = ease;
            return this;
        }

        /// <summary>
        /// -1 loops for ever; each loop restarts from the start value.
        /// </summary>
        public Tweener SetLoops(int loops)
        {
            _loops = loops;
            return this;
        }

        public Tweener SetDelay(float delay)
        {
            _delay = delay;
            return this;
        }

        public Tweener OnComplete(TweenCallback action)
        {
            _onComplete = action;
            return this;
        }

        /// <summary>
        /// Returns true once the tween is over: completed, or its target destroyed.
        /// </summary>
        internal bool Update(float deltaTime)
        {
            if (!_target)
            {
                return true;
            }

            if (_delay > 0)
            {
                _delay -= deltaTime;
                if (_delay > 0)
                {
                    return false;
                }

                deltaTime = -_delay;
            }

            if (_setter == null)
            {
                _setter = _begin();
            }

            _elapsed += deltaTime;
            if (_elapsed < _duration)
            {
                _setter(EaseManager.Evaluate(_ease, _elapsed / _duration));
                return false;
            }

            _setter(1);
            if (_loops < 0 || --_loops > 0)
            {
                _elapsed = 0;
                return false;
            }

            if (_onComplete != null)
            {
                _onComplete();
            }

            return true;
        }
    }

    public static class DOTween
    {
        private static readonly List<Tweener> _tweens = new List<Tweener>();
        private static DOTweenComponent _component;

        internal static void Add(Tweener tween)
        {
            // A new scene has destroyed the driver and every target of the old tweens.
            if (!_component)
            {
                _tweens.Clear();
                _component = new GameObject("[DOTween]").AddComponent<DOTweenComponent>();
            }

            _tweens.Add(tween);
        }

        internal static int Kill(UnityEngine.Object target)
        {
            return _tweens.RemoveAll(tween => tween.Target == target);
        }

        internal static void Update(float deltaTime)
        {
            foreach (var tween in _tweens.ToArray())
            {
                if (_tweens.Contains(tween) && tween.Update(deltaTime))
                {
                    _tweens.Remove(tween);
                }
            }
        }
    }

    internal class DOTweenComponent : MonoBehaviour
    {
        private void Update()
        {
            DOTween.Update(Time.deltaTime);
        }
    }

    public static class ShortcutExtensions
    {
        /// <summary>
        /// Stops the target's tweens where they are; their OnComplete does not run.
        /// </summary>
        public static int DOKill(this Component target)
        {
            return DOTween.Kill(target);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                var start = target.localScale;
                return t => target.localScale = Vector3.Lerp(start, endValue, t);
            });
        }

        /// <summary>
        /// Turns the local euler angles themselves, so full turns beyond 360 are kept.
        /// </summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode)
        {
            return new Tweener(target, duration, () =>
            {
                var start = target.localEulerAngles;
                return t => target.localEulerAngles = Vector3.Lerp(start, endValue, t);
            });
        }

        public static Tweener DOLookAt(this Transform target, Vector3 towards, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                var start = target.rotation;
                var end = Quaternion.LookRotation(towards - target.position);
                return t => target.rotation = Quaternion.Slerp(start, end, t);
            });
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                var start = target.anchoredPosition.y;
                return t => target.anchoredPosition = new Vector2(target.anchoredPosition.x, Mathf.Lerp(start, endValue, t));
            });
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                var start = target.alpha;
                return t => target.alpha = Mathf.Lerp(start, endValue, t);
            });
        }
    }
}

namespace DG.Tweening.Core.Easing
{
    public static class EaseManager
    {
        public static float Evaluate(Ease ease, float time)
        {
            switch (ease)
            {
                case Ease.OutCirc:
                    time -= 1;
                    return Mathf.Sqrt(1 - time * time);
                default:
                    return time;
            }
        }
    }
}
