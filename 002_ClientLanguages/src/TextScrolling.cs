using System;
using UnityEngine;

/// <summary>
/// Text that floats over a target in the world.
/// </summary>
public class TextScrolling : MonoBehaviour
{
    public void setText(object target, Vector3 offset, string text, float scale, Color color, Transform parent)
    {
        throw new NotImplementedException();
    }
}
