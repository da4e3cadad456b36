using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Slot i shows Inventory[i]. Slots from Inventory.Count onward are shown locked.
/// </summary>
public class UIInventory : UIWindow
{
    private static UIInventory inst;
    public List<UISlot> slots;
    public List<InventoryItem> _inventory = new List<InventoryItem>();
    public Transform gridParent;
    public UIButton buttonUse;

    public static UIInventory instance
    {
        get
        {
            return inst;
        }
    }

    public static List<InventoryItem> Inventory
    {
        get
        {
            return instance._inventory;
        }
    }

    public static bool IsVisible()
    {
        // Compares the target alpha, so this is true while the window is still fading in.
        return instance.desiredAlpha == 1f;
    }

    public static void Show()
    {
        PopulateClient();
        instance.show(GameUISFX.Type.WindowOpen);

		GameUI.instance.showAllBuyButtons();
    }

    public static void Hide()
    {
		GameUI.instance.hideAllBuyButtons();
        instance.hide();
    }

    private void Awake()
    {
        inst = this;
    }

    public void RunFunction(string s)
    {
        switch (s)
        {
            case "Hide": hide(); break;

            case "Unlock":
                unlockSlots();
                break;
        }
    }

    private void destroyAll()
    {
        foreach (UISlot slot in slots)
        {
            if (slot.icon)
            {
                slot.icon.destroyIcon();
            }
        }
    }

	private void unlockSlots()
    {
        // The first five entries are assumed free and each extra costs 50 more. With 7 entries the
        // next slot costs (7 - 5) * 50 = 100.
        float _cost = (Inventory.Count - 5)*50f;
        string _txtContent = "You can unlock additional inventory slots by spending in-game currency.\n\n"
            + "To unlock an extra slot it will cost:\n\n"
            + "<color=white><align=center><size=140%>$" + _cost + "</size></align></color>\n\n"
            + "You can find more currency around the wastelands or buy it using the 'BUY!' button in the top-right corner of the sceeen.";

        UIMessage.ShowMessage("Unlock Inventory Slots!", _txtContent, GameUISFX.Type.OK, delegate
        {
            GameNetworkManager.SendUnlockInventory();
        });
    }

    public static void Refresh()
    {
        //refresh all item counts
        for (int i = 0; i < instance.slots.Count; i++)
        {
            UISlot _slot = instance.slots[i];
            if(_slot.icon)
            {
                _slot.icon.refresh();
            }
        }

        List<UISlot> equipSlots = GameUI.instance.equipmentSlots;
        for (int i = 0; i < equipSlots.Count; i++)
        {
            UISlot _slot = equipSlots[i];
            if (_slot.icon)
            {
                _slot.icon.refresh();
            }
        }
    }

    //Server side set up...?
    public static void Populate(CharacterLive cl)
    {
        // Rebuilds the slot list when it is missing or its length differs from inventorySlots,
        // then places any unplaced items.
        if (cl.inventoryHashs == null || cl.inventoryHashs.Count != cl.inventorySlots)
        {
            InitCharacterSlots(cl);
        }

        getNewItems(cl);
    }

    //When the window gets show, sync server inventory with local and visa versa
    public static void PopulateClient()
    {
        //First Destroy all the icons and clear the slots of all hash ids
        instance.destroyAll();

        //set the slot indexes
        for (int i = 0; i < instance.slots.Count; i++)
        {
            UISlot _slot = instance.slots[i];
            _slot.index = i;
        }

        //Set all the slots as locked
        for(int i = Inventory.Count; i < instance.slots.Count; i++)
        {
            UISlot _slot = instance.slots[i];
            _slot.showLocked();
        }

        for (int i = 0; i < Inventory.Count; i++)
        {
            UISlot _slot = instance.slots[i];
            _slot.showUnlocked(); //Set the slot as unlocked (as oppopsed to transparent for slots > inventory count)

            InventoryItem item = Inventory[i];
            switch (item.hashID)
            {
                case -1:
                    continue; //empty slot (due to sending only one item, create empty items so all the indexes remain the same)
                default:
                    //The client should have no knowledge of what ID numbers are being used server-side...
                    UIIcon _icon = GameUI.SpawnInventoryIcon(item.hashID, item.quantity, false, false);
                    // The spawned icon carries only the hash. The unique ID is set here so use()
                    // sends it.
                    _icon.itemUniqueID = item.uniqueID;
                    _slot.dropIcon(_icon);
                    break;
            }
			
        }
    }

    public static void InitCharacterSlots(CharacterLive cl)
    {
        if (cl.inventoryHashs == null) cl.inventoryHashs = new List<int>(); //THIS SHOULDN'T BE ANYTHING OTHER THAN EMPTY

        // Pads with -1 (empty) up to inventorySlots. A negative remainder adds nothing and leaves
        // a longer list as it is.
        int _remainder = cl.inventorySlots - cl.inventoryHashs.Count;
        for (int i = 0; i < _remainder; i++)
        {
            cl.inventoryHashs.Add(-1);
        }

        for(int i = 0; i < cl.inventoryHashs.Count; i++)
        {
            // Values below 999 are hashes. Larger ones are unique IDs and are reset to -1 when the
            // character no longer has that item.
            if (cl.inventoryHashs[i] < 999) continue; //Actual hash (not unqiue id) skip it
            Item item = cl.getItemByUID(cl.inventoryHashs[i]);
            if (item == null) cl.inventoryHashs[i] = -1;
        }
    }

    //Whenever we try to add an item, give the next free space
    private static void getNewItems(CharacterLive cl)
    {
        for (int i = 0; i < cl.inventory.Count; i++)
        {
            Item _item = cl.inventory[i];
            // Items with iHashIndex -1 have no slot yet. Each takes the next free entry, which is
            // overwritten with its UID.
            if (_item.iHashIndex != -1) continue; //skip

            //Swap out hash id (-1) with the uniqueID at the same time
            _item.iHashIndex = cl.inventoryHashs.replaceNextFree(_item.UID);
        }
    }

	public static UIIcon DuplicateIcon(UIIcon icon)
    {
        // The copy shares the original's slot reference but is not placed in that slot.
        UIIcon _ico = GameUI.SpawnInventoryIcon(icon.itemHashID, icon.itemQuantity, true, false);
        _ico.slot = icon.slot;
        return _ico;
    }

}
