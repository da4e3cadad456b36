using System;
using UnityEngine;

/// <summary>
/// The indicator icon over a unit's head.
/// </summary>
public class TDIcon : MonoBehaviour
{
    public IndicatorIcon type;

    public void setIcon(int icon)
    {
        throw new NotImplementedException();
    }

    public void animateScale(float from, float to, Action onDone)
    {
        throw new NotImplementedException();
    }
}
