using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// HUD bar whose fill animates; onFill runs when a fill animation ends.
/// </summary>
public class EnergyBar : MonoBehaviour
{
    public Image bar;
    public CanvasGroup cg;
    public bool visible;
    public Action onFill;

    public void setCurrentFill(float fill)
    {
        throw new NotImplementedException();
    }

    public void setDesiredFill(float fill)
    {
        throw new NotImplementedException();
    }

    public void setFills(float from, float to)
    {
        throw new NotImplementedException();
    }
}
