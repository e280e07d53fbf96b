// Stand-in for the GoKit tween library (Go, Tween, TweenConfig, LoopType, transform extensions): Vector3 properties moved over frames by reflection.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public enum LoopType
{
    RestartFromBeginning,
    PingPong
}

public class TweenConfig
{
    internal class Prop
    {
        public string name;
        public Vector3 value;
        public bool relative;
    }

    internal List<Prop> props = new List<Prop>();
    internal int iterations = 1;
    internal LoopType loopType = LoopType.RestartFromBeginning;
    internal bool isFrom;

    public TweenConfig localPosition(Vector3 endValue, bool isRelative = false)
    {
        props.Add(new Prop { name = "localPosition", value = endValue, relative = isRelative });
        return this;
    }

    public TweenConfig scale(Vector3 endValue, bool isRelative = false)
    {
        props.Add(new Prop { name = "localScale", value = endValue, relative = isRelative });
        return this;
    }

    public TweenConfig scale(float endValue, bool isRelative = false)
    {
        return scale(new Vector3(endValue, endValue, endValue), isRelative);
    }

    public TweenConfig setIterations(int iterations, LoopType loopType)
    {
        this.iterations = iterations;
        this.loopType = loopType;
        return this;
    }
}

public abstract class AbstractTween
{
    protected float duration;
    protected float elapsed;
    protected int iterations;
    protected LoopType loopType;
    protected Action<AbstractTween> onComplete;
    internal bool done;
    public bool autoRemoveOnComplete = true;

    public void setOnCompleteHandler(Action<AbstractTween> onComplete)
    {
        this.onComplete = onComplete;
    }

    public void restart()
    {
        elapsed = 0f;
        done = false;
        Go.Add(this);
        Apply(0f);
    }

    internal bool Step(float dt)
    {
        if (done) return true;
        if (!TargetAlive()) return true;
        elapsed += dt;
        // An iterations value below 1 plays once here, whereas GoKit treats -1 as looping forever,
        // so setIterations(-1, LoopType.PingPong) goes out once and stops.
        int n = Math.Max(1, iterations);
        float total = duration * n;
        float t = Math.Min(elapsed, total);
        int it = duration <= 0f ? n - 1 : Math.Min((int)(t / duration), n - 1);
        float f = duration <= 0f ? 1f : (t - it * duration) / duration;
        if (loopType == LoopType.PingPong && it % 2 == 1) f = 1f - f;
        Apply(f);
        if (elapsed < total) return false;
        done = true;
        if (onComplete != null) onComplete(this);
        return autoRemoveOnComplete;
    }

    internal abstract bool TargetAlive();
    internal abstract void Apply(float f);
    internal abstract bool Targets(object target);
}

public class Tween : AbstractTween
{
    object target;
    PropertyInfo[] infos;
    Vector3[] from;
    Vector3[] to;

    public Tween(object target, float duration, TweenConfig config)
    {
        this.target = target;
        this.duration = duration;
        iterations = config.iterations;
        loopType = config.loopType;
        int n = config.props.Count;
        infos = new PropertyInfo[n];
        from = new Vector3[n];
        to = new Vector3[n];
        for (int i = 0; i < n; i++)
        {
            TweenConfig.Prop p = config.props[i];
            infos[i] = target.GetType().GetProperty(p.name);
            Vector3 now = (Vector3)infos[i].GetValue(target, null);
            Vector3 other = p.relative ? new Vector3(now.x + p.value.x, now.y + p.value.y, now.z + p.value.z) : p.value;
            from[i] = config.isFrom ? other : now;
            to[i] = config.isFrom ? now : other;
        }
        Apply(0f);
    }

    internal override bool TargetAlive()
    {
        UnityEngine.Object o = target as UnityEngine.Object;
        return !ReferenceEquals(target, null) && (ReferenceEquals(o, null) || o != null);
    }

    internal override void Apply(float f)
    {
        for (int i = 0; i < infos.Length; i++)
        {
            Vector3 a = from[i], b = to[i];
            infos[i].SetValue(target, new Vector3(a.x + (b.x - a.x) * f, a.y + (b.y - a.y) * f, a.z + (b.z - a.z) * f), null);
        }
    }

    internal override bool Targets(object t) { return ReferenceEquals(target, t); }
}

public static class Go
{
    static List<AbstractTween> tweens = new List<AbstractTween>();

    public static Tween to(object target, float duration, TweenConfig config)
    {
        Tween t = new Tween(target, duration, config);
        Add(t);
        return t;
    }

    public static Tween from(object target, float duration, TweenConfig config)
    {
        config.isFrom = true;
        return to(target, duration, config);
    }

    public static void killAllTweensWithTarget(object target)
    {
        tweens.RemoveAll(t => t.Targets(target));
    }

    internal static void Add(AbstractTween t)
    {
        PluginLoop.Ensure();
        if (!tweens.Contains(t)) tweens.Add(t);
    }

    internal static void Clear() { tweens.Clear(); }

    internal static void Update(float dt)
    {
        foreach (AbstractTween t in tweens.ToArray())
        {
            if (tweens.Contains(t) && t.Step(dt)) tweens.Remove(t);
        }
    }
}

public static class GoKitTransformExtensions
{
    public static Tween localPositionTo(this Transform self, float duration, Vector3 endValue, bool isRelative = false)
    {
        return Go.to(self, duration, new TweenConfig().localPosition(endValue, isRelative));
    }

    public static Tween scaleTo(this Transform self, float duration, Vector3 endValue, bool isRelative = false)
    {
        return Go.to(self, duration, new TweenConfig().scale(endValue, isRelative));
    }

    public static Tween scaleFrom(this Transform self, float duration, Vector3 startValue, bool isRelative = false)
    {
        return Go.from(self, duration, new TweenConfig().scale(startValue, isRelative));
    }
}
