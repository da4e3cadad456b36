using System.Collections.Generic;
using UnityEngine;
using static Example.Kit;

namespace Example
{
    // The match scene's shop and inventory beyond the generic filling: the shop window (canvasShop) holds the item
    // view (canvasItem) and the upgrade panel (canvasMod) with their texts and buttons, the buttons' messages, the
    // upgrade rows' prefab, the weapons' preview models with a child per attachment, the trader's sale list, the
    // HUD's inventory button and some cash lying at (6, 0, -6). Inventory icons show the item's name as their
    // sprite and have the canvas group that a drag turns off. The sound banks (pick-ups and cash changes play one)
    // get a clip per sound type.
    public static partial class Scenes
    {
        public static void Shop(Database db, GameResources resources)
        {
            UIShop shop = Object.FindObjectOfType<UIShop>();
            GameUI ui = Object.FindObjectOfType<GameUI>();
            Transform item = shop.canvasItem.transform, mod = shop.canvasMod.transform;
            item.SetParent(shop.canvasShop.transform, false);
            mod.SetParent(shop.canvasShop.transform, false);
            foreach (Component c in new Component[] { shop.textName, shop.textLevel, shop.textCost, shop.lockImage.transform })
            {
                c.transform.SetParent(item, false);
            }
            ShopButton(shop.buttonPrevious, item, "Previous", "<");
            ShopButton(shop.buttonNext, item, "Next", ">");
            ShopButton(shop.buttonBuy, item, "Buy", "BUY");
            ShopButton(shop.buttonUpgrade, item, "Upgrade", "UPGRADE");
            Button("shopExit", item, shop.gameObject, "Exit", "EXIT");
            shop.modParent.SetParent(mod, false);
            shop.textUpgradeCost.transform.SetParent(mod, false);
            ShopButton(shop.buttonBuyUpgrade, mod, "BuyUpgrade", "BUY UPGRADES");
            Button("shopExitUpgrade", mod, shop.gameObject, "ExitUpgrade", "BACK");

            if (!ui.iconUIPrefab.GetComponent<CanvasGroup>())
            {
                ui.iconUIPrefab.gameObject.AddComponent<CanvasGroup>();
            }
            GameObject row = EngineLoop.NewPrefab("ModRow");
            row.AddComponent<RectTransform>();
            UIMod rowMod = Fill(row.AddComponent<UIMod>());
            rowMod.buttonAdd.message = "Add";
            rowMod.buttonAdd.tx.text = "Add";
            ui.modRowPrefab = row.transform;

            foreach (Weapon w in db.Weapons)
            {
                Transform model = resources.gameResources[w.resourceID].prefab;
                foreach (WeaponAttachment a in w.attachments)
                {
                    while (model.childCount <= a.transformIndex)
                    {
                        UI("attachment" + model.childCount, model);
                    }
                }
            }
            List<Item> items = new List<Item>();
            items.AddRange(db.Weapons);
            items.AddRange(db.Ammo);
            items.AddRange(db.Grenades);
            items.AddRange(db.Items);
            foreach (Item i in items)
            {
                resources.gameResources[i.resourceID].sprite.name = i.name;
            }

            foreach (NPCPlacement placement in Object.FindObjectsOfType<NPCPlacement>())
            {
                if (db.NPC[placement.charID].name == "Trader" && placement.saleItems.Count == 0)
                {
                    placement.saleItems = new List<int> { 2658, 2210, 4267, 4439, 4301, 5120 };
                }
            }
            Button("buttonInventory", ui.transform, ui.gameObject, "ShowInventory", "INVENTORY");
            ItemPlacement cash = new GameObject("CashPlacement").AddComponent<ItemPlacement>();
            cash.transform.position = new Vector3(6f, 0f, -6f);
            cash.itemID = 3105;
            cash.amount = 5;

            GameSFX sfx = Object.FindObjectOfType<GameSFX>();
            if (sfx.sounds.Count == 0)
            {
                foreach (string type in System.Enum.GetNames(typeof(GameSFX.Type)))
                {
                    GameSFX.SFXEntry entry = new GameSFX.SFXEntry { clip = Asset<AudioClip>(type) };
                    sfx.sounds.Add(new GameSFX.SFXBank { name = type, clips = new List<GameSFX.SFXEntry> { entry } });
                }
            }
        }

        static void ShopButton(UIButton button, Transform parent, string message, string label)
        {
            button.transform.SetParent(parent, false);
            button.message = message;
            button.tx.text = label;
        }
    }
}
