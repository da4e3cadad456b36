using UnityEngine;

/// <summary>
/// An item lying in the world. On the server it is registered under its UID until a player comes
/// within reach and takes it, or its timer runs out. On a client it shows the item until the
/// server reports it consumed or expired.
/// </summary>
public class ItemIcon : MonoBehaviour
{
    public static float PickupRange = 1.5f;

    public int UID;
    public int colorID;
    public Vector3 position;
    public Vector3 size;
    public bool isExpiring;

    public Item server_item;
    public int server_amount;

    bool isServerItem;
    int server_teamID = -1;
    string server_netID;
    float server_expireTime = -1f;

    Transform consumer;
    float desiredScale;

    /// <summary>
    /// Only the player with netID (when given) or members of teamID (when not -1) can take it. A
    /// timer of -1 keeps it until it is taken.
    /// </summary>
    public void server_setupItem(Item _item, int _materialID, int _teamID, string _netID, float _scale, int _colorID, float _timer)
    {
        isServerItem = true;
        server_item = _item;
        server_amount = _item.amount;
        server_teamID = _teamID;
        server_netID = _netID;
        colorID = _colorID;
        if (_timer > 0)
        {
            server_expireTime = Time.time + _timer;
        }
        transform.localScale = Vector3.one * _scale;
        size = Vector3.one * _scale;
        UID = GameController.GetItemUID();
        GameController.ItemsByUID.Add(UID, this);
    }

    /// <summary>
    /// A second copy of the same UID (the spawn and the join list both arrive) replaces the first.
    /// </summary>
    public void setupItem(int _colorID, float _scale, int _itemUID)
    {
        colorID = _colorID;
        UID = _itemUID;
        transform.localScale = Vector3.one * _scale;
        size = Vector3.one * _scale;
        desiredScale = _scale;
        ItemIcon old;
        if (GameController.ItemsByUID.TryGetValue(UID, out old) && old && old != this)
        {
            Destroy(old.gameObject);
        }
        GameController.ItemsByUID[UID] = this;
    }

    public void Consume(UnitPlayer _player)
    {
        unregister();
        consumer = _player ? _player.transform : null;
        desiredScale = 0f;
    }

    public void Expire()
    {
        unregister();
        isExpiring = true;
        desiredScale = 0f;
    }

    /// <summary>
    /// Removes the item from the world; on the server the clients are told that it is gone.
    /// </summary>
    public void destroy()
    {
        if (isServerItem && GameController.ItemsByUID.ContainsKey(UID))
        {
            GameNetworkManager.SendExpiredItem(UID);
        }
        unregister();
        Destroy(gameObject);
    }

    void Start()
    {
        position = transform.position - Vector3.up * (isServerItem ? size.y * 0.7f : 0f);
    }

    void Update()
    {
        if (isServerItem)
        {
            server_update();
            return;
        }
        if (desiredScale > 0f)
        {
            return;
        }
        if (consumer)
        {
            transform.position = Vector3.Lerp(transform.position, consumer.position, Time.deltaTime * 10f);
        }
        transform.localScale = Vector3.Lerp(transform.localScale, Vector3.zero, Time.deltaTime * 10f);
        if (transform.localScale.x < 0.05f)
        {
            Destroy(gameObject);
        }
    }

    void server_update()
    {
        if (isExpiring)
        {
            return;
        }
        if (server_expireTime > 0 && Time.time > server_expireTime)
        {
            isExpiring = true;
            destroy();
            return;
        }
        foreach (var kvp in GameNetworkManager.PlayersByNetID)
        {
            UnitPlayer player = kvp.Value;
            if (!player || !player.isReady || player.charLive == null || player.isStateIncapacitated())
            {
                continue;
            }
            if ((server_netID != null && kvp.Key != server_netID) || (server_teamID != -1 && player.charLive.teamID != server_teamID))
            {
                continue;
            }
            if (player.position.isNear(position, PickupRange) && server_pickUp(kvp.Key, player))
            {
                return;
            }
        }
    }

    /// <summary>
    /// Cash goes to the profile and health heals at once (not at full health); anything else goes
    /// into the inventory if there is room for all of it.
    /// </summary>
    bool server_pickUp(string _netID, UnitPlayer _player)
    {
        CharacterLive charLive = _player.charLive;
        GameItem gItem = GameController.DB.getItemByHash(server_item.hashID) as GameItem;
        if (gItem != null && gItem.type == ItemType.Cash)
        {
            GameNetworkManager.AdjustCash(_netID, server_item.getCashHealAmount() * server_amount);
        }
        else if (gItem != null && gItem.type == ItemType.Health)
        {
            if (charLive.healthPerc >= 1f)
            {
                return false;
            }
            charLive.adjustHealth(server_item.getCashHealAmount() * charLive.lvl * 0.55f * server_amount);
            GameNetworkManager.SendPlayerTile(_netID, _player.CUID);
        }
        else if (!charLive.addItem(server_item, server_amount, true) || !charLive.addItem(server_item, server_amount))
        {
            return false;
        }
        GameNetworkManager.SendConsumeItem(UID, _player.CUID);
        unregister();
        Destroy(gameObject);
        return true;
    }

    void unregister()
    {
        ItemIcon registered;
        if (GameController.ItemsByUID.TryGetValue(UID, out registered) && registered == this)
        {
            GameController.ItemsByUID.Remove(UID);
        }
    }
}
