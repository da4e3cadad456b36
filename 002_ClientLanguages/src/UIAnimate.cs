using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tweens its object from one value to another and calls back when it ends.
/// </summary>
public class UIAnimate : MonoBehaviour
{
    public Image image;

    public void animate(float from, float to, Action onDone = null)
    {
        throw new NotImplementedException();
    }
}
