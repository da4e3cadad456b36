using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays sounds at a position in the world; GameSFX adds the sound banks. Each sound gets its own
/// source at the position, which is removed when it ends. The volume is scaled by the options'
/// master and effects levels and falls linearly to nothing at distance from the camera.
/// </summary>
public class SFX : MonoBehaviour
{
    List<AudioSource> playing = new List<AudioSource>();

    public void play(AudioClip clip, float volume, float distance, Vector3 position)
    {
        if (GameOptions.instance)
        {
            volume *= GameOptions.SoundMaster * GameOptions.SoundSFX;
        }
        Camera listener = Camera.main;
        if (listener && distance > 0f)
        {
            volume *= 1f - Mathf.Clamp01(Vector3.Distance(listener.transform.position, position) / distance);
        }
        if (volume <= 0f) return;

        GameObject go = new GameObject("SFX " + (clip ? clip.name : ""));
        go.transform.position = position;
        AudioSource source = go.AddComponent<AudioSource>();
        source.clip = clip;
        source.volume = volume;
        source.Play();
        playing.Add(source);
    }

    public void play(GameSFX.SFXEntry entry, float volume, float distance, Vector3 position)
    {
        play(entry.clip, volume, distance, position);
    }

    /// <summary>
    /// On the server the sound goes to the clients, which play it at this object's position.
    /// </summary>
    public void playItemCollect(Item item)
    {
        GameSFX.Type type = GameSFX.Type.PickupItem;
        if (item is Weapon) type = GameSFX.Type.PickupWeapon;
        else if (item is Ammo) type = GameSFX.Type.PickupAmmo;

        if (GameNetworkManager.IsServer)
        {
            GameNetworkManager.NetPlay((int)type, -1, 1f, 150f, transform.position);
            return;
        }
        play(GameSFX.GetEntryByType(type), 1f, 150f, transform.position);
    }

    void Update()
    {
        for (int i = playing.Count - 1; i > -1; i--)
        {
            AudioSource source = playing[i];
            if (!source || !source.isPlaying)
            {
                if (source) Destroy(source.gameObject);
                playing.RemoveAt(i);
            }
        }
    }
}
