// Stand-in for the SoundManager asset: plays named clips (Resources) on an AudioSource, keeps the music volume.
using System;
using UnityEngine;

public enum SoundDuckingSetting { DoNotDuck }

public static class SoundManager
{
    public static float musicVolume = 1f;

    public static AudioSource PlaySFX(string clipName)
    {
        return PlaySFX(clipName, false, 0f, float.MaxValue, float.MaxValue, Vector3.zero);
    }

    /// <summary>
    /// Delay, pitch, ducking and onEnd are ignored here: the clip starts at once at normal pitch
    /// and no callback runs, while the asset delays, pitches and calls onEnd.
    /// </summary>
    public static AudioSource PlaySFX(string clipName, bool loop, float delay, float volume, float pitch, Vector3 position,
        Action onEnd = null, SoundDuckingSetting ducking = SoundDuckingSetting.DoNotDuck, float duckVolume = 0f, float duckPitch = 1f)
    {
        var go = new GameObject("SFX " + clipName);
        go.transform.position = position;
        var source = Play(go.AddComponent<AudioSource>(), clipName, loop, volume);
        if (!loop)
            UnityEngine.Object.Destroy(go, source.clip != null ? source.clip.length : 0f);
        return source;
    }

    public static AudioSource PlaySFX(GameObject target, string clipName, bool loop, float delay, float volume, float pitch)
    {
        return Play(target.GetComponent<AudioSource>() ?? target.AddComponent<AudioSource>(), clipName, loop, volume);
    }

    public static void StopSFXObject(AudioSource source)
    {
        source.Stop();
    }

    public static void SetVolumeMusic(float volume)
    {
        musicVolume = volume;
    }

    static AudioSource Play(AudioSource source, string clipName, bool loop, float volume)
    {
        source.clip = Resources.Load<AudioClip>(clipName);
        source.loop = loop;
        source.volume = Mathf.Min(volume, 1f); // float.MaxValue: full volume
        source.Play();
        return source;
    }
}
