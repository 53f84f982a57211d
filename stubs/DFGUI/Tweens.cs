// Stand-in for DFGUI's tweens: a tween plays over its Length in game time (driven by Update) and
// raises TweenCompleted; a group plays its tweens together and completes when all have.
using System.Collections.Generic;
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

/// <summary>Plays over Length seconds (nothing here reads the value it would move).</summary>
public class dfTweenFloat : dfTweenPlayableBase
{
    [SerializeField] protected float length = 1f;

    float elapsed;

    public float Length { get { return length; } set { length = Mathf.Max(0f, value); } }

    public override void Play()
    {
        elapsed = 0f;
        IsPlaying = true;
    }

    void Update()
    {
        if (!IsPlaying) return;
        elapsed += Time.deltaTime;
        if (elapsed >= length) Complete();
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
