/*
 * Builds the match level in code and runs it as a game server. Run sets IsServer before loading,
 * registers Level0 as scene 2, loads the scene named by --scene and hands control to Terminal.
 * Level0 creates the camera, the master connection, the network manager, GameController and the
 * other game objects, wires prefabs from Prefab, Unit and PrefabOf into their fields, and then
 * lets Kit.Fill create any serialized field still null. Explicit assignments come before each
 * Fill, so Fill never replaces them. HUD and windows gather in clientUI, which GameController
 * receives as allClientUI.
 */
using System;
using System.Collections.Generic;
using Barebones.MasterServer;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Example.Kit;

namespace Example
{
    // `example game-server --port P --master IP --master-port N [--spawn-id ID --room-ip IP --room-name NAME
    // --max-players N --map MAP --scene Level0]`: the match scene "Level0" as a game server (GameSpawnerManager
    // reads its own arguments from the command line), normally started by the master's spawner; it runs until
    // the last player leaves, the master goes away, `quit` on standard input, or it is killed. On the client
    // the same scene is loaded by name after the room access.
    public static class Match
    {
        /// <summary>
        /// Level0 reads it to decide whether to add GameSpawnerManager. It stays false when a
        /// client builds the same scene.
        /// </summary>
        public static bool IsServer;

        public static int Run(Options options)
        {
            // Set before LoadScene, so that Level0 sees it while building.
            IsServer = true;
            Scenes.MasterIp = options.Get("master", "127.0.0.1");
            Scenes.MasterPort = options.Get("master-port", 5000);
            // Level0 is registered as the builder for index 2 under the name "Level0", and the
            // scene is then loaded by name, "Level0" by default.
            SceneManager.RegisterScene(2, "Level0", Level0);
            SceneManager.LoadScene(options.Get("scene", "Level0"));
            Terminal.Run(false);
            return 0;
        }

        // The level: the same objects on the game server and on a client (the server hides the client UI).
        public static void Level0()
        {
            UI("EventSystem", null, typeof(EventSystem));
            GameObject cameraObject = new GameObject("Main Camera", typeof(Camera), typeof(RtsCamera), typeof(RtsCameraKeys));
            // Uses Scenes.MasterIp and MasterPort, which Run sets from the options just before
            // loading.
            ConnectionToMaster master = Add<ConnectionToMaster>("ConnectionToMaster", null);
            master.ServerIp = Scenes.MasterIp;
            master.ServerPort = Scenes.MasterPort;
            if (IsServer)
            {
                new GameObject("GameSpawnerManager").AddComponent<GameSpawnerManager>();
            }

            GameNetworkManager network = new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>();
            network.playerPrefab = PlayerPrefab();
            network.minimapCamera = new GameObject("MinimapCamera", typeof(Camera), typeof(CameraFollow));
            network.server_SFXPrefab = Prefab("ServerSFX").transform;

            // The HUD is added first (index 0) and the mission window later. Windows reads
            // clientUI[0] as the HUD's CanvasGroup for GameMenuLevel.canvasMain, so Hud has to run
            // before Windows.
            List<GameObject> clientUI = new List<GameObject>();
            GameController controller = new GameObject("GameController").AddComponent<GameController>();
            controller.START = new GameObject("START").transform;
            controller.gameCamera = cameraObject.GetComponent<RtsCamera>();
            controller.gameCameraKeys = cameraObject.GetComponent<RtsCameraKeys>();
            controller.human = Asset<RuntimeAnimatorController>("human");
            controller.zombie = Asset<RuntimeAnimatorController>("zombie");
            controller.prefabClientAI = Unit<UnitHuman>("ClientAI").transform;
            controller.prefabNetworkAI = Unit<UnitAI>("NetworkAI").transform;
            controller.prefabElementCube = Prefab("ElementCube", typeof(Rigidbody)).transform;
            controller.MainDatabase = DatabaseAsset.Load();
            // Each team names its enemies by index in this list, so the order Survivors (0),
            // Zombies (1) must match their enemyTeams.
            controller.teams = new List<Team>
            {
                new Team { name = "Survivors", enemyTeams = new List<int> { 1 }, list = new List<CharacterLive>(), enemies = new List<CharacterLive>() },
                new Team { name = "Zombies", enemyTeams = new List<int> { 0 }, list = new List<CharacterLive>(), enemies = new List<CharacterLive>() }
            };
            controller.meleeRange = 2f;
            controller.allClientUI = clientUI;
            // Runs after the explicit assignments above, so it only creates objects for serialized
            // fields still null.
            Fill(controller);

            new GameObject("GameNetworkStreamer").AddComponent<GameNetworkStreamer>();
            new GameObject("GameMissions").AddComponent<GameMissions>();
            Scenes.Dialogue();
            Fill(new GameObject("GameLootHandler").AddComponent<GameLootHandler>());
            Fill(new GameObject("GameRespawn").AddComponent<GameRespawn>());
            GameFX fx = new GameObject("GameFX").AddComponent<GameFX>();
            fx.prefabFX = new List<Transform> { Prefab("Explosion", typeof(ParticleFX)).transform, Prefab("Dust", typeof(ParticleFX)).transform };
            fx.prefabProjectiles = new List<Transform> { Prefab("Bullet").transform };
            fx.prefabMuzzle = Prefab("Muzzle", typeof(ParticleFX)).transform;
            Fill(fx);
            Fill(new GameObject("GameSFX").AddComponent<GameSFX>());
            GameResources resources = new GameObject("GameResources").AddComponent<GameResources>();
            // Each entry gets a sprite and material named "resourceN" and a Rigidbody prefab
            // "ResourceN", for N from 0 to 31.
            for (int i = 0; i < 32; i++)
            {
                resources.gameResources.Add(new ResourceHolder { sprite = Asset<Sprite>("resource" + i), material = Asset<Material>("resource" + i), prefab = Prefab("Resource" + i, typeof(Rigidbody)).transform });
            }
            new GameObject("CameraFollow").AddComponent<CameraFollow>();

            GameObject hud = UI("HUD", null, typeof(CanvasGroup));
            clientUI.Add(hud);
            Hud(hud.transform);
            // The minimap camera sits 50 units up and is pitched 90° to look straight down.
            network.minimapCamera.transform.position = new Vector3(0f, 50f, 0f);
            network.minimapCamera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            // Finds the GameUI that Hud created under the HUD object and gives it the minimap
            // camera's Camera.
            hud.GetComponentInChildren<GameUI>().minimapCamera = network.minimapCamera.GetComponent<Camera>();
            Windows(clientUI);
            Fill(Add<GameOptions>("GameOptions", null));
            Scenes.LevelShared();

            // The ground (its top at y 0) that the mouse's ray and thrown grenades meet.
            Collider ground = new GameObject("Ground").AddComponent<Collider>();
            // A box of 400×1×400 centred 0.5 below the origin spans y -1 to 0.
            ground.center = new Vector3(0f, -0.5f, 0f);
            ground.size = new Vector3(400f, 1f, 400f);
            GameArea area = new GameObject("GameArea").AddComponent<GameArea>();
            // The sub-area centred at (60, 0, 60) with size 30 spans 45 to 75 in x and z, inside
            // the 200-wide area around the origin.
            area.bounds = new Bounds(Vector3.zero, new Vector3(200f, 60f, 200f));
            area.subGameAreas.Add(new SubGameArea { bounds = new Bounds(new Vector3(60f, 0f, 60f), new Vector3(30f, 10f, 30f)), zombieCount = 2 });
            GameObject placements = new GameObject("Placements");
            NPCPlacement npc = new GameObject("NPCPlacement").AddComponent<NPCPlacement>();
            npc.transform.SetParent(placements.transform);
            // The placement carries its own position and rotation fields, while its transform
            // stays under Placements.
            npc.position = new Vector3(20f, 0f, 20f);
            npc.rotation = Quaternion.identity;
            Fill(npc);
            Scenes.DialoguePlacements(placements.transform);
            ItemPlacement item = new GameObject("ItemPlacement").AddComponent<ItemPlacement>();
            item.transform.SetParent(placements.transform);
            item.transform.position = new Vector3(-5f, 0f, 5f);
            item.itemID = 2210;
            // The shop gets the same database GameController loaded and the resources list built
            // above.
            Scenes.Shop(controller.MainDatabase, resources);
        }

        // The player's prefab: what UnitPlayer and its base read (identity, agent, animator; CUID -1 until the
        // server sends it).
        static GameObject PlayerPrefab()
        {
            // UnitPlayer with a NetworkIdentity, so the network manager can use it as
            // playerPrefab.
            UnitPlayer player = Unit<UnitPlayer>("UnitPlayer");
            player.gameObject.AddComponent<NetworkIdentity>();
            player.prefabReticle = Prefab("Reticle", typeof(Reticle)).transform;
            return player.gameObject;
        }

        static T Unit<T>(string name) where T : UnitHuman
        {
            // The unit's agent and anim fields point at the NavMeshAgent and Animator added to the
            // same prefab. CUID -1 marks an id not yet sent, which the `units` command skips.
            GameObject go = Prefab(name, typeof(NavMeshAgent), typeof(Animator), typeof(T));
            T unit = go.GetComponent<T>();
            unit.CUID = -1;
            unit.agent = go.GetComponent<NavMeshAgent>();
            unit.anim = go.GetComponent<Animator>();
            // NPCs have a body that the mouse's ray can hit (the local player has none: it would be in the way).
            if (!(unit is UnitPlayer))
            {
                Collider body = go.AddComponent<Collider>();
                body.center = new Vector3(0f, 1f, 0f);
                body.size = new Vector3(1f, 2f, 1f);
            }
            // UnitAI is never a UnitPlayer, so GetComponent<Collider> returns the body added
            // above. The proxy prefab carries a RagdollManager, and real_renderer is an empty
            // child object.
            if (unit is UnitAI ai)
            {
                ai.prefabProxy = Prefab(name + "Proxy", typeof(MLSpace.RagdollManager)).transform;
                ai.real_collider = go.GetComponent<Collider>();
                ai.real_renderer = UI("renderer", go.transform);
            }
            return unit;
        }

        static GameObject Prefab(string name, params Type[] components)
        {
            // The prefab object comes from EngineLoop.NewPrefab, and the listed components are
            // added in the order given.
            GameObject go = EngineLoop.NewPrefab(name);
            foreach (Type t in components)
            {
                go.AddComponent(t);
            }
            return go;
        }

        static T PrefabOf<T>(string name) where T : MonoBehaviour
        {
            // A UI prefab with a RectTransform and T, whose null serialized fields Fill then
            // creates.
            GameObject go = Prefab(name, typeof(RectTransform), typeof(T));
            return Fill(go.GetComponent<T>());
        }

        // The HUD that GameUI drives: ten quick-bar slots, the prefabs it copies, the colours the stream names.
        static void Hud(Transform parent)
        {
            GameUI ui = Add<GameUI>("GameUI", parent);
            ui.equipmentSlots = new List<UISlot>();
            for (int i = 0; i < 10; i++)
            {
                // Ten slots with indices 0 to 9, flagged as equipment before Fill runs on each.
                UISlot slot = Add<UISlot>("equipmentSlot" + i, ui.transform);
                slot.isEquipmentSlot = true;
                slot.index = i;
                Fill(slot);
                ui.equipmentSlots.Add(slot);
            }
            Button("buttonBuyCredits", ui.transform, ui.gameObject, "BuyCredits", "BUY CREDITS");
            UIBlip blip = PrefabOf<UIBlip>("Blip");
            blip.gameObject.AddComponent<UIAnimate>();
            foreach (string type in Enum.GetNames(typeof(UIBlip.Type)))
            {
                // One Image child for each UIBlip.Type name, added in the enum's order, so
                // blip.types[k] matches the k-th name.
                blip.types.Add(Add<Image>("blip" + type, blip.transform).transform);
                blip.types[blip.types.Count - 1].GetComponent<Image>().sprite = Asset<Sprite>("blip" + type);
            }
            ui.blipPrefab = blip.transform;
            TDIcon indicator = PrefabOf<TDIcon>("IndicatorIcon");
            foreach (string iconName in Enum.GetNames(typeof(IndicatorIcon)))
            {
                // Same as for blips: one Image per IndicatorIcon name, in enum order, added to the
                // icon's list.
                Image image = Add<Image>("indicator" + iconName, indicator.transform);
                image.sprite = Asset<Sprite>("indicator" + iconName);
                indicator.icons.Add(image.gameObject);
            }
            ui.indicatorIconPrefab = indicator.transform;
            UIPlayer tile = PrefabOf<UIPlayer>("PlayerIcon");
            ui.playerIconPrefab = tile.transform;
            ui.textPrefab = PrefabOf<TextScrolling>("Text").transform;
            FloatingEnergyBar floating = PrefabOf<FloatingEnergyBar>("Bar");
            // floating.bar and its inner bar exist here because PrefabOf's Fill created them one
            // level deep.
            floating.bar.bar.sprite = Asset<Sprite>("damageBar");
            ui.barPrefab = floating.transform;
            UIIcon icon = PrefabOf<UIIcon>("Icon");
            // PrefabOf's Fill had created a slot for this field. It is set back to null, so the
            // icon prefab belongs to no slot.
            icon.slot = null;
            ui.iconUIPrefab = icon.transform;
            ui.colors = new List<Color> { Color.red, new Color(0f, 1f, 0f, 1f), Color.white, new Color(1f, 0.92f, 0.016f, 1f), new Color(0.4f, 0.8f, 1f, 1f), new Color(1f, 0.5f, 0f, 1f) };
            ui.energyBarCharacterSize = new Vector2(40f, 4f);
            ui.energyBarCubeSize = new Vector2(20f, 3f);
            // experienceBar and wearBar exist only after this Fill, which is why the loop below
            // follows it. tile's bars come from PrefabOf's Fill.
            Fill(ui);
            ui.experienceBar.visible = false;
            foreach (EnergyBar bar in new[] { ui.experienceBar, ui.wearBar, tile.barHealth, tile.barArmor })
            {
                bar.bar.sprite = Asset<Sprite>(bar.name);
                // Each bar gets its own new CanvasGroup in cg.
                bar.cg = bar.gameObject.AddComponent<CanvasGroup>();
            }

            GameMessageBox box = Add<GameMessageBox>("GameMessageBox", parent);
            box.rowPrefab = Prefab("MessageRow", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(GameMessageRow)).GetComponent<GameMessageRow>();
            box.inputField = Add<TMP_InputField>("chatInput", box.transform);
            // Submitting the chat field passes its current text to box.repeat.
            box.inputField.gameObject.AddComponent<InputListener>().onSubmit = () => box.repeat(box.inputField.text);
            Fill(box);
        }

        static void Windows(List<GameObject> clientUI)
        {
            UIInventory inventory = Window<UIInventory>("UIInventory");
            inventory.slots = new List<UISlot>();
            // Twelve inventory slots, which, unlike the quick-bar slots, get no equipment flag or
            // index.
            for (int i = 0; i < 12; i++)
            {
                UISlot slot = Add<UISlot>("inventorySlot" + i, inventory.transform);
                Fill(slot);
                inventory.slots.Add(slot);
            }
            Button("inventoryHide", inventory.transform, inventory.gameObject, "Hide", "CLOSE");
            Fill(inventory);

            // Added with Add rather than Window, so this root gets no CanvasGroup from the helper.
            UIMissionWindow missions = Add<UIMissionWindow>("UIMissionWindow", null);
            // Missions and objectives fade in and out (UIAnimate on their CanvasGroup).
            missions.prefabMission = Fill(Prefab("Mission", typeof(RectTransform), typeof(CanvasGroup), typeof(UIAnimate), typeof(UIMission)).GetComponent<UIMission>()).transform;
            missions.prefabObjective = Fill(Prefab("Objective", typeof(RectTransform), typeof(CanvasGroup), typeof(UIAnimate), typeof(UIObjective)).GetComponent<UIObjective>()).transform;
            Fill(missions);
            clientUI.Add(missions.gameObject);

            UIDialogueWindow dialogue = Window<UIDialogueWindow>("UIDialogueWindow");
            dialogue.prefabAnswer = PrefabOf<UIAnswer>("Answer").transform;
            Fill(dialogue);

            UIShop shop = Add<UIShop>("UIShop", null);
            shop.currentWeapon = null;
            Fill(shop);
            Fill(Window<UINote>("UINote"));

            UILoading loading = Window<UILoading>("UILoading");
            // main_cg is the window's own CanvasGroup, switched off with setEnabled before Fill
            // runs.
            loading.main_cg = loading.GetComponent<CanvasGroup>();
            loading.main_cg.setEnabled(false, 0f);
            Fill(loading);

            GameMenuLevel menu = Add<GameMenuLevel>("GameMenuLevel", null);
            // The HUD's CanvasGroup, relying on the HUD being clientUI[0].
            menu.canvasMain = clientUI[0].GetComponent<CanvasGroup>();
            menu.canvasBlur = Add<CanvasGroup>("canvasBlur", menu.transform);
            menu.canvasMenu = Add<CanvasGroup>("canvasMenu", menu.transform);
            menu.menu_cg = Add<CanvasGroup>("menuPanel", menu.canvasMenu.transform);
            Transform t = menu.menu_cg.transform;
            // Each button sends its message (Options, Exit, Logout) to GameMenuLevel through
            // RunFunction.
            Button("levelOptions", t, menu.gameObject, "Options", "OPTIONS");
            Button("levelExit", t, menu.gameObject, "Exit", "EXIT");
            Button("levelLogout", t, menu.gameObject, "Logout", "LOGOUT");
            Fill(menu);
        }
    }

    public static partial class Scenes
    {
        // The level's share of the menu's parts: the message box, the fade, the UI sounds and the options.
        public static void LevelShared()
        {
            // Shared runs before Options.
            Shared();
            Options();
        }
    }
}
