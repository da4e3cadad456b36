using System;
using UnityEngine;

/// <summary>
/// Restarts the game after the patcher has updated it.
/// </summary>
public class RestartApp : MonoBehaviour
{
    public static RestartApp instance;

    private void Awake()
    {
        instance = this;
    }

    public void GameWasUpdated()
    {
        throw new NotImplementedException();
    }
}
