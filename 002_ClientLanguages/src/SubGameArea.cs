using UnityEngine;

[System.Serializable]
public class SubGameArea
{
    public Bounds bounds;
    public int totalCount;
}
