/*
 * Drives the in-game HUD through one scene instance that static wrappers reach via `instance`, so
 * `Awake` must run before any static call. `Init` allocates the lerp channels, clears the weapon
 * and grenade displays and sets `Initted`, which lets `Update` poll the number keys and the
 * experience queue. Ammo, grenade and wear values arrive as messages, are kept in static fields
 * and are drawn by `refreshAmmo` against the current weapon and grenade. Experience gains become
 * `BarSegment` entries that `showExperienceBar` plays one at a time, and the bar's fill callback
 * `hideExperienceBar` removes each one. The spawn helpers instantiate a prefab, parent it and hand
 * back its component.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class GameUI : MonoBehaviour 
{
	/// <summary>
	/// Set by `SetWeaponAmmo` when `index1` is -1, and drawn as the wear bar fill only for weapons
	/// whose skill is `SkillType.Neutral`.
	/// </summary>
	public static float WearLevel = 0.0f;
    /// <summary>
    /// The reserve count shown after the magazine in the ammo text, as "magazine | reserve".
    /// </summary>
    public static int AmmoQuantity = 0;
    public static int GrenadeQuantity = 0;
    public float experienceBarWaitTime = -1;
    public float timeTakenDuringLerp = 1f;
    /// <summary>
    /// The experience animation queue. Index 0 is the segment on screen, and a level-up adds one
    /// segment per level crossed.
    /// </summary>
    private List<BarSegment> _queuedBarSegements = new List<BarSegment>();
    private float minBarWidth = 223;
    private float maxBarWidth = 750;

    /// <summary>
    /// Static and keyed by `CUID`, so it outlives a HUD instance. This is why `Awake` empties it.
    /// </summary>
    static Dictionary<int, UIPlayer> _PlayerIcons = new Dictionary<int, UIPlayer>();

    /// <summary>
    /// These four arrays form lerp channels, each created with 10 entries in `init`. Channel `c`
    /// uses the same index in all four arrays, so `c` outside 0..9 throws.
    /// </summary>
    private float[] _desiredAmount;
    private float[] _startAmount;
    private float[] _currentAmount;
    private float[] _timeStartedLerping;

    public List<UISlot> equipmentSlots;
    public Camera minimapCamera;
    public RectTransform minimap;
    public UIButton buttonBuild;
    public Transform baseCanvas;
    public Transform buildIconPrefab;
    public Transform blipPrefab;
    public Transform indicatorIconPrefab;
    public Transform playerIconPrefab;
    public Transform textPrefab;
    public Transform barPrefab;
    public Transform iconUIPrefab;
    public Transform modRowPrefab;
    public EnergyBar experienceBar;
    public EnergyBar wearBar;
    public Image weaponImage;
    public Image grenadeImage;
    public TextAnimator ammoText;
    public TextAnimator grenadeText;
    public TextAnimator experienceText;
    public TextAnimator areaAnnouncer;
    public Transform UIParent;
    public Transform playerParent;
    public Color selectedUI;
    public Color highlightedUI;
    public Color normalText;
    public Vector2 energyBarCharacterSize;
    public Vector2 energyBarCubeSize;
    public List<Color> colors;

    /// <summary>
    /// `Update` does nothing until `init` has run.
    /// </summary>
    static bool Initted = false;
    static GameUI inst = null;
    WeaponLive weapon;
    GrenadeLive grenade;

    public static float TimeToLerp { get{ return instance.timeTakenDuringLerp; } }
    public static Vector2 EnergyBarCharacterSize  { get{ return instance.energyBarCharacterSize; }}
    public static Vector2 EnergyBarCubeSize  { get{ return instance.energyBarCubeSize; }}
    public static List<Color> Colors  { get{ return instance.colors; }}
	/// <summary>
	/// Null until `Awake`, and every static wrapper dereferences it.
	/// </summary>
	public static GameUI instance {get{ return inst;}}
	void Awake() 
    { 
		inst = this; 
		// The icons of an earlier HUD went with it.
		_PlayerIcons.Clear();
    }

    /// <summary>
    /// Must be called before `Update` does any work. It also hides the weapon and grenade displays
    /// by passing null.
    /// </summary>
    public static void Init()               { instance.init();                          }
    public static void SetWeapon(WeaponLive w)       { instance.setWeapon(w);                    }
    public static void SetGrenade(GrenadeLive g)     { instance.setGrenade(g);                   }
    public static void RefreshAmmo() { instance.refreshAmmo(); }
    public static void ClearAmmo() { instance.clearAmmo(); }

    /// <summary>
    /// Dispatches a named UI action and ignores any unknown name. "ShowInventory" toggles the
    /// inventory window.
    /// </summary>
    public void RunFunction(string s) {
        switch (s) {            
            case "ShowInventory": if(UIInventory.IsVisible()){ UIInventory.Hide(); } else { UIInventory.Show(); } break;
            case "BuyCredits": GameClient.SendIAPRequest(PayProvider.Paypal, "2WubJF3y"); break;
        }
    }
    public static UIBlip SpawnMinimapIcon(UIBlip.Type type, Transform target)
    {
        return instance.spawnMinimapIcon(type, target);
    }
    //allows external sources to throw up world-text
    public static TextScrolling SpawnText(string tx, float sc, Color c, System.Object tr, Vector3 o = new Vector3(), Transform par = null)
    {
        return instance.spawnText(tx, sc, c, tr, o, par);
    }
    //passes parameters to barmaker
    public static FloatingEnergyBar SpawnEnergyBar(float fl, IDamageable tr, Color col, Vector2 sz, Vector3 o = new Vector3(), float t = 2f, string tx = null, Transform par = null)
    {
        return instance.spawnEnergyBar(fl, tr, col, o, t, sz, tx, par);
    }
    public static TDIcon SpawnIndicatorIcon(int type, Transform p)
    {
        return instance.spawnIndicatorIcon(type, p);
    }
    /// <summary>
    /// The returned icon is not parented, so the caller must place it in the hierarchy.
    /// </summary>
    public static UIIcon SpawnInventoryIcon(int hashID, int quant, bool isEquipment = false, bool isLocked = false)
    {
        Transform t = Instantiate(instance.iconUIPrefab);
        UIIcon i = t.GetComponent<UIIcon>();
        CharacterLive myPlayer = GameController.Player;
        i.setupIcon(hashID, quant);
        i.isEquipmentIcon = isEquipment;
        i.isLocked = isLocked;
        return i;
    }

    public static void Announce(string text)
    {
        instance.announce(text);
    }

	private void init()
    {   
        //bars
        _timeStartedLerping = new float[10]; //varies depending on how many floats are used
        _desiredAmount = new float[10];
        _currentAmount = new float[10];
        _startAmount = new float[10];

        SetWeapon(null);
        SetGrenade(null);
        Initted = true;
    }

    /// <summary>
    /// The first call for a `CUID` spawns the icon with these values and registers it, and it skips
    /// `refresh`. Later calls refresh the icon already stored.
    /// </summary>
    public void updatePlayerIcon(int CUID, float _maxArmor, float _percArmor, float _maxHealth, float _percHealth, float _cash, int _resourceID, string _tileName)
    {
        UIPlayer ip;
        if (!_PlayerIcons.TryGetValue(CUID, out ip))
        {
            _PlayerIcons.Add(CUID, spawnPlayerIcon(CUID, _maxArmor, _percArmor, _maxHealth, _percHealth, _cash, _resourceID, _tileName));
            return;
        }
        ip.refresh(CUID, _maxArmor, _percArmor, _maxHealth, _percHealth, _cash, _resourceID, _tileName);
    }

    public void showBuy(string code)
    {
        UIMessage.ShowPayMessage(code);
    }

    /// <summary>
    /// The icon is looked up by the local player's `CUID`, so `updatePlayerIcon` must already have
    /// created it. Otherwise the dictionary indexer throws `KeyNotFoundException`.
    /// </summary>
    public void showAllBuyButtons(bool stay = false)
    {
            _PlayerIcons[UnitHuman.LocalPlayer.CUID].showBuyButton(stay);
    }

    public void hideAllBuyButtons()
    {
            _PlayerIcons[UnitHuman.LocalPlayer.CUID].hideBuyButton();
    }

    private UIPlayer spawnPlayerIcon(int CUID, float _maxArmor, float _percArmor, float _maxHealth, float _percHealth, float _cash, int _resourceID, string _tileName)
    {    
        Transform thing = Instantiate(playerIconPrefab).transform;
        thing.setParent(playerParent);
        UIPlayer icon = thing.GetComponent<UIPlayer>();
        icon.setup(CUID, _maxArmor, _percArmor, _maxHealth, _percHealth, _cash, _resourceID, _tileName);
        return icon; 
    }
    private UIBlip spawnMinimapIcon(UIBlip.Type type, Transform t)
    {            
        // The blip is parented under the minimap, and `show` runs only after `type` and `target`
        // are set.
        Transform thing = Instantiate(blipPrefab).transform;
        thing.setParent(minimap);
        UIBlip blip = thing.GetComponent<UIBlip>();
        blip.type = type;
        blip.target = t;
        blip.show();
        return blip;
    }
    //spawn a small sun, sky, etc
    private TDIcon spawnIndicatorIcon(int type, Transform p)
    {                   
        //create sun
        Transform thing = Instantiate(indicatorIconPrefab).transform;
        thing.setParent(p);
        TDIcon blip = thing.GetComponent<TDIcon>();
        blip.setIcon(type);
        // Activates a hidden holder so the new icon can be seen.
        if(!p.gameObject.activeSelf){p.gameObject.SetActive(true);}
        return blip;
    }

    //spawn floating text
    private TextScrolling spawnText(string tx, float sc, Color c, System.Object tr, Vector3 o, Transform par)
    {            
        Transform thing = Instantiate(textPrefab).transform;
        thing.setParent(UIParent);
        // Putting the element last among its siblings makes it draw above earlier UI under
        // `UIParent`.
        thing.SetAsLastSibling();
        TextScrolling text = thing.GetComponent<TextScrolling>();
        text.setText(tr, o, tx, sc, c, par);
        return text;
    }
    //spawns a bar to show energy level, eg health
    private FloatingEnergyBar spawnEnergyBar(float fl, IDamageable tr, Color c, Vector3 o, float t, Vector2 sz, string tx, Transform par)
    {            
        Transform thing = Instantiate(barPrefab).transform;
        thing.setParent(UIParent);
        thing.SetAsLastSibling();
        FloatingEnergyBar spawnedBar = thing.GetComponent<FloatingEnergyBar>();
        spawnedBar.show(tr, o, fl, c, t, sz, tx, par);
        return spawnedBar;
    }

    private void announce(string tx)
    {
        // The text is set before `showFor(2f)`, so the announcement shows the new string.
        areaAnnouncer.tx.text = tx;
        areaAnnouncer.showFor(2f);
    }

    /// <summary>
    /// The wear bar is reset to full and `refreshAmmo` runs before the null check. A null weapon
    /// therefore hides the ammo text and wear bar, and a `resourceID` of -1 also hides the weapon
    /// image.
    /// </summary>
    void setWeapon(WeaponLive w)
    {
        weapon = w;
        wearBar.setCurrentFill(1);
        refreshAmmo();
        if (weapon == null || weapon.resourceID == -1) { weaponImage.enabled = false; return; }
        ResourceHolder rh = GameResources.Prefabs[weapon.resourceID];
        weaponImage.enabled = true;
        weaponImage.sprite = rh.sprite;
    }
    void setGrenade(GrenadeLive g)
    {
        grenade = g;
        refreshAmmo();
        // A null grenade hides both the icon and the count. `GrenadeQuantity` is left as it was.
        if (grenade == null) { grenadeImage.enabled = false; grenadeText.enabled = false; return; }
        ResourceHolder rh = GameResources.Prefabs[grenade.resourceID];
        grenadeImage.sprite = rh.sprite;
        grenadeImage.enabled = true;
        grenadeText.enabled = true;
    }
    /// <summary>
    /// `index1` of -1 marks a wear update. For example, `index1` -1 with `float1` 0.4 sets
    /// `WearLevel` to 0.4 and leaves `AmmoQuantity` unchanged, while `index1` 25 sets
    /// `AmmoQuantity` to 25.
    /// </summary>
    public static void SetWeaponAmmo(CustomMessage.StringTwoIntsAndAFloat msg)
    {
        if (msg.index1 == -1)
        {
            WearLevel = msg.float1;
        }
        else
        {
            AmmoQuantity = msg.index1;
        }
        instance.refreshAmmo();
    }
    public static void SetGrenadeAmmo(int ammo)
    {
        GrenadeQuantity = ammo;
        instance.refreshAmmo();
    }
    /// <summary>
    /// Redraws from the static counters and the current weapon. A non-Neutral weapon with magazine
    /// 12 and `AmmoQuantity` 30 shows "12 | 30" and hides the wear bar. A Neutral weapon hides the
    /// text and animates the wear bar toward `WearLevel`.
    /// </summary>
    void refreshAmmo()
    {
        if(grenade != null){
            grenadeText.tx.text = GrenadeQuantity.ToString();
        }
        if (weapon == null)
        {
            ammoText.enabled = false;
            wearBar.visible = false;
            return;
        }
        //damage-style weapons (slots are ignored)
        if (weapon.skill != SkillType.Neutral)
        {
            int mag = weapon.magazine;
            ammoText.enabled = true;
            ammoText.tx.text = mag+" | "+AmmoQuantity;
            wearBar.visible = false;
        }
        //others (with wear)
        else
        {
            ammoText.enabled = false;
            wearBar.setDesiredFill(WearLevel);
        }
    }

    void clearAmmo()
    {
        ammoText.tx.text = "-";
    }

    void Update()
    {
		if(!Initted) return;
        // A new segment starts only once the bar has faded to alpha 0, so segments play one after
        // another.
        if (_queuedBarSegements.Count > 0 && experienceBar.cg.alpha == 0) { showExperienceBar(); }
        // Keys 1 to 9 map to slots 0 to 8 and key 0 maps to slot 9, so `equipmentSlots` needs at
        // least 10 entries.
        ifKeyPressed(KeyCode.Alpha1, 0);
        ifKeyPressed(KeyCode.Alpha2, 1);
        ifKeyPressed(KeyCode.Alpha3, 2);
        ifKeyPressed(KeyCode.Alpha4, 3);
        ifKeyPressed(KeyCode.Alpha5, 4);
        ifKeyPressed(KeyCode.Alpha6, 5);
        ifKeyPressed(KeyCode.Alpha7, 6);
        ifKeyPressed(KeyCode.Alpha8, 7);
        ifKeyPressed(KeyCode.Alpha9, 8);
        ifKeyPressed(KeyCode.Alpha0, 9);
    }

    public void ifKeyPressed(KeyCode key, int slotID)
    {
        if (Input.GetKeyDown(key))
        {
            // An empty slot, one with no icon, is skipped.
            if(equipmentSlots[slotID].icon)
                equipmentSlots[slotID].icon.use();
        }
    }

    public static void AddExperienceBarSegment(SkillType skill, float xpOld, float xpNew)
    {
        instance.addExperienceBarSegment(skill, xpOld, xpNew);
    }

    /// <summary>
    /// Splits an XP change into bar segments, each holding fractions of the XP needed for the next
    /// level. For example, if `Skill.GetXP(newLevel + 1)` is 200 and no level is gained, `xpOld` 50
    /// and `xpNew` 120 give one segment from 0.25 to 0.6.
    /// </summary>
    void addExperienceBarSegment(SkillType skill, float xpOld, float xpNew)
    {    
        //with num of levels affected to specify bar generation
        int oldLevel = Skill.GetLevel(xpOld);
        int newLevel = Skill.GetLevel(xpNew);
        //get ends of bar
        float oldTilExpForCurrentLevel = Skill.GetXP(newLevel);
        float oldTilXPForNextLevel = Skill.GetXP(newLevel + 1);
        //simplest is one segment, on current level
        if (oldLevel == newLevel)
        {
            //percentLeft = total xp for old percent / total xp for current in bar
            //= oldXP / XPForThisBarSegment       
            float percentLeft = 0;
            // An `xpOld` of 0 starts the bar empty.
            if (xpOld > 0)
                percentLeft = (xpOld / oldTilXPForNextLevel);
            //percent right simply x / total xp for this segment
            float percentRight = xpNew / oldTilXPForNextLevel;
            string textA = skill.ToString() + " LEVEL " + oldLevel;
            string textB = skill.ToString() + " LEVEL " + newLevel;
            _queuedBarSegements.Add(new BarSegment { fillPercA = percentLeft, fillPercB = percentRight, textA = textA, textB = textB });
            return;
        }
        //otherwise the xp levels up
        else
        {
            // Makes one segment per level from `oldLevel` through `newLevel` inclusive. Going from
            // level 2 to 4 gives three segments: level 2 from its old fraction to full, level 3
            // from 0 to 1, and level 4 from 0 to the new fraction.
            for (int i = oldLevel; i < newLevel + 1; i++)
            {
                float percentLeft = 0;
                float percentRight = 1;
                string textA = skill.ToString() + " LEVEL " + i;
                string textB = skill.ToString() + " LEVEL " + (i + 1);
                if (i == newLevel) { percentRight = (xpNew / oldTilXPForNextLevel); }
                else if (i == oldLevel) { percentLeft = xpOld / Skill.GetXP(i + 1); percentRight = 1; }
                _queuedBarSegements.Add(new BarSegment { fillPercA = percentLeft, fillPercB = percentRight, textA = textA, textB = textB });
            }
        }
        experienceBarWaitTime = Time.unscaledTime + 2f;

    }

    /// <summary>
    /// Reads the head of the queue without removing it, and only `Update` calls it, after checking
    /// the queue is not empty. `hideExperienceBar` is set as `onFill`, so it runs when the fill
    /// animation ends.
    /// </summary>
    void showExperienceBar()
    {
        BarSegment segment = _queuedBarSegements[0];

        //show text code
        experienceText.tx.text = segment.textA;
        //show bar
        experienceBar.setFills(segment.fillPercA, segment.fillPercB);
        //occur fill animation
        experienceBar.onFill = hideExperienceBar;
        experienceBar.visible = true;
    }

    /// <summary>
    /// When the bar reached full, the label switches to the next level's text and animates. In
    /// every case the bar hides after 0.5 s and the head segment is removed at once, so the next
    /// one can start when the bar's alpha is 0 again.
    /// </summary>
    void hideExperienceBar()
    {
        BarSegment segment = _queuedBarSegements[0];
        
        //if bar is full, then
        if (experienceBar.bar.fillAmount == 1f)
        {
            experienceBarWaitTime = Time.unscaledTime + 2f;
            experienceText.tx.text = segment.textB;
            //after animating, start coroutine to hide bar
            experienceText.animate(1.5f);
        }
        else
        {
            experienceBarWaitTime = Time.unscaledTime + 2f;
        }

        StartCoroutine(GameNetworkManager.WaitForSeconds(0.5f, ()=> { experienceBar.visible = false; }));
        _queuedBarSegements.RemoveAt(0);
    }

    /// <summary>
    /// Restarts channel `c` from its current value, so a lerp cut short mid-way continues smoothly
    /// toward the new target.
    /// </summary>
    void startLerp(int c, float a)
    {
        _desiredAmount[c] = a;
        _timeStartedLerping[c] = Time.unscaledTime;
        _startAmount[c] = _currentAmount[c];
    }

    /// <summary>
    /// Returns the channel value rounded to a whole number. With start 0, desired 100 and
    /// `timeTakenDuringLerp` at 1, 0.5 s after `startLerp` the value is 50. `Mathf.Lerp` clamps at
    /// the target once the time runs out.
    /// </summary>
    float tickLerp(int c)
    {
        if (_currentAmount[c] != _desiredAmount[c])
        {
            float timeSinceStarted = Time.unscaledTime - _timeStartedLerping[c];
            float percentageComplete = timeSinceStarted / timeTakenDuringLerp;
            _currentAmount[c] = Mathf.Lerp(_startAmount[c], _desiredAmount[c], percentageComplete);
        }
        return Mathf.Round(_currentAmount[c]);
    }
}

/// <summary>
/// One step of the experience animation. `fillPercA` and `fillPercB` are the start and end fill
/// fractions, `textA` is shown while filling, and `textB` is shown if the bar ends full.
/// </summary>
[System.Serializable]
public class BarSegment
{
    public string textA;
    public string textB;
    public float fillPercA;
    public float fillPercB;
    public Color color;
}
