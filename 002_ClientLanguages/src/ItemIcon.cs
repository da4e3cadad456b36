using UnityEngine;

public class ItemIcon : MonoBehaviour
{
    public int UID;
    public int colorID;
    public Vector3 position;
    public Vector3 size;
    public bool isExpiring;

    public Item server_item;
    public int server_amount;

    public void server_setupItem(Item _item, int _materialID, int _teamID, string _netID, float _scale, int _colorID, float _timer)
    {
        throw new System.NotImplementedException();
    }

    public void setupItem(int _colorID, float _scale, int _itemUID)
    {
        throw new System.NotImplementedException();
    }

    public void Consume(UnitPlayer _player)
    {
        throw new System.NotImplementedException();
    }

    public void Expire()
    {
        throw new System.NotImplementedException();
    }

    public void destroy()
    {
        throw new System.NotImplementedException();
    }
}
