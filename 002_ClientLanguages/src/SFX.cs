using System;
using UnityEngine;

/// <summary>
/// Plays sounds at a position in the world; GameSFX adds the sound banks.
/// </summary>
public class SFX : MonoBehaviour
{
    public void play(AudioClip clip, float volume, float distance, Vector3 position)
    {
        throw new NotImplementedException();
    }

    public void play(GameSFX.SFXEntry entry, float volume, float distance, Vector3 position)
    {
        throw new NotImplementedException();
    }

    public void playItemCollect(Item item)
    {
        throw new NotImplementedException();
    }
}
