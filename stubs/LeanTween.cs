// Stand-in for the LeanTween tween library (not its code): value and scaleY tweens that advance with
// the player loop, with the easing, ping-pong, pause, cancel and callbacks the scripts call.
using System;
using System.Collections.Generic;
using UnityEngine;

public class LTDescr
{
    public int id;
    internal GameObject target;
    internal float from, to, time, elapsed;
    internal bool pingPong, paused;
    internal Func<float, float> ease = t => t;
    internal Action<float> onUpdate;
    internal Action onComplete;

    public LTDescr setEaseOutQuad() { ease = t => t * (2f - t); return this; }
    public LTDescr setEaseInQuad() { ease = t => t * t; return this; }
    public LTDescr setLoopPingPong() { pingPong = true; return this; }
    public LTDescr setOnUpdate(Action<float> action) { onUpdate = action; return this; }
    public LTDescr setOnComplete(Action action) { onComplete = action; return this; }
    /// <summary>
    /// The stub has no resume, so a paused tween stays still until it is cancelled or its target is
    /// destroyed; LeanTween's LTDescr also offers resume.
    /// </summary>
    public LTDescr pause() { paused = true; return this; }
}

public static class LeanTween
{
    internal static readonly List<LTDescr> tweens = new List<LTDescr>();
    private static int lastId;

    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        var tween = new LTDescr { id = ++lastId, target = gameObject, from = from, to = to, time = time };
        tweens.Add(tween);
        return tween;
    }

    public static LTDescr scaleY(GameObject gameObject, float to, float time) =>
        value(gameObject, gameObject.transform.localScale.y, to, time)
            .setOnUpdate(y => gameObject.transform.localScale.y = y);

    public static void cancel(int id) => tweens.RemoveAll(tween => tween.id == id);

    /// <summary>One frame's step; a ping-pong tween goes to its end and back without end.</summary>
    internal static void Advance()
    {
        foreach (LTDescr tween in tweens.ToArray())
        {
            if (tween.target.destroyed)
            {
                tweens.Remove(tween);
                continue;
            }
            if (tween.paused)
                continue;
            tween.elapsed += Time.deltaTime;
            float progress = tween.elapsed / tween.time;
            bool done = !tween.pingPong && progress >= 1f;
            if (tween.pingPong)
                progress = progress % 2f > 1f ? 2f - progress % 2f : progress % 2f;
            tween.onUpdate?.Invoke(tween.from + (tween.to - tween.from) * tween.ease(Mathf.Clamp(progress, 0f, 1f)));
            if (!done)
                continue;
            tweens.Remove(tween);
            tween.onComplete?.Invoke();
        }
    }
}
