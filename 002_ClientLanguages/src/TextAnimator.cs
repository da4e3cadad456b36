using System;
using UnityEngine;
using TMPro;

/// <summary>
/// Animated HUD text.
/// </summary>
public class TextAnimator : MonoBehaviour
{
    public TextMeshProUGUI tx;

    public void animate(float seconds)
    {
        throw new NotImplementedException();
    }

    public void showFor(float seconds)
    {
        throw new NotImplementedException();
    }
}
