using System;
using UnityEngine;

/// <summary>
/// A button that animates in and out, such as the buy button on the player tile.
/// </summary>
public class UIAnimatedButton : MonoBehaviour
{
    public void show(bool stay)
    {
        throw new NotImplementedException();
    }

    public void hide()
    {
        throw new NotImplementedException();
    }
}
