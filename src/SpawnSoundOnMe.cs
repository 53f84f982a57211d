/*
 * Plays a named sound effect while this object is active. Start marks the component as set up and
 * plays the sound, and later OnEnable calls replay it. The _isInited flag stops OnEnable, which
 * Unity runs before Start on first activation, from playing the sound twice. OnDisable optionally
 * stops the sound, and when fadeMusic is set, the music is muted during playback and its volume is
 * set back to 1 on disable.
 */
using UnityEngine;

public class SpawnSoundOnMe : MonoBehaviour {
	
	public string			    soundName;
	public bool                 loop = true;
	public bool			        fadeMusic;
	public bool                 is2DSound;
    public bool                 stopSoundOnDisable = true;
    private AudioSource         _audio;
    /// <summary>
    /// Stays false until Start has run once.
    /// </summary>
    private bool _isInited;

	void Start ()
    {
        _isInited = true;
        PlaySound();        
    }

    void OnDisable()
    {
        if (stopSoundOnDisable && _audio != null)
        {
            SoundManager.StopSFXObject(_audio);
        }
        if(fadeMusic)
        {
            SoundManager.SetVolumeMusic(1f);
        }
    }

    void OnEnable()
    {
        if(_isInited)
        {
            PlaySound();
        }
    }

    void PlaySound()
    {
        if(is2DSound)
        {
            // A 2D sound is not attached to this object and is given a zero position.
            _audio = SoundManager.PlaySFX(soundName, loop, 0f, float.MaxValue, float.MaxValue, new Vector3());
        }
        else
        {
            // A 3D sound is attached to this game object.
            _audio = SoundManager.PlaySFX(gameObject, soundName, loop, 0f, float.MaxValue, float.MaxValue); 
        }        

        if(fadeMusic)
        {
            SoundManager.SetVolumeMusic(0f);
        }
    }
}
