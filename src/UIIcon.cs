/*
 * Draggable inventory icon holding an item's hash, unique id and quantity. Dragging reparents it
 * to the base canvas. At drag end it is either left where a drop put it, returned to its slot,
 * removed from the equipment bar, or dropped into the world through a network message. Two clicks
 * within 0.2 s send a use request.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class UIIcon : UIHighlight, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerClickHandler
{
    /// <summary>
    /// Shared by all icons: the deadline before which a second click counts as a double click.
    /// </summary>
    public static float doubleClickTime;
    private CanvasGroup _cg;
    /// <summary>
    /// Only one icon can be dragged at a time; cleared in OnEndDrag.
    /// </summary>
    public static UIIcon IconBeingDragged;
    public bool isEquipmentIcon;
    public bool isLocked;
    //Item info
    public int itemHashID;
    public int itemUniqueID;
    public int itemQuantity;
    public UISlot slot;
    //Graphics
    public Image image;
    public TextMeshProUGUI tx;

    private CanvasGroup cg
    {
        get
        {
            if (!_cg) _cg = GetComponent<CanvasGroup>();
            return _cg;
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
		if (isLocked) return;
		if (IconBeingDragged) return; //already dragging...

		resetHighlight();
        // Raycasts are turned off so pointer events reach whatever lies under the icon during the
        // drag.
        cg.blocksRaycasts = false;
        transform.SetAsLastSibling();
        // Moved to the end of the base canvas so it draws over the slots while following the
        // mouse.
        transform.setParent(GameUI.instance.baseCanvas);

        IconBeingDragged = this;
    }

    public void OnDrag(PointerEventData eventData)
    {
		if (isLocked) return;
        transform.position = Input.mousePosition;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
		if (isLocked) return;
		// If it is still under the base canvas set in OnBeginDrag, the drop left it unplaced.
		if (transform.parent == GameUI.instance.baseCanvas)
        {
            //It hasn't been placed on any slot
            string _netID = UnitHuman.LocalPlayer.netID;

            //if this is an Equipment Icon
            if (isEquipmentIcon)
            {
                //Remove from the inventory bar
                GameNetworkManager.RemoveFromEquipmentBar(_netID, slot.index);
                destroyIcon();
            }
            else if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
            {
                //we are dragging over a UI element
                slot.dropIcon(this);
            }
            else
            {
                //Yep, legit drop it...
                Item _item = GameController.DB.getItemByHash(itemHashID);
                // Captured now so a confirmed weapon drop uses the position at drag end, not the
                // position when the dialog closes.
                Vector3 _position = UnitHuman.LocalPlayer.clientData.position;

                if (_item is QuestItem)
                {
                    //Can't Drop Quest Items!
                    slot.dropIcon(this);
                }
                else if (_item is Weapon)
                {
                    //Holup! you really wanna drop ya weapon, son!?
                    destroyIcon();
                    // The icon is destroyed before the player answers; cancelling requests the
                    // inventory again instead of dropping the item.
                    UIMessage.ShowMessage("Hold up!", "Did you really want to throw your " + _item.name + " onto the floor?", GameUISFX.Type.WindowOpen, delegate
                    {
                        dropItem(_netID, _position);
                    },
                    delegate
                    {
                        GameNetworkManager.GetInventory(_netID);
                    });
                }
                else
                {
                    dropItem(_netID, _position);
                    destroyIcon();
                }
            }
        }

        // Restores raycasts and frees the drag on every unlocked path, including after
        // destroyIcon.
        cg.blocksRaycasts = true;
        IconBeingDragged = null;
    }

    private void dropItem(string _netID, Vector3 _position)
    {
        CustomMessage.DropInventoryItem msg = new CustomMessage.DropInventoryItem();
        msg.itemUID = itemUniqueID;
        msg.netID = _netID;
        msg.position = _position;
        GameNetworkManager.SendDropIventoryItem(msg);
    }

    public void setupIcon(int _hashID, int _quant)
    {
        Item _item = GameController.DB.getItemByHash(_hashID);
        ResourceHolder _resource = GameResources.Prefabs[_item.resourceID];

        itemHashID = _hashID;
        itemQuantity = _quant;
        image.sprite = _resource.sprite;

        refresh();
    }

    public void refresh()
    {
        tx.text = itemQuantity.ToString();
        // The count is shown only for stacks of two or more.
        tx.enabled = itemQuantity > 1;
    }

    public void destroyIcon()
    {
        // Clears the slot's reference first so the slot does not keep pointing at a destroyed
        // icon.
        slot.icon = null;
        Destroy(gameObject);
    }
    
    public void OnPointerClick(PointerEventData eventData)
    {
        // Example: a click at 10.00 sets the deadline to 10.20, and a second click at 10.15 calls
        // use().
        if(Time.unscaledTime < doubleClickTime)
        {
            use();
        }
        else
        {
            doubleClickTime = Time.unscaledTime + 0.2f;
        }
    }

    public void use()
    {
		if (isLocked) return;
		string _netID = UnitHuman.LocalPlayer.netID;
        // A unique id of -1 means the item has none, so the hash id is sent instead.
        if(itemUniqueID == -1)
        {
            GameNetworkManager.UseInventoryItem(_netID, itemHashID);
        }
        else
        {
            GameNetworkManager.UseInventoryItem(_netID, itemUniqueID);
        }
    }

}
