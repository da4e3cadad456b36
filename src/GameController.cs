/*
 * A single scene-wide controller: Awake stores the component in a static field, and the static
 * accessors and wrappers all read through it, so none may be called before Awake runs. Static
 * registries map random IDs to humans, players and items, and a static movement queue hands out
 * one destination order every 0.05 seconds from Update. Game areas register themselves, which
 * grows the playable bounds; once every GameArea in the scene has registered, all NPC placements
 * are initialised. The remaining methods spawn, despawn and kill characters, spawn items, pick
 * minimap and indicator icons, and apply grenade damage.
 */
using System.Linq;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class GameController : MonoBehaviour
{
    public Transform START;
    public RtsCamera gameCamera;
    public RtsCameraKeys gameCameraKeys;
    public RuntimeAnimatorController human;
    public RuntimeAnimatorController zombie;
	public Transform prefabClientAI;
	public Transform prefabNetworkAI;
	public Transform prefabElementCube;
	public List<Material> elementMaterials;
	public float meleeRange;
	public Database MainDatabase;
	public List<Team> teams;
	/// <summary>
	/// -1 means "not counted yet"; the first registerGameArea call fills it with the number of
	/// GameArea objects in the scene.
	/// </summary>
	private int gameAreaCount = -1;
	/// <summary>
	/// Starts from its inspector value and is grown by every registered area; its Y extent is then
	/// reset to -10..50.
	/// </summary>
	public Bounds playableArea;
	public List<NPCPlacement> allNPCs;
	public List<CharacterLive> allCharacters;
	public List<GameArea> allGameAreas;
	public List<GameArea> allPlayerAreas;
    public List<GameObject> allClientUI;
	/// <summary>
	/// Layers that make a random item position unusable in getRandomItemPosition(int, int).
	/// </summary>
	public LayerMask staticObstacles;
	public LayerMask inputLayers;
	public LayerMask sightBlockingLayers;
	public LayerMask projectileBlockingLayers;
	public LayerMask characterLayers;
	/// <summary>
	/// Ground layers that dropped items are raycast onto.
	/// </summary>
	public LayerMask itemDropLayers;
	public List<ResourceHolder> gameResources = new List<ResourceHolder>();

	/// <summary>
	/// Shared by every instance and drained from the front by queueMovementProcess.
	/// </summary>
	public static List<MoveQueueEntry> MoveQueue = new List<MoveQueueEntry>();
	/// <summary>
	/// Unscaled time before which the next entry may not be processed; -1 lets the first entry
	/// through at once.
	/// </summary>
	float moveQueueTimer = -1;

	/// <summary>
	/// These three registries are emptied together by clear(); they are keyed by the random IDs
	/// from GetCUID and GetItemUID.
	/// </summary>
	public static Dictionary<int, UnitPlayer> PlayersByCUID = new Dictionary<int, UnitPlayer>();
	public static Dictionary<int, UnitHuman> HumansByCUID = new Dictionary<int, UnitHuman>();
	public static Dictionary<int, ItemIcon> ItemsByUID = new Dictionary<int, ItemIcon>();

	public static int AveragePlayerLevel = 1;

	private Coroutine _ZombieChecker;
	bool firstPlayer = true;

    public static CharacterLive Player
    {
        get { return GameClient.CurrentCharacter; }
    }

	public static float MeleeRange {
		get { 
			// Like every static accessor here, this dereferences instance, which stays null until
			// Awake, so earlier calls throw NullReferenceException.
			return instance.meleeRange;
		}
	}

	public static LayerMask CharacterLayers {
		get { 
			return instance.characterLayers;
		}
	}

	public static LayerMask ProjectileBlockingLayers {
		get { 
			return instance.projectileBlockingLayers;
		}
	}

	public static LayerMask SightBlockingLayers {
		get { 
			return instance.sightBlockingLayers;
		}
	}

	public static LayerMask InputLayers {
		get { 
			return instance.inputLayers;
		}
	}

	public static Database DB {
		get { 
			return instance.MainDatabase;
		}
	}

	public static Bounds GameArea {
		get { 
			return instance.playableArea;
		}
	}

	public static List<Team> Teams {
		get { 
			return instance.teams;
		}
	}

	public static List<GameArea> GameAreas {
		get {
			return instance.allGameAreas;
		}
	}

    public static void Clear()
    {
        instance.clear();
    }

    /// <summary>
    /// Empties only the three ID registries; MoveQueue and the team lists are left untouched.
    /// </summary>
    public void clear()
    {
        HumansByCUID.Clear();
        ItemsByUID.Clear();
        PlayersByCUID.Clear();
    }

	public static int GetCUID() {
		// Random.Range with int arguments excludes the upper bound, so IDs run 100..998 (899
		// values), and the loop needs at least one of them to be free in HumansByCUID.
		var newID = UnityEngine.Random.Range(100, 999);
		while (HumansByCUID.ContainsKey(newID))
			newID = UnityEngine.Random.Range(100, 999);
		return newID;
	}

	static public int GetItemUID() {
		// IDs run 1000..9998, redrawn until no registered item uses them.
		var newID = UnityEngine.Random.Range(1000, 9999);
		while (ItemsByUID.ContainsKey(newID))
			newID = UnityEngine.Random.Range(1000, 9999);
		return newID;
	}

	public static void CalculateAveragePlayerLevel() {
		var playerCount = PlayersByCUID.Count;
		var levelSum = 0;
		foreach (var player in PlayersByCUID)
			levelSum += player.Value.charLive.lvl;
		// Integer division truncates: levels 3 and 4 give 7/2 = 3. With no players registered the
		// average stays as it was.
		if (playerCount == 0)
			return;
		AveragePlayerLevel = levelSum / playerCount;
	}

	/// <summary>
	/// Applies damage first, then alerts each nearby AI with probability 0.75 and creates swarms
	/// 40% of the time, because alertSwarm skips when the roll is below its chance.
	/// </summary>
	public static void Detonation(Gren gren) {
		instance.detonation(gren);
		instance.alertCharacters(gren.position, 0.75f);
		instance.alertSwarm(gren.position, 0.60f);
	}

	static GameController inst = null;
	public static GameController instance {
		get { 
			return inst;
		}
	}

	void Awake() {
        // If several controllers wake, the last one becomes the instance.
        inst = this;
	}

    void Start ()
    {
        if (!GameClient.instance)
        {
            // With no GameClient present, this controller loads the mission data itself.
            DB.LoadMissionDB();
        }
        // A snapshot taken at Start; getNPC and joinGame only see placements that existed then.
        allNPCs = new List<NPCPlacement>(FindObjectsOfType<NPCPlacement> ());
        UIDialogueWindow.instance.forceHide();
        UIInventory.instance.forceHide();
        UINote.instance.forceHide();
    }

    void Update() {
		queueMovementProcess();
	}

	/// <summary>
	/// Runs on unscaled time, so it keeps working when timeScale is 0. Each tick takes the head
	/// entry and applies it only if the unit is ready and has a nav agent; otherwise the entry goes
	/// to the back to be retried. With three entries queued, each one is looked at about every 0.15
	/// seconds.
	/// </summary>
	void queueMovementProcess() {
		
		if (Time.unscaledTime > moveQueueTimer && MoveQueue.Count > 0) {
			var item = MoveQueue[0];
			MoveQueue.Remove(item);
			if (item.unit.isReady && item.unit.agent) {
				item.unit.destPos = item.pos;
				item.unit.agent.SetDestination(item.pos);
				item.unit.onDestination = item.onArrive;
				item.unit.stateChange(item.state);
			}
			else {
				MoveQueue.Add(item);
			}
			// The timer is reset even when the entry was only requeued, so one entry is handled
			// per 0.05 seconds either way.
			moveQueueTimer = Time.unscaledTime + 0.05f;
		}
	}

	public static void QueueMovementRemove(UnitHuman _unit) {
		for (var i = 0; i < MoveQueue.Count; i++) {
			if (MoveQueue[i].unit == _unit)
				MoveQueue.RemoveAt(i--);
		}
	}

	/// <summary>
	/// Existing entries for the unit are changed in place, which works because MoveQueueEntry is a
	/// class. A new entry is still added afterwards, at the front when _priority is set.
	/// </summary>
	public static void QueueMovementAdd(UnitHuman _unit, Vector3 _pos, State _state, bool _priority = false, System.Action _onArrive = null) {
		for (var i = 0; i < MoveQueue.Count; i++) {
			if (MoveQueue[i].unit == _unit) {
				var item = MoveQueue[i];
				item.pos = _pos;
				item.state = _state;
				item.onArrive = _onArrive;
			}
		}
		
		if (_priority) {
			MoveQueue.Insert(0, new MoveQueueEntry{ unit = _unit, state = _state, pos = _pos, onArrive = _onArrive });
		}
		else {
			MoveQueue.Add(new MoveQueueEntry { unit = _unit, state = _state, pos = _pos, onArrive = _onArrive });
		}
	}

	public class MoveQueueEntry {
		public UnitHuman unit;
		public State state;
		public Vector3 pos;
		public System.Action onArrive;
	}

	/// <summary>
	/// Each call starts another loop and overwrites the stored handle.
	/// </summary>
	public static void StartZombieChecker() {
		instance._ZombieChecker = instance.StartCoroutine(instance.checkZombies());
	}

	IEnumerator checkZombies() {
		while (true) {
			// Zombies are refreshed as soon as the coroutine starts, before the first wait.
			RefreshZombies();
            yield return Extensions.WaitFor(600);
		}
	}

	public static GameArea GetGameArea(int id) {
		// A linear search by cHash over the registered areas that returns null when none matches.
		foreach (var area in GameAreas) {
			if (area.cHash == id)
				return area;
		}
		return null;
	}

	public static GameArea GetGameArea(Vector3 pos) {
		return instance.getGameArea(pos);
	}

	public static void RegisterGameArea(GameArea ga) {
		instance.registerGameArea(ga);
	}

    public void setupGameForServer()
    {
        // Server view: the camera moves freely by keyboard and all client UI is hidden.
        CameraFollow.Target = gameCamera.transform;

        gameCamera.enabled = true;
        gameCameraKeys.AllowMove = true;

        foreach(var ui in allClientUI)
            ui.SetActive(false);
    }

    public void setupGameForPlayer(Transform t)
    {
        // Player view: the camera follows t, keyboard movement is turned off and client UI is
        // shown.
        CameraFollow.Target = t;

        gameCamera.Follow(t);
        gameCamera.enabled = true;
        gameCameraKeys.AllowMove = false;

        foreach (var ui in allClientUI)
            ui.SetActive(true);
    }

    public static void RefreshZombies() {
        foreach (var area in GameAreas)
        {
            area.createZombies();
        }
    }

    public static void CreateGuestProfileAndJoinGame(short playerID, Transform t)
    {
        var p = new Profile();
        DB.createNewCharacterInProfile(p, 0, DB.getGuestName());
        // This relies on createNewCharacterInProfile placing the new character at index 0 of a
        // fresh profile.
        var cl = p.characters[0];
        cl.transform = t;
        GameController.JoinGame(cl);
    }

    void registerGameArea(GameArea ga) {
		if (gameAreaCount == -1)
			gameAreaCount = FindObjectsOfType<GameArea>().Length;

		// Encapsulate only grows the bounds. The vertical range is then forced afterwards, so an
		// area spanning y 0..3 still gives camera bounds of -10..50.
		playableArea.Encapsulate(ga.bounds);
        allGameAreas.Add(ga);
        playableArea.min = new Vector3(playableArea.min.x, -10, playableArea.min.z);
        playableArea.max = new Vector3(playableArea.max.x, 50, playableArea.max.z);
        gameCamera.MaxBounds = playableArea.max;
        gameCamera.MinBounds = playableArea.min;

		// Equality fires once, exactly when the last counted area registers, and every placement
		// is initialised then.
		if (allGameAreas.Count == gameAreaCount) {
			var placements = FindObjectsOfType<NPCPlacement>();
			foreach (var p in placements) {
				p.init();
			}
		}
	}

	public static NPCPlacement getNPC(int ID) {
		foreach (var n in instance.allNPCs) {
			if (n.charID == ID)
				return n;
		}
		return null;
	}

    GameArea getGameArea(Vector3 position)
    {
        // Only X and Z are tested; when areas overlap, the one registered first wins.
        for (int i = 0; i < allGameAreas.Count; i++)
        {
            GameArea ga = allGameAreas[i];

            if (ga.bounds.ContainsXZ(position))
            {
                return ga;
            }
        }
        return null;
    }

    GameArea getGameArea(int aHash)
    {
        for (int i = 0; i < allGameAreas.Count; i++)
        {
            GameArea ga = allGameAreas[i];

            if (ga.cHash == aHash)
            {
                return ga;
            }
        }
        return null;
    }

    public static void JoinGame(CharacterLive cl) {
		instance.joinGame(cl);
	}

	void joinGame(CharacterLive cl) {
		// The character is fully healed before the controller is bound.
		cl.liveStats.CurrentHealth = cl.liveStats.MaxHealth;
		SpawnPlayer(cl);

		foreach (var m in cl.liveMissions) {
			// The `as` cast yields null unless the controller is a UnitPlayer, and reading netID
			// on that null would throw.
			GameMissions.SpawnMissionItems((cl.cont as UnitPlayer).netID, m);
		}

        // Broadcasts the current position, rotation and state of every placed NPC so the joining
        // client can sync them.
        foreach (var npc in allNPCs)
        {
            var cont = npc.npc.cont;
            GameNetworkStreamer.SendPosition(cont.CUID, cont.position, cont.rotationY, (int)cont.state);
        }

        if (firstPlayer)
            firstPlayer = false;
	}

	public void SpawnTestItems() {
		var item = GameLootHandler.GetLoot(GameController.Player, 10);
		if (item == null) {
			print("No loot this time!");
			return;
		}
		// insideUnitSphere gives a 3D offset up to 5 units; resetting Y keeps only the horizontal
		// scatter at the player's height.
		var pos = Player.cont.position + UnityEngine.Random.insideUnitSphere * 5;
		pos.y = Player.cont.position.y;
		spawnItem(item, pos, -1f, 1.25f, Player.cont.teamID);
	}

    void SpawnTestItems2()
    {
        for (int i = 0; i < 30; i++)
        {
            var grenade = DB.Grenades[0];
            // The float overload with its default origin scatters these around world origin within
            // a radius of 100.
            spawnItem(grenade, getRandomItemPosition(100f), 900, 1.5f);
        }

        for (int i = 0; i < 30; i++)
        {
            var ammo = DB.Ammo[Random.Range(0, DB.Ammo.Count)];
            var amount = Random.Range(1, ammo.maxAmount);
            spawnItem(ammo, getRandomItemPosition(100f), 900, 1.5f);
        }
    }

    public static Vector3 GetRandomItemPosition(int areaHash, int subareaID) {
        return instance.getRandomItemPosition(areaHash, subareaID);
    }

    Vector3 getRandomItemPosition(int aHash, int saID = -1) {
		// aHash must match a registered area, because the result is dereferenced without a check;
		// saID -1 means the whole area.
		var clGameArea = getGameArea(aHash);
		var bounds = clGameArea.bounds;
		if (saID != -1) {
			bounds = clGameArea.subGameAreas[saID].bounds;
		}
		var vec = bounds.Random().OnlyXZ(-1);
		vec.y = 100f;
		// Redraws points with no retry limit for as long as a downward ray from y=100 hits a
		// static obstacle.
		while (Physics.Raycast(vec, -Vector3.up, Mathf.Infinity, staticObstacles.value)) {
			vec = bounds.Random().OnlyXZ(-1);
			vec.y = 100f;
		}
		RaycastHit hit;
		// If this ray misses every item-drop layer, hit.point stays Vector3.zero.
		Physics.Raycast(vec, -Vector3.up, out hit, Mathf.Infinity, itemDropLayers.value);

		return hit.point;
	}

    /// <summary>
    /// No obstacle check is made here; a ray that misses every drop layer returns Vector3.zero.
    /// </summary>
    Vector3 getRandomItemPosition(float range = 3, Vector3 pos = new Vector3())
    {
        pos += (Random.insideUnitSphere * range);
        pos.y = 100f;
        RaycastHit hit;
        Physics.Raycast(pos, -Vector3.up, out hit, Mathf.Infinity, itemDropLayers.value);
        return hit.point;
    }

	public static float GetCharacterScale(int lvlA, int lvlB) {
		// A factor is only produced when A is above B; equal or lower levels give 1. The
		// difference is capped at 9 and the result is kept within 1..1.6.
		var diff = lvlA - lvlB;
		if (diff <= 0)
			return 1f;
		var clamp = Mathf.Clamp(diff, 0f, 9);
		var clampedScale = clamp.ScaleRange(0f, 9, 1f, 1.6f);
		return Mathf.Clamp(clampedScale, 1f, 1.6f);
	}

	public void alertSwarm(Vector3 pos, float chance = 0.25f) {
		// chance is the probability of not alerting; a roll below it returns early.
		if (Random.value < chance) {
			return;
		}
		foreach (var gArea in GameAreas) {
			gArea.createSwarm(pos);
		}
	}

	public void alertCharacters(Vector3 pos, float perc = 0.25f) {
		// Only UnitAI entries are considered. Each one passes with probability perc and is skipped
		// if placed, incapacitated, out of hearing range, or 75% of the time while in AttackMove.
		// The rest are queued to walk to pos.
		foreach (var p in HumansByCUID) {
			if (p.Value is UnitAI) {
				var cont = ((UnitAI)p.Value);
				if (Random.value > perc) {
					continue;
				}
				if (cont.charLive.placement) {
					continue;
				}
				if (cont.isStateIncapacitated()) {
					continue;
				}
				if (cont.state == State.AttackMove && Random.value < 0.75f) {
					continue;
				}
				if (!cont.position.isNear(pos, cont.liveStats.HearRange))
					continue;
				QueueMovementAdd(cont, pos, State.Walking);
			}
		}
	}

	public static void KillCharacter(CharacterLive charLive) {
		foreach (var team in Teams) {
			team.enemies.Remove(charLive);
			team.list.Remove(charLive);
		}
		// Area membership is undone only for characters assigned to an area, -1 meaning none.
		if (charLive.areaID != -1) {
			var area = GetGameArea(charLive.areaID);
			area.NPC.Remove(charLive);
			area.subGameAreas[charLive.subAreaID].totalCount--;
		}
		foreach (var con in HumansByCUID) {
			// Each registered human gets applyXP for the kill, including the killer and any
			// players.
			con.Value.applyXP(charLive, con.Key);
		}
		foreach (var con in instance.allCharacters) {
			
		}
	}

	public static ItemIcon SpawnItem(Item item, Vector3 pos, float timer = -1f, float scale = 1, int teamID = -1, string netID = null) {
		return instance.spawnItem(item, pos, timer, scale, teamID, netID);
	}

	public static ItemIcon Client_SpawnItem(int itemID, int itemUID, Vector3 pos, int colorID, float scale)
    {
		return instance.client_spawnItem(itemID, itemUID, pos, colorID, scale);
	}

	public static ItemIcon SpawnItem(int itemID, Vector3 pos, float timer = -1f, float scale = 1, int teamID = -1, string netID = null) {
		return instance.spawnItem(itemID, pos, timer, scale, teamID, netID);
	}

	ItemIcon spawnItem(int itemID, Vector3 pos, float timer = -1f, float scale = 1, int teamID = -1, string netID = null) {
		var item = DB.getItemByHash(itemID);
		return spawnItem(item, pos, timer, scale, teamID, netID);
	}

	ItemIcon spawnItem(Item item, Vector3 pos, float timer = -1f, float scale = 1, int teamID = -1, string netID = null) {
		// Items with resourceID -1 produce no object and null.
		if (item.resourceID == -1)
			return null;
		// The server always uses the element cube prefab with fixed colour 1 and material 6.
		var itemT = Instantiate(prefabElementCube);
		var icon = itemT.gameObject.AddComponent<ItemIcon>();
		var colorID = 1;
		var materialID = 6;
		icon.server_setupItem(item, materialID, teamID, netID, scale, colorID, timer);
		// The cube is lifted by 70% of its size so it sits above pos, but the network message
		// carries the unlifted pos.
		itemT.position = (pos + Vector3.up * (icon.size.y * 0.7f));

        GameNetworkStreamer.SendItem(null, icon.UID, icon.server_item.hashID, icon.colorID, pos);
        return icon;
	}

	/// <summary>
	/// Client copy: it uses the item's own resource prefab with the UID and colour received, is
	/// placed exactly at pos, and sends nothing.
	/// </summary>
	ItemIcon client_spawnItem(int itemID, int itemUID, Vector3 pos, int colorID, float scale) {
		var item = DB.getItemByHash(itemID);
		var itemT = Instantiate(GameResources.Prefabs[item.resourceID].prefab);
		var icon = itemT.gameObject.AddComponent<ItemIcon>();
		icon.setupItem(colorID, scale, itemUID);
		itemT.position = pos;
		return icon;
	}

	public static CharacterLive CreateNPC(int DBID, int teamID) {

        // This only builds the character data; nothing is instantiated until SpawnNPCServer.
        CharacterLive cL = new CharacterLive(DB.NPC[DBID], DB.Skills, teamID, null);
        cL.dbID = DBID;
		return cL;
	}

	public static void DespawnCharacter(CharacterLive cl) {
		instance.despawnCharacter(cl);
	}

	void despawnCharacter(CharacterLive charLive) {
		// Characters without a controller are already despawned, so this is a no-op.
		if (!charLive.cont)
			return;
		// Pending moves are dropped first so the queue never holds the destroyed unit.
		QueueMovementRemove(charLive.cont);
        // The last world position is copied back before the controller is destroyed.
        charLive.position = charLive.cont.position;
		if (charLive.cont.minimapIcon) {
			charLive.cont.minimapIcon.destroy();
			charLive.cont.minimapIcon = null;
		}
        
		foreach (var team in Teams) {
			team.enemies.Remove(charLive);
			team.list.Remove(charLive);
		}
		HumansByCUID.Remove(charLive.cont.CUID);
		Destroy(charLive.cont.gameObject);
		charLive.cont = null;
    }

	public static UIBlip.Type GetMinimapType(string netID, CharacterLive cl) {
		// Throws KeyNotFoundException for an unknown netID. Checks run in priority order: local
		// player, other player, mission subject, mission giver, enemy, friendly.
		var teamID = GameNetworkManager.PlayersByNetID[netID].teamID;
		if (cl.cont.isLocalPlayer) {
			return UIBlip.Type.Player;
		}
		if (cl.cont is UnitPlayer) {
			return UIBlip.Type.PlayerTeam;
		}

		if (GameMissions.IsMissionSubject(netID, cl))
			return UIBlip.Type.QuestSubject;
		if (GameMissions.IsMissionGiver(netID, cl))
			return UIBlip.Type.QuestGiver;
		
		if (Teams[teamID].enemyTeams.Contains(cl.teamID)) {
			return UIBlip.Type.EnemyNPC;
		}
		return UIBlip.Type.FriendlyNPC;
	}

	public static IndicatorIcon GetIndicatorType(string netID, CharacterLive cl) {
		var from = GameNetworkManager.PlayersByNetID[netID];
		// Checked before mission icons, so it outranks them: level 12 seen by level 6 gives 6 > 5
		// and Hardcore, while 11 against 6 does not.
		if (cl.lvl - from.charLive.lvl > 5) {
			return IndicatorIcon.Hardcore;
		}
		
		if (GameMissions.IsMissionSubject(netID, cl))
			return IndicatorIcon.QuestSubject;
		if (GameMissions.IsMissionGiver(netID, cl))
			return IndicatorIcon.QuestGiver;
		if (cl.placement && cl.placement.saleItems.Count > 0) {
			return IndicatorIcon.Shop;
		}
		return IndicatorIcon.None;
	}

	public static bool IsImportant(string netID, CharacterLive cl) {
		if (GameMissions.IsMissionSubject(netID, cl))
			return true;
		if (GameMissions.IsMissionGiver(netID, cl))
			return true;
		return false;
	}

	public static UnitHuman SpawnNPCClient(int _CUID, Vector3 _position, float _rotationY, int _state, int _dbID, int _bColorID, int _appearanceID) {
		return instance.spawnNPCClient(_CUID, _position, _rotationY, _state, _dbID, _bColorID, _appearanceID);
	}

	UnitHuman spawnNPCClient(int _CUID, Vector3 _position, float _rotationY, int _state, int _dbID, int _bColorID, int _appearanceID) {
		var clone = Instantiate(prefabClientAI);
		var cont = clone.GetComponent<UnitHuman>();
		var rotation = Quaternion.Euler(new Vector3(0, _rotationY, 0));
		clone.name = "ZB_DumbClient_" + _CUID;
		// Dictionary.Add throws if the server's CUID is already registered; registration happens
		// before init.
		HumansByCUID.Add(_CUID, cont);
		cont.CUID = _CUID;
		cont.setPosition(_position);
		cont.setRotation(rotation);
		cont.state = (State)_state;
		cont.setCharacter(_dbID, _appearanceID, _bColorID);
		cont.init();
		return cont;
	}

	public static UnitAI SpawnNPCServer(CharacterLive charLive) {
		return instance.spawnNPCServer(charLive);
	}

	UnitAI spawnNPCServer(CharacterLive charLive) {
		// Controller and data are linked both ways and share one liveStats object; a placement
		// overrides the spawn position and rotation.
		var clone = Instantiate(prefabNetworkAI, charLive.position, charLive.rotation);
		var NetAI = clone.GetComponent<UnitAI>();
		NetAI.charLive = charLive;
        NetAI.charLive.cont = NetAI;
		NetAI.liveStats = charLive.liveStats;
		NetAI.CUID = GetCUID();
		if (charLive.placement) {
			NetAI.setPosition(charLive.placement.position);
			NetAI.setRotation(charLive.placement.rotation);
		}
		allCharacters.Add(charLive);
		addToTeam(charLive);

		// Registered under a fresh CUID, then broadcast to clients with its starting position and
		// state.
		HumansByCUID.Add(NetAI.CUID, NetAI);
        GameNetworkStreamer.SendPosition(NetAI.CUID, NetAI.position, NetAI.rotationY, (int)NetAI.state);
		return NetAI;
	}

	public static CharacterLive SpawnPlayer(CharacterLive cl) {
		return instance.spawnPlayer(cl);
	}

	CharacterLive spawnPlayer(CharacterLive charLive) {
		// The player object must already exist on charLive.transform and carry a UnitPlayer; this
		// method does not add it to HumansByCUID or PlayersByCUID.
		var playerObject = charLive.transform.gameObject;
		// code to Initalize player controller
		charLive.cont = playerObject.GetComponent<UnitPlayer>();
        charLive.cont.charLive = charLive;
		charLive.cont.liveStats = charLive.liveStats;
		charLive.cont.setCharacter(charLive.dbID, charLive.appearanceIndex, 1);
		charLive.cont.init();
		allCharacters.Add(charLive);
		addToTeam(charLive);
        return charLive;
    }

    public void addToTeam(CharacterLive charLive)
    {
        for (int i = 0; i < teams.Count; i++) {
			var team = teams[i];
			if (i == charLive.teamID) {
                charLive.cont.teamID = i;
                team.list.Add(charLive);
			}
			if (team.enemyTeams.Contains(charLive.teamID))
            {
                team.enemies.Add(charLive);
            }
		}
	}
    
	public static void AddStartingPackage(CharacterLive newChar) {
		// Adds four items, the last two with amounts 25 and 5, equips the first and fourth, and
		// fills quick-bar slots 0 to 2.
		AddItem(newChar, 4301);
		AddItem(newChar, 4439);
		AddItem(newChar, 4267, 25);
		AddItem(newChar, 1315, 5);
		newChar.equippedWeaponHashID = 4301;
		newChar.equippedSubItemHashID = 1315;
		newChar.quickBarHashs[0] = 4301;
		newChar.quickBarHashs[1] = 1315;
		newChar.quickBarHashs[2] = 4439;
	}

    public static Item AddItem(CharacterLive cl, int hashID, int amount = 1)
    {
        var item = DB.getItemByHash(hashID);

        cl.addItem(item, amount, false);
        return item;
	}

	void detonation(Gren gren) {
        UnitHuman fromCont;
		// If the thrower is no longer registered, nothing happens at all, including the network
		// message.
		if (!HumansByCUID.TryGetValue(gren.fromCUID, out fromCont)) {
			return;
		}
        CustomMessage.ClientExplosion explosion = new CustomMessage.ClientExplosion();
        explosion.vfx = gren.explosionFX;
        explosion.scale = 0.75f;
        explosion.position = gren.position;

        // The thrower is hit too when in range; every hit is added to a single explosion message
        // sent at the end.
        foreach (var human in HumansByCUID) {
			var damage = UnityEngine.Random.Range(gren.ammo.damage.x, gren.ammo.damage.y);
			var con = human.Value;
			var dist = Vector3.Distance(gren.position, con.position);
			if (dist > gren.ammo.range) {
				continue;
			}
			// Knockback points away from the blast plus 7 units up, multiplied by a value
			// ScaleRange derives from the distance with endpoints 20 and 5.
			var forceDistance = dist.ScaleRange(0, gren.ammo.range, 20, 5f);
			Vector3 force;
			var normDiff = (con.position - gren.position).normalized;
            force = normDiff + (Vector3.up * 7);
            force *= forceDistance;

            // XP is only granted for victims that are not players, and it is given before damage
            // is applied.
            if (!PlayersByCUID.ContainsKey(con.CUID))
            {
                fromCont.giveXP(con.charLive, SkillType.Explosives);
            }
			con.takeDamage(damage, fromCont.charLive);
			var gibbed = false;
			// A victim killed by this blast is ragdolled as gibbed.
			if (con.state == State.Dead)
				gibbed = true;
			con.doRagdoll(force, 0, gibbed);
            explosion.addCandidate(con.CUID, con.position, force, gibbed);
        }
        GameNetworkManager.SendExplosion(explosion);
    }

    public static void SetLevel(CharacterLive cl, int lvl) {
		instance.setLevel(cl, lvl);
	}

    void setLevel(CharacterLive cl, int lvl) {
		// Only zombies get a level: a melee level of round(random·lvl + 1), so lvl 4 with a roll
		// of 0.5 gives 3, within 1..lvl+1.
		switch (cl.type) {
			case CharacterType.Zombie:
				var meleeLevel = Mathf.RoundToInt((UnityEngine.Random.value * lvl) + 1);
				setLevel(cl, SkillType.Melee, meleeLevel);
				break;
			case CharacterType.Male:
			case CharacterType.Female:
			case CharacterType.Turret:
				break;
		}
	}

	public static void SetMinimapIcon(UnitHuman con, UIBlip.Type type) {
		// The same type keeps the icon; a different type replaces it; dead units end up with no
		// new icon.
		if (con.minimapIcon != null) {
			if (type == con.minimapIcon.type)
				return;
			Destroy(con.minimapIcon.gameObject);
		}
		if (con.state == State.Dead) {
			return;
		}
		con.minimapIcon = GameUI.SpawnMinimapIcon(type, con.transform);
	}

    public static void SetIndicator(UnitHuman con, IndicatorIcon? type = null)
    {
        // A dead unit's icon shrinks to zero and is destroyed by the callback; a repeat of the
        // current non-null type changes nothing.
        if (con.currentIndicatorIcon != null)
        {
            if (con.state == State.Dead)
            {
                con.currentIndicatorIcon.animateScale(1, 0, con.destroyIndicatorIcon);
                return;
            }
            // duplicate
            if (con.currentIndicatorIcon.type == type && type != null)
                return;
        }

        // A null type removes any current icon with the same shrink animation.
        if (type == null)
        {
            if (con.currentIndicatorIcon != null)
                con.currentIndicatorIcon.animateScale(1, 0, con.destroyIndicatorIcon);
        }
        else
        {
            con.showIndicatorIcon(type.Value);
        }
    }

    void setLevel(CharacterLive cl, SkillType s, int lvl) {
		// The level is turned into an XP total and added on top of any existing skill experience.
		cl.addSkillExperience(s, Skill.GetXP(lvl));
	}

	// Calculate Trajectory
	public static Vector3 CalculateGrenadeTradjectory(Vector3 origin, Vector3 target, float timeToTarget) {
		// Gives a launch velocity: horizontal speed is flat distance / t, and vertical speed
		// follows from dy = v·t − g·t²/2. A 10 m flat throw with t = 1 and g = 9.81 gives 10
		// horizontal and 4.905 up; t must be non-zero.
		var dstVector = target - origin;
		var dstFlat = dstVector;
		dstFlat.y = 0;
		var dstY = dstVector.y;
		var dstFlatMag = dstFlat.magnitude;
		var timeBig = timeToTarget;
		var v0Y = dstY / timeBig + 0.5f * Physics.gravity.magnitude * timeBig;
		var v0flatMag = dstFlatMag / timeBig;
		var initialForce = dstFlat.normalized;
		initialForce *= v0flatMag;
		initialForce.y = v0Y;
		return initialForce;
	}

}

[System.Serializable]
public class Team {
	public string name;
	public List<int> enemyTeams;
	public List<CharacterLive> list;
	public List<CharacterLive> enemies;
}

[System.Serializable]
public class ResourceHolder {
	public Sprite sprite;
	public Material material;
	public Transform prefab;
}
