/*
 * Plays UI sounds through a small pool of `AudioSource` channels, created on demand under a child
 * object made in `Start`. When `MaxChannels` sources are already playing, a new sound is dropped.
 * `Update` destroys each channel once it stops, freeing its place.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameUISFX : MonoBehaviour {
    public enum Type { DropItem, Purchase, Error, Button, WindowOpen, OK, Button2 };

    private static GameUISFX inst;
    public List<AudioClip> allUISFX;
    public int MaxChannels = 4;
    private Transform channelParent;
    List<AudioSource> channels = new List<AudioSource>();

    public static GameUISFX instance { get { return inst; } }

    void Awake()
    {
        inst = this;
    }

    void Start()
    {
        Transform t = new GameObject().transform;
        t.name = "SFX Channel Parent";
        t.setParent(transform);
        channelParent = t;
    }

    AudioSource createChannel()
    {
        if (channels.Count >= MaxChannels)
        {
            return null; }
        AudioSource src;
        GameObject channel = new GameObject();
        channel.name = "SFX Channel " + (channels.Count + 1);
        channel.transform.setParent(channelParent);
        src = channel.AddComponent<AudioSource>();
        channels.Add(src);
        return src;
    }

    /// <summary>
    /// The enum value is used as the index into `allUISFX`, so the list order must match the enum
    /// order. Nothing plays when no instance exists.
    /// </summary>
    public static void Play(Type type) // serialized field from UI script
    {
        if (instance)
            instance.play(instance.allUISFX[(int)type]);
    }

    void play(AudioClip clip)
    {
        float volume = 0.6f;
        AudioSource channel = createChannel();
        if(channel == null){ return; }
        channel.clip = clip;
        if (GameOptions.instance)
        {
            // With `SoundMaster` 1 and `SoundUI` 3 this gives 0.6, the same as the default used
            // when no options object exists.
            volume = GameOptions.SoundMaster * (GameOptions.SoundUI*0.2f);
        }
        channel.volume = volume;
        channel.Play();
    }

    void Update()
    {
        // Iterates backward so removing a finished channel does not skip the next one.
        for (int i = channels.Count - 1; i > -1; i--)
        {
            AudioSource channel = channels[i];
            if (channel)
            {
                if (!channel.isPlaying)
                {
                    Destroy(channel.gameObject);
                    channels.Remove(channel);
                }
            }
        }
    }
}
