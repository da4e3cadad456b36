using UnityEngine;

/// <summary>
/// Something a floating energy bar follows, such as a unit's health bar.
/// </summary>
public interface IDamageable
{
    Transform transform { get; }
}
