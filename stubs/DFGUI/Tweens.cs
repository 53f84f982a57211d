// Stand-in for DFGUI's tweens: a tween plays over its Length in game time (driven by Update) and
// raises TweenCompleted; a group plays its tweens together and completes when all have.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public delegate void TweenNotification(dfTweenPlayableBase sender);

public abstract class dfTweenPlayableBase : MonoBehaviour
{
    public event TweenNotification TweenCompleted;

    public bool IsPlaying { get; protected set; }

    public abstract void Play();

    protected void Complete()
    {
        IsPlaying = false;
        if (TweenCompleted != null) TweenCompleted(this);
    }
}

/// <summary>Moves a float from StartValue to EndValue over Length seconds; when a target is set,
/// the value is written to its field or property named by TargetMember (e.g. a control's Opacity).</summary>
public class dfTweenFloat : dfTweenPlayableBase
{
    [SerializeField] protected float length = 1f;
    public float StartValue;
    public float EndValue = 1f;
    public Component Target;
    public string TargetMember = "";

    float elapsed;

    public float Length { get { return length; } set { length = Mathf.Max(0f, value); } }
    public float Value { get; private set; }

    public override void Play()
    {
        elapsed = 0f;
        IsPlaying = true;
        Apply(StartValue);
    }

    void Update()
    {
        if (!IsPlaying) return;
        elapsed += Time.deltaTime;
        float t = length <= 0f ? 1f : Mathf.Clamp01(elapsed / length);
        Apply(StartValue + (EndValue - StartValue) * t);
        if (t >= 1f) Complete();
    }

    void Apply(float v)
    {
        Value = v;
        if (Target == null || string.IsNullOrEmpty(TargetMember)) return;
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        var p = Target.GetType().GetProperty(TargetMember, flags);
        if (p != null) { p.SetValue(Target, v); return; }
        var f = Target.GetType().GetField(TargetMember, flags);
        if (f != null) f.SetValue(Target, v);
    }
}

public class dfTweenGroup : dfTweenPlayableBase
{
    public List<dfTweenPlayableBase> Tweens = new List<dfTweenPlayableBase>();

    public override void Play()
    {
        IsPlaying = true;
        foreach (var t in Tweens) if (t != null) t.Play();
    }

    void Update()
    {
        if (!IsPlaying) return;
        foreach (var t in Tweens) if (t != null && t.IsPlaying) return;
        Complete();
    }
}
