/*
 * Holds short integer codes, one constant per message kind, grouped into numeric ranges by topic:
 * identity and appearance (99–105), inventory and equipment (300–311), weapons, items and player
 * tile (330–366), dialogue (410s), missions (420s), sound, shops, client messages, inventory
 * unlocks, input, explosions and state (500–666), and purchase verification (999). Every value is
 * distinct, so a code always maps back to a single constant. Any new constant has to keep that
 * true, or two kinds of message would share one code.
 */
using UnityEngine;

public class CustomMessageType
{
    public const short Stream = 99;
    public const short AddCUID = 102;
    public const short RemoveCUID = 103;
    public const short GetCUID = 104;
    public const short GetAppearance = 105;

    public const short GetInventory = 300;
    public const short SetInventory = 301;
    public const short MoveInventory = 302;
    public const short DropInventoryItem = 309;
    public const short SetEquipment = 310;
    public const short RemoveEquipment = 311;

    public const short UseInventoryItem = 330;
    public const short EquipWeapon = 331;
    public const short FireWeapon = 332;
    public const short ReloadWeapon = 333;
    public const short GetWeapon = 334;
    public const short EquipGrenade = 335;
    public const short FireGrenade = 336;
    public const short FireMelee = 337;
    public const short SetWeaponAmmo = 338;
    public const short SetGrenadeAmmo = 339;
    public const short GetEquipment = 340;
    public const short GetDamageBar = 341;
    public const short UnequipWeapon = 342;
    public const short PlayerTileUpdate = 352;

    public const short ItemConsume = 362;
    public const short ItemExpired = 363;
    


    public const short GetItems = 366;

    public const short Dialogue = 410;
    public const short DialogueAnswer = 411;

    public const short MissionUpdate = 420;
    public const short MissionObjectiveUpdate = 421;
    public const short MissionRemove = 422;

    public const short SFX = 500;

    public const short Shop = 510;
    public const short ShopBuy = 511;
    public const short ShopBuyUpgrade = 512;

    public const short MessageClient = 600;

    public const short UnlockExtraInventory = 605;
    public const short UnlockExtraInventoryFailed = 606;

    public const short PlayerInput = 666;

    public const short DoExplosion = 610;
    public const short DoKnockdown = 611;
    public const short State = 612;

    public const short IAPVerify = 999;

}
