using UnityEngine;

/// <summary>
/// Scene marker for an item that lies in the level from the start; the server spawns it here.
/// </summary>
public class ItemPlacement : MonoBehaviour
{
    public int itemID = -1;
    public int amount = 1;

    public void spawnItem()
    {
        ItemIcon icon = GameController.SpawnItem(itemID, transform.position);
        if (icon)
        {
            icon.server_amount = amount;
        }
    }
}
