/*
 * Inventory or equipment slot that accepts dragged icons, reports moves to the server, and shows a
 * lock overlay whose scale eases; clicks on a locked slot ask UIInventory to unlock.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UISlot : UIHighlight, IDropHandler
{
  public bool isEquipmentSlot;
  public int index = -1;
  public bool isLockedSlot;
  public Transform parent;
  public Transform locked;
  private float desiredScale;
  private UIIcon _icon;

  public virtual UIIcon icon
  {
    get
    {
      return this._icon;
    }
    set
    {
      this._icon = value;
    }
  }

  /// <summary>
  /// Uniform scale of the locked overlay, read from its x.
  /// </summary>
  public float scale
  {
    get
    {
      return this.locked.localScale.x;
    }
    set
    {
      this.locked.localScale = Vector3.one * value;
    }
  }

  public void showLocked()
  {
    // Locking shows the overlay at once, while showUnlocked only sets the target so Update shrinks
    // it away.
    this.scale = 1f;
    this.desiredScale = 1f;
    this.isLockedSlot = true;
  }

  public void showUnlocked()
  {
    this.desiredScale = 0.0f;
    this.isLockedSlot = false;
  }

  private void Update()
  {
    if (this.desiredScale != this.scale)
    {
      // Eases by 3 * deltaTime per frame and snaps once within 0.03, so the check above stops
      // firing.
      this.scale = Mathf.Lerp(this.scale, this.desiredScale, Time.deltaTime * 3f);
      if (this.scale.IsApprox(this.desiredScale, 0.03f))
        this.scale = this.desiredScale;
    }
    base.Update();
  }

  public void dropIcon(UIIcon dIcon, bool noNetworkUpdate = false)
  {
    string netID = UnitHuman.LocalPlayer.netID;
    // icon.slot still points at the source slot until the last line, so the checks and network
    // calls below use the source index.
    dIcon.transform.setParent(this.parent);
    this.icon = dIcon;
    if (!this.isEquipmentSlot)
    {
      if (this.icon.slot && this.icon.slot != this)
      {
        // Moves between inventory slots are reported; an icon coming from an equipment slot is
        // not.
        if (!this.icon.slot.isEquipmentSlot)
          GameNetworkManager.MoveInventoryItem(netID, this.icon.slot.index, this.index);
        this.icon.slot.icon = null;
      }
    }
    else
    {
      this.icon.isEquipmentIcon = true;
      if (!noNetworkUpdate)
        GameNetworkManager.MoveToEquipmentBar(netID, this.icon.slot.index, this.index);
    }
    this.icon.slot = this;
  }

  public override void OnPointerClick(PointerEventData eventData)
  {
    if (this.isLockedSlot)
      UIInventory.instance.RunFunction("Unlock");
    else
      base.OnPointerClick(eventData);
  }

  public void OnDrop(PointerEventData eventData)
  {
    // Ignored when this slot is occupied or locked, or no icon is being dragged.
    if (this.icon || this.isLockedSlot || !UIIcon.IconBeingDragged)
      return;
    GameUISFX.Play(GameUISFX.Type.DropItem);
    if (this.isEquipmentSlot)
    {
      if (UIIcon.IconBeingDragged.isEquipmentIcon)
        return;
      Item itemByHash = GameController.DB.getItemByHash(UIIcon.IconBeingDragged.itemHashID);
      // Ammo and QuestItem cannot go on the equipment bar.
      if (itemByHash is Ammo || itemByHash is QuestItem)
        return;
      // An icon from an inventory slot is duplicated, and the copy is what lands in this slot.
      if (UIIcon.IconBeingDragged.slot.isEquipmentSlot)
        this.dropIcon(UIIcon.IconBeingDragged, false);
      else
        this.dropIcon(UIInventory.DuplicateIcon(UIIcon.IconBeingDragged), false);
    }
    else
    {
      if (UIIcon.IconBeingDragged.isEquipmentIcon)
        return;
      this.dropIcon(UIIcon.IconBeingDragged, false);
    }
  }
}
