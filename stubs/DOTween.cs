// Small working replacement for DOTween (an outside tweening package): the calls the project
// makes. Tweens advance with the engine stand-in's frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
    public delegate void TweenCallback();

    /// <summary>
    /// Only these two eases exist here, and there is no SetEase, so every tween keeps the default
    /// ease it had when created; DOTween's Ease enum has many more values, and each tween can pick
    /// its own.
    /// </summary>
    public enum Ease { InOutSine, OutQuad }

    public class Tweener
    {
        internal float delay, duration, elapsed;
        internal Ease ease = DOTween.defaultEaseType;
        internal Action begin;
        internal Action<float> apply;
        internal TweenCallback onComplete;
        bool begun;

        public Tweener SetDelay(float seconds) { delay = seconds; return this; }
        public Tweener OnComplete(TweenCallback action) { onComplete = action; return this; }

        // Returns true when finished.
        internal bool Advance(float dt)
        {
            if (delay > 0) { delay -= dt; if (delay > 0) return false; dt = -delay; delay = 0; }
            if (!begun) { begun = true; begin(); }
            elapsed += dt;
            float t = duration <= 0 ? 1 : Math.Min(1, elapsed / duration);
            apply(Eased(t));
            if (t < 1) return false;
            onComplete?.Invoke();
            return true;
        }

        float Eased(float t) => ease switch
        {
            Ease.InOutSine => -(float)(Math.Cos(Math.PI * t) - 1) / 2,
            _ => 1 - (1 - t) * (1 - t),
        };
    }

    public static class DOTween
    {
        static readonly List<Tweener> tweens = new List<Tweener>();
        public static Ease defaultEaseType = Ease.OutQuad;

        /// <summary>
        /// DOTween.Init takes optional settings and returns an init object; this one takes none and
        /// returns nothing.
        /// </summary>
        public static void Init()
        {
            // After an engine reset the updater is gone, and so are the tweens of the old run.
            if (Engine.Updaters.Contains(Update)) return;
            tweens.Clear();
            Engine.Updaters.Add(Update);
        }

        static readonly Action Update = () =>
        {
            foreach (var t in tweens.ToArray()) if (t.Advance(Time.deltaTime)) tweens.Remove(t);
        };

        static Tweener Add<T>(DOGetter<T> getter, Func<T, float, T> lerp, DOSetter<T> setter, float duration)
        {
            Init();
            T from = default;
            var tween = new Tweener { duration = duration };
            tween.begin = () => from = getter();
            tween.apply = t => setter(lerp(from, t));
            tweens.Add(tween);
            return tween;
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            Add(getter, (from, t) => from + (endValue - from) * t, setter, duration);

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) =>
            Add(getter, (from, t) => Color.Lerp(from, endValue, t), setter, duration);

        public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration) =>
            Add(getter, (from, t) => new Color(from.r, from.g, from.b, from.a + (endValue - from.a) * t), setter, duration);
    }
}
