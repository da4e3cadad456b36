using UnityEngine;

public class ItemPlacement : MonoBehaviour
{
    public void spawnItem()
    {
        throw new System.NotImplementedException();
    }
}
