/*
 * Plays one looping music clip at a time on the required AudioSource and cross-fades between clips
 * in the music list using a small state machine. A play request records the target track and fades
 * the volume to 0. Update then moves the volume toward _desiredVolume, swaps the clip at the
 * silent point and fades back up to maxVolume, which is the master level multiplied by the music
 * option. One instance survives scene loads, and later copies remove themselves in Awake.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(AudioSource))]
public class GameMusic : MonoBehaviour
{
    public enum State
    {
        Stopped,
        FadeIn,
        Playing,
        FadeOut,
        FadeOutToStop,
    }

    static GameMusic inst;
    AudioSource _source;

    public State state = State.Stopped;
    public List<AudioClip> music;
    AudioClip nextTrack;
    
    
    
    /// <summary>
    /// The volume the current fade is moving toward.
    /// </summary>
    float _desiredVolume;
    /// <summary>
    /// Invoked once when a FadeOutToStop fade finishes, then cleared so it cannot fire again.
    /// </summary>
    System.Action _onAction;

    public static GameMusic instance
    {
        get
        {
            return inst;
        }
    }
    void Awake()
    {
        // The first instance is kept across scene loads, and any later duplicate destroys its own
        // GameObject so inst keeps pointing at the first.
        if (!inst)
        {
            DontDestroyOnLoad(gameObject);
            inst = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    AudioSource source
    {
        get
        {
            if(!_source)
            {
                _source = GetComponent<AudioSource>();
            }
            return _source;
        }
    }
    float volume
    {
        get
        {
            return source.volume;
        }
        set
        {
            source.volume = value;
        }
    }

    public float maxVolume
    {
        get
        {
            return GameOptions.SoundMaster * GameOptions.SoundMusic;
        }
    }
    /// <summary>
    /// Ignored on the server. Asking for the clip already playing, or already about to be swapped
    /// in, does nothing. Otherwise the current track fades to 0 before Update swaps in the new one.
    /// </summary>
    void play (int index)
    {
        if (GameNetworkManager.IsServer)
            return;

        //if music is the same, skip and continue playing
        var newTrack = music[index];
        if (newTrack == (nextTrack ?? source.clip)) return;

        nextTrack = newTrack;
        _desiredVolume = 0;
        state = State.FadeOut;
    }

    public static void Play(int index)
    {
        instance.play(index);
    }

    public static void PlayTension()
    {
        instance.play(0);
    }

    public static void PlaySwarm()
    {
        instance.play(1);
    }

    public static void RefreshVolume()
    {
        if (instance)
        {
            instance.refreshVolume();
        }
    }

    /// <summary>
    /// Applies at once while Playing, and as the target of a fade-in. A fade-out picks up
    /// maxVolume when the track swaps.
    /// </summary>
    public void refreshVolume()
    {
        if (state == State.Playing)
        {
            volume = maxVolume;
        }   
        if (state == State.FadeIn)
        {
            _desiredVolume = maxVolume;
        }
    }

    
    void Update()
    {
        if (state == State.FadeIn || state == State.FadeOut || state == State.FadeOutToStop)
        {
            // When the fade is close enough to its target, the volume snaps to the exact target
            // before the state advances.
            if (volume.IsApprox(_desiredVolume, 0.01f))
            {

                volume = _desiredVolume;
                if (state == State.FadeIn)
                {
                    // Clearing nextTrack makes later play calls compare against source.clip again.
                    nextTrack = null;
                    state = State.Playing;
                }
                if (state == State.FadeOut)
                {
                    // The clip is swapped only after the fade-out reaches silence, so the change
                    // is not heard as a cut.
                    source.clip = nextTrack;
                    source.loop = true;
                    source.Play();
                    _desiredVolume = maxVolume;
                    state = State.FadeIn;
                }
                if (state == State.FadeOutToStop)
                {
                    state = State.Stopped;

                    if (_onAction != null)
                    {
                        _onAction.Invoke();
                        _onAction = null;
                    }
                }
            }
            else
            {
                // Each frame closes deltaTime × 0.5 of the remaining gap. At 60 fps that is about
                // 0.83% per frame, so the distance to the target roughly halves every 1.4 seconds,
                // regardless of frame rate.
                volume = Mathf.Lerp(volume, _desiredVolume, Time.deltaTime * 0.5f);
            }
        }
    }

}
