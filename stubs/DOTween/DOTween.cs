// Stand-in for DOTween (DG.Tweening): a tween moves its value from start to end over its duration,
// a step on each frame of the engine stand-in, then calls its callbacks. Linear, whatever the ease.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public class Tween
    {
        private static readonly List<Tween> s_running = new List<Tween>();

        private readonly float m_duration;
        private readonly Action<float> m_step;
        private float m_elapsed;

        public float easePeriod;
        public float easeOvershootOrAmplitude;

        internal Tween(float duration, Action<float> step)
        {
            m_duration = duration;
            m_step = step;
            if (s_running.Count == 0)
            {
                Player.Ticked += TickAll;
            }
            s_running.Add(this);
        }

        public bool IsComplete { get; private set; }

        public CustomYieldInstruction WaitForCompletion()
        {
            return new WaitUntil(() => IsComplete);
        }

        private static void TickAll()
        {
            foreach (Tween tween in s_running.ToArray())
            {
                tween.m_elapsed += Time.deltaTime;
                float t = tween.m_duration <= 0f ? 1f : Mathf.Clamp01(tween.m_elapsed / tween.m_duration);
                tween.m_step(t);
                if (t >= 1f)
                {
                    tween.IsComplete = true;
                    s_running.Remove(tween);
                }
            }
            if (s_running.Count == 0)
            {
                Player.Ticked -= TickAll;
            }
        }
    }

    public class Tweener : Tween
    {
        internal Tweener(float duration, Action<float> step) : base(duration, step)
        {
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = target.position;
            return new Tweener(duration, t => target.position = Vector3.Lerp(start, endValue, t));
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            Vector3 start = target.localScale;
            return new Tweener(duration, t => target.localScale = Vector3.Lerp(start, Vector3.one * endValue, t));
        }
    }
}
