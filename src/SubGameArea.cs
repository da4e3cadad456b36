using UnityEngine;

/// <summary>
/// A part of a GameArea that keeps zombieCount zombies; totalCount is how many live there now.
/// </summary>
[System.Serializable]
public class SubGameArea
{
    public Bounds bounds;
    public int zombieCount;
    public int totalCount;
}
