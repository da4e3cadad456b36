/*
 * Shop screen kept as a static singleton. Show and Refresh take a shop message, loadData turns its
 * weapons into WeaponLive copies with fitted attachments, and _setItemView shows the item at
 * currentIndex with a 3D preview, cost, level check and button states. Purchases and attachment
 * upgrades go to the server through GameNetworkManager. Update eases four canvas groups toward
 * their desired alphas, scales the preview toward desiredItemScale and animates the upgrade total,
 * while actionOn is a one-shot callback run when a canvas or the preview reaches its target.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using static CustomMessage;
using UnityEngine;

public class UIShop : MonoBehaviour
{
    /// <summary>
    /// One-shot callback; lerpCanvas or the preview scaling in Update runs it and sets it back to
    /// null once a target is reached.
    /// </summary>
    protected Action actionOn;
    protected float desiredShopCanvasAlpha;
    protected float desiredMainCanvasAlpha = 1f;
    protected float desiredModCanvasAlpha;
    protected float desiredItemCanvasAlpha = 1f;
    protected float desiredItemScale;
    /// <summary>
    /// Index into ShopData.items of the item on show; static, so shared by all instances.
    /// </summary>
    public static int currentIndex;
    public Weapon currentWeapon;
    public CanvasGroup canvasItem;
    public CanvasGroup canvasMod;
    public CanvasGroup canvasShop;
    public CanvasGroup canvasMain;
    public TMPro.TextMeshProUGUI textName;
    public TMPro.TextMeshProUGUI textLevel;
    public TMPro.TextMeshProUGUI textCost;
    public TMPro.TextMeshProUGUI textUpgradeCost;
    public UIButton buttonNext;
    public UIButton buttonPrevious;
    public UIButton buttonBuy;
    public UIButton buttonUpgrade;
    public UIButton buttonBuyUpgrade;
    public GameObject lockImage;
    public GameObject itemCanvas;
    public Transform itemParent;
    public Transform modParent;
    private static UIShop inst;
    public static CultureInfo Culture;
    private Transform currentItem;
    public CustomMessage.Shop ShopData;
    public List<WeaponLive> Weapons;
    /// <summary>
    /// _startAmount, _currentAmount, _desiredAmount and _timeStartedLerping drive the animated
    /// upgrade total in tickLerp.
    /// </summary>
    private float _desiredAmount;
    private float _startAmount;
    private float _currentAmount;
    private float _timeStartedLerping;
    /// <summary>
    /// Sum of costs added and removed through addAttachment and removeAttachment since upgrade last
    /// reset it.
    /// </summary>
    private float upgradeCost;
    private float rotationSpeed = 500f;
    public float timeTakenDuringLerp = 1f;

    public static UIShop instance => UIShop.inst;

    private void Awake() => UIShop.inst = this;

    private void Start()
    {
        // Negative currency pattern 1 puts the sign before the symbol, as -$5; with C0 amounts
        // show no decimals, as $1,500.
        UIShop.Culture = CultureInfo.CreateSpecificCulture("en-US");
        UIShop.Culture.NumberFormat.CurrencyNegativePattern = 1;
        // Each canvas gets its desired alpha, with the flag true only when that alpha is 1: true
        // for item and main, false for mod and shop.
        this.canvasItem.setEnabled(this.desiredItemCanvasAlpha == 1f, new float?(this.desiredItemCanvasAlpha));
        this.canvasMod.setEnabled(this.desiredModCanvasAlpha == 1f, new float?(this.desiredModCanvasAlpha));
        this.canvasShop.setEnabled(this.desiredShopCanvasAlpha == 1f, new float?(this.desiredShopCanvasAlpha));
        this.canvasMain.setEnabled(this.desiredMainCanvasAlpha == 1f, new float?(this.desiredMainCanvasAlpha));
    }

    public void RunFunction(string func)
    {
        // Maps a button's function name to an action; null or unknown names do nothing.
        if (func != null)
        {
            switch (func)
            {
                case "BuyUpgrade":
                    this.buyUpgrade();
                    return;
                case "Buy":
                    this.buy();
                    return;
                case "Next":
                    this.next();
                    return;
                case "Previous":
                    this.previous();
                    return;
                case "Exit":
                    this.hide();
                    return;
                case "Upgrade":
                    this.upgrade();
                    return;
                case "ExitUpgrade":
                    this.exitUpgrade();
                    return;
                default:
                    return;
            }
        }
    }

    /// <summary>
    /// True while the shop canvas is fading in or out as well as when fully shown.
    /// </summary>
    public static bool isVisible => UIShop.instance.canvasShop.alpha > 0f;

    public static void Show(CustomMessage.Shop msg) => UIShop.instance.show(msg);

    public static void Refresh(CustomMessage.Shop msg) => UIShop.instance.refresh(msg);

    public void loadData(CustomMessage.Shop msg)
    {
        this.ShopData = msg;
        this.Weapons = new List<WeaponLive>();
        // Attachment indices in the message past the weapon's attachment count are never looked
        // at, since the loop runs over live.attachments.
        foreach (CustomMessage.Shop.Weapon weapon in msg.weapons)
        {
            WeaponLive live = new WeaponLive(GameController.DB.getItemByHash(weapon.hashID) as Weapon);
            for (int index = 0; index < live.attachments.Count; ++index)
            {
                if (weapon.attachments.Contains(index))
                    live.attachments[index].fitted = true;
            }
            this.Weapons.Add(live);
        }
    }

    public void show(CustomMessage.Shop msg)
    {
        this.loadData(msg);
        UIShop.currentIndex = 0;
        this.itemCanvas.SetActive(true);
        // The blur callback only stores actionOn; the item view, shop fade-in and buy buttons come
        // when a canvas or the preview next reaches its target.
        GameMenuLevel.ShowBlur(() => this.actionOn = () =>
        {
            this._setItemView(UIShop.currentIndex);
            this.desiredShopCanvasAlpha = 1f;
            GameUI.instance.showAllBuyButtons(true);
        });
        this.desiredMainCanvasAlpha = 0.0f;
    }

    private void next()
    {
        // No clamping here; _setItemView disables buttonNext at the last index and buttonPrevious
        // at 0.
        ++UIShop.currentIndex;
        this._setItemView(UIShop.currentIndex);
    }

    private void previous()
    {
        --UIShop.currentIndex;
        this._setItemView(UIShop.currentIndex);
    }

    private void buy()
    {
        CustomMessage.StringTwoIntsAndAFloat request = new CustomMessage.StringTwoIntsAndAFloat()
        {
            ID = UnitHuman.LocalPlayer.netID,
            index1 = this.ShopData.items[UIShop.currentIndex],
            index2 = this.ShopData.CUID
        };
        GameNetworkManager.SendShopBuyItem(request);
    }

    private void buyUpgrade()
    {
        // Sends the full set of fitted indices, not only changes: fitted flags true, false, true
        // send [0, 2].
        List<int> fitted = new List<int>();
        for (int index = 0; index < this.currentWeapon.attachments.Count; ++index)
        {
            if (this.currentWeapon.attachments[index].fitted)
                fitted.Add(index);
        }
        CustomMessage.Weapon request = new CustomMessage.Weapon()
        {
            netID = UnitHuman.LocalPlayer.netID,
            CUID = this.ShopData.CUID,
            hashID = this.currentWeapon.hashID,
            attachments = fitted
        };
        GameNetworkManager.SendShopBuyUpgrades(request);
    }

    private void upgrade()
    {
        this.upgradeCost = 0.0f;
        // Zeroing the target makes tickLerp move the shown total back toward 0.
        this._desiredAmount = 0.0f;
        this.buttonNext.gameObject.SetActive(false);
        this.buttonPrevious.gameObject.SetActive(false);
        // Stays disabled until addAttachment or removeAttachment recomputes it.
        this.buttonBuyUpgrade.isDisabled = true;
        foreach (WeaponAttachment attachment in this.currentWeapon.attachments)
        {
            Transform row = GameObject.Instantiate<Transform>(GameUI.instance.modRowPrefab);
            UIMod mod = row.GetComponent<UIMod>();
            row.setParent(this.modParent);
            mod.setup(attachment);
        }
        this.desiredItemCanvasAlpha = 0.0f;
        this.desiredModCanvasAlpha = 1f;
    }

    private void exitUpgrade()
    {
        this.buttonNext.gameObject.SetActive(true);
        this.buttonPrevious.gameObject.SetActive(true);
        // Destroy takes effect at the end of the frame, so removing rows while iterating
        // modParent's children does not disturb the loop.
        foreach (Transform row in this.modParent)
            GameObject.Destroy(row.gameObject);
        this.desiredItemCanvasAlpha = 1f;
        this.desiredModCanvasAlpha = 0.0f;
        this._setItemView(UIShop.currentIndex);
    }

    private void refresh(CustomMessage.Shop msg)
    {
        this.loadData(msg);
        // With the mod panel targeted, exitUpgrade runs first so _setItemView picks currentWeapon
        // from the new Weapons list; upgrade then rebuilds rows from it and sets the item alpha
        // target to 0, which skips the view update below.
        if (this.desiredModCanvasAlpha == 1f)
        {
            this.exitUpgrade();
            this.upgrade();
        }
        if (this.desiredItemCanvasAlpha != 1f)
            return;
        this._setItemView(UIShop.currentIndex);
    }

    public void hide()
    {
        this.ShopData = null;
        this.Weapons = null;
        this.itemCanvas.SetActive(false);
        // The preview shrinks to scale 0; the stored action then destroys it, fades the main
        // canvas in and the shop out.
        GameMenuLevel.HideBlur(() => this.actionOn = () =>
        {
            this.destroyItem();
            this.desiredMainCanvasAlpha = 1f;
            this.desiredShopCanvasAlpha = 0.0f;
            GameUI.instance.hideAllBuyButtons();
        });
        this.desiredItemScale = 0.0f;
    }

    private void _setItemView(int index)
    {
        Item itemByHash = GameController.DB.getItemByHash(ShopData.items[index]);
        this.textName.text = itemByHash.name;
        this.textCost.text = itemByHash.cost.ToString("C0", UIShop.Culture);
        // Example: cost 2500 with 2000 dollars disables Buy; the weapon checks below can only
        // disable it further.
        this.buttonBuy.isDisabled = this.ShopData.dollars < itemByHash.cost;
        this._setItem(itemByHash);
        if (itemByHash is Weapon)
        {
            int minimumLevel = (itemByHash as Weapon).minimumLevel;
            this.textLevel.enabled = true;
            this.textLevel.text = "Requires Level " + minimumLevel;
            // Must return an entry for every weapon in items, as its fields are read without a
            // null check.
            CustomMessage.Shop.Weapon serializedWeapon = this.ShopData.getSerializedWeapon(itemByHash.hashID);
            if (minimumLevel > serializedWeapon.skillLevel)
            {
                this.textLevel.color = GameUI.Colors[0];
                this.buttonBuy.isDisabled = true;
            }
            else
                this.textLevel.color = GameUI.instance.normalText;
            // Taken from Weapons, not the database item, so fitted flags from the message are
            // kept.
            this.currentWeapon = this.getWeaponByHash(itemByHash.hashID);
            if (serializedWeapon.owned)
            {
                this.buttonBuy.isDisabled = true;
                this.textCost.text = "Owned";
            }
            this.buttonUpgrade.isDisabled = (itemByHash as Weapon).attachments.Count == 0;
            // Must follow _setItem, as it toggles children of the new preview.
            this._setAttachments();
        }
        else
        {
            this.textLevel.enabled = false;
            this.buttonUpgrade.isDisabled = true;
        }
        // With 3 items, index 0 disables Previous and index 2 disables Next; a single item
        // disables both.
        this.buttonPrevious.isDisabled = index == 0;
        this.buttonNext.isDisabled = index == this.ShopData.items.Count - 1;
    }

    private Weapon getWeaponByHash(int hashID)
    {
        // Linear search returning the first match, or null when the hash is not in Weapons.
        foreach (WeaponLive weapon in this.Weapons)
        {
            if (weapon.hashID == hashID)
                return weapon;
        }
        return null;
    }

    public void addAttachment(WeaponAttachment a)
    {
        // transformIndex selects the child of the preview model that shows this attachment; -1
        // marks one that has none.
        if (a.transformIndex != -1)
            this.currentItem.GetChild(a.transformIndex).gameObject.SetActive(true);
        this.addToUpgradeCost(a.cost);
        a.fitted = true;
        // Disabled when the weapon has no entry in the shop data or the total exceeds the dollars.
        this.buttonBuyUpgrade.isDisabled = this.ShopData.getSerializedWeapon(this.currentWeapon.hashID) == null || this.upgradeCost > ShopData.dollars;
    }

    public void removeAttachment(WeaponAttachment a)
    {
        if (a.transformIndex != -1)
            this.currentItem.GetChild(a.transformIndex).gameObject.SetActive(false);
        this.addToUpgradeCost(-a.cost);
        a.fitted = false;
        // The button stays disabled when nothing is left to pay for, or the total is still more
        // than the dollars.
        this.buttonBuyUpgrade.isDisabled = this.ShopData.getSerializedWeapon(this.currentWeapon.hashID) == null || this.upgradeCost == 0f || this.upgradeCost > ShopData.dollars;
    }

    private void _setAttachments()
    {
        // Syncs the preview's attachment children with each fitted flag; entries with
        // transformIndex -1 are skipped.
        foreach (WeaponAttachment attachment in this.currentWeapon.attachments)
        {
            if (attachment.transformIndex != -1)
                this.currentItem.GetChild(attachment.transformIndex).gameObject.SetActive(attachment.fitted);
        }
    }

    private void _setItem(Item item)
    {
        // Only one preview exists at a time; the previous one is destroyed first.
        this.destroyItem();
        ResourceHolder prefab = GameResources.Prefabs[item.resourceID];
        this.currentItem = GameObject.Instantiate<Transform>(prefab.prefab);
        this.currentItem.setParent(this.itemParent);
        Extensions.SetLayerRecursively(this.currentItem.gameObject, 5);
        // Starts at scale 0 and yaw 90; desiredItemScale 1 makes Update grow it in.
        this.currentItem.localScale = Vector3.zero;
        this.currentItem.eulerAngles = new Vector3(this.currentItem.eulerAngles.x, 90f, this.currentItem.eulerAngles.z);
        this.desiredItemScale = 1f;
    }

    private void destroyItem()
    {
        if (!this.currentItem)
            return;
        GameObject.Destroy(this.currentItem.gameObject);
        this.currentItem = null;
    }

    private void Update()
    {
        this.lerpCanvas(this.canvasItem, this.desiredItemCanvasAlpha);
        this.lerpCanvas(this.canvasMod, this.desiredModCanvasAlpha);
        this.lerpCanvas(this.canvasShop, this.desiredShopCanvasAlpha);
        this.lerpCanvas(this.canvasMain, this.desiredMainCanvasAlpha);
        if (this.currentItem)
        {
            // Dragging with the left button spins the preview about world Y at Mouse X times 500
            // degrees per second.
            if (Input.GetMouseButton(0))
                this.currentItem.Rotate(0.0f, Input.GetAxis("Mouse X") * Time.deltaTime * this.rotationSpeed, 0.0f, Space.World);
            float scale = this.currentItem.localScale.x;
            // Within 0.01 of the target the scale snaps and any pending actionOn runs once.
            if (scale.IsApprox(this.desiredItemScale, 0.01f))
            {
                this.currentItem.localScale = Vector3.one * this.desiredItemScale;
                if (this.actionOn != null)
                {
                    this.actionOn();
                    this.actionOn = null;
                }
            }
            else
            {
                // Moves 5 * deltaTime of the remaining gap each frame: from 0 toward 1 at 0.02 s
                // steps, 0.1, then 0.19.
                this.currentItem.localScale = Vector3.one * Mathf.Lerp(scale, this.desiredItemScale, Time.deltaTime * 5f);
            }
        }
        float shownCost = this.tickLerp();
        // A shown total of 0 or less shows a dash in place of an amount, in the normal colour.
        if (shownCost > 0f)
            this.textUpgradeCost.text = shownCost.ToString("C0", UIShop.Culture);
        else
        {
            this.textUpgradeCost.text = "$ -";
            this.textUpgradeCost.color = GameUI.instance.normalText;
        }
    }

    private void lerpCanvas(CanvasGroup cg, float alpha)
    {
        // Update calls this for four canvases in turn, so a pending actionOn runs on the first one
        // found settled; unsettled canvases close UIWindow.FadeSpeed * deltaTime of their gap per
        // frame.
        if (cg.alpha.IsApprox(alpha, 0.01f))
        {
            cg.setEnabled(alpha == 1f, new float?(alpha));
            if (this.actionOn == null)
                return;
            this.actionOn();
            this.actionOn = null;
        }
        else
            cg.alpha = Mathf.Lerp(cg.alpha, alpha, Time.deltaTime * UIWindow.FadeSpeed);
    }

    private void addToUpgradeCost(float amount)
    {
        this.upgradeCost += amount;
        // Colors[0] marks a total above the player's dollars.
        if (this.upgradeCost > ShopData.dollars)
            this.textUpgradeCost.color = GameUI.Colors[0];
        else
            this.textUpgradeCost.color = GameUI.instance.normalText;
        this._desiredAmount = this.upgradeCost;
        // Restarts the count from the amount currently shown, timed in unscaled time so it keeps
        // running when timeScale is 0.
        this._timeStartedLerping = Time.unscaledTime;
        this._startAmount = this._currentAmount;
    }

    private float tickLerp()
    {
        if (this._currentAmount != this._desiredAmount)
        {
            double elapsed = (double) Time.unscaledTime - (double) this._timeStartedLerping;
            // Mathf.Lerp clamps t to 1, so after timeTakenDuringLerp seconds the shown value
            // equals the target and this branch stops running. Example: 0 to 300 over 1 s shows
            // 150 after 0.5 s.
            double t = elapsed / (double) this.timeTakenDuringLerp;
            this._currentAmount = Mathf.Lerp(this._startAmount, this._desiredAmount, (float) t);
        }
        // Rounded to whole dollars for display.
        return Mathf.Round(this._currentAmount);
    }
}
