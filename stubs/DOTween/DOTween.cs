// Stand-in for DOTween (DG.Tweening): a tween waits its delay, then moves its value from start to
// end over its duration, a step on each frame of the engine stand-in, then calls its callbacks.
// Linear, whatever the ease.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        Linear,
        InCirc,
        OutCirc,
        OutBounce
    }

    public class Tween
    {
        private static readonly List<Tween> s_running = new List<Tween>();

        private readonly float m_duration;
        private readonly Func<Action<float>> m_begin;
        private Action<float> m_step;
        private float m_delay;
        private float m_elapsed;
        private Action m_onUpdate;
        private Action m_onComplete;

        public float easePeriod;
        public float easeOvershootOrAmplitude;

        /// <summary>A tween whose step is made when it starts, from the values then.</summary>
        internal Tween(float duration, Func<Action<float>> begin)
        {
            m_duration = duration;
            m_begin = begin;
            if (s_running.Count == 0)
            {
                Player.Ticked += TickAll;
            }
            s_running.Add(this);
        }

        public bool IsComplete { get; private set; }

        public Tween SetEase(Ease ease)
        {
            return this;
        }

        public Tween SetDelay(float delay)
        {
            m_delay = delay;
            return this;
        }

        /// <summary>
        /// This stub ignores autoKill and always drops a finished tween from the running list.
        /// DOTween keeps a tween set not to auto-kill alive after it completes.
        /// </summary>
        public Tween SetAutoKill(bool autoKill = true)
        {
            return this;
        }

        public Tween OnUpdate(Action action)
        {
            m_onUpdate = action;
            return this;
        }

        public Tween OnComplete(Action action)
        {
            m_onComplete = action;
            return this;
        }

        public CustomYieldInstruction WaitForCompletion()
        {
            return new WaitUntil(() => IsComplete);
        }

        private void Tick(float deltaTime)
        {
            if (m_delay > 0f)
            {
                m_delay -= deltaTime;
                return;
            }
            if (m_step == null)
            {
                m_step = m_begin();
            }
            m_elapsed += deltaTime;
            float t = m_duration <= 0f ? 1f : Mathf.Clamp01(m_elapsed / m_duration);
            m_step(t);
            m_onUpdate?.Invoke();
            if (t >= 1f)
            {
                IsComplete = true;
                s_running.Remove(this);
                m_onComplete?.Invoke();
            }
        }

        private static void TickAll()
        {
            foreach (Tween tween in s_running.ToArray())
            {
                tween.Tick(Time.deltaTime);
            }
            if (s_running.Count == 0)
            {
                Player.Ticked -= TickAll;
            }
        }
    }

    public class Tweener : Tween
    {
        internal Tweener(float duration, Func<Action<float>> begin) : base(duration, begin)
        {
        }
    }

    public static class DOTween
    {
        public static Tweener To(Func<int> getter, Action<int> setter, int endValue, float duration)
        {
            return new Tweener(duration, () =>
            {
                int start = getter();
                return t => setter(Mathf.RoundToInt(start + (endValue - start) * t));
            });
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(duration, () =>
            {
                Vector3 start = target.position;
                return t => target.position = Vector3.Lerp(start, endValue, t);
            });
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(Vector3.one * endValue, duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(duration, () =>
            {
                Vector3 start = target.localScale;
                return t => target.localScale = Vector3.Lerp(start, endValue, t);
            });
        }

        /// <summary>Moves by the amount, adding each step to the position, so moves at once add up.</summary>
        public static Tweener DOBlendableMoveBy(this Transform target, Vector3 byValue, float duration, bool snapping = false)
        {
            // This stub ignores snapping and moves by fractional amounts. In DOTween, true snaps
            // the tweened values to whole numbers.
            return new Tweener(duration, () =>
            {
                float done = 0f;
                return t =>
                {
                    target.position += byValue * (t - done);
                    done = t;
                };
            });
        }
    }
}
