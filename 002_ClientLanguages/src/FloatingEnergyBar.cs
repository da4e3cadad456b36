using System;
using UnityEngine;

/// <summary>
/// A bar that floats over a target in the world, such as a health bar.
/// </summary>
public class FloatingEnergyBar : MonoBehaviour
{
    public void show(IDamageable target, Vector3 offset, float fill, Color color, float time, Vector2 size, string text, Transform parent)
    {
        throw new NotImplementedException();
    }
}
