/*
 * Runs both sides of a UNET game session: as server it admits players, answers their requests and
 * pushes world events, and as client it sends requests and applies the server's replies to units
 * and UI. A joining player is admitted in OnServerAddPlayer, which loads the profile from the
 * master server through FetchProfile and polls for it with WaitForFetch before recording the
 * player in the static lookup tables keyed by netID, session GUID and connection id. Server
 * handlers first check through IsSenderOf that the netID belongs to the sending connection, then
 * change the CharacterLive and reply through the Send helpers. Every cash change goes through
 * AdjustCash, which writes the profile back with UpdateProfile. OnStartServer must run before any
 * server message can arrive, because it registers the handlers and opens the master-server socket.
 */
using Barebones.MasterServer;
using Barebones.Logging;
using Barebones.Networking;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.NetworkSystem;

/// <summary>
/// Extends NetworkManager with static send helpers and instance message handlers, so game code can
/// send without holding a reference while handlers still reach the inherited client field.
/// </summary>
public class GameNetworkManager : NetworkManager
{
    /// <summary>
    /// Turned off in OnStartServer, since a headless server has no minimap to draw.
    /// </summary>
    public GameObject minimapCamera;
    /// <summary>
    /// Instantiated once in OnStartServer to give the server its own sound-effect object.
    /// </summary>
    public Transform server_SFXPrefab;

    /// <summary>
    /// Socket from this game server to the master server. It is created in
    /// startGameServerMasterClientConnection, carries the request in Server_OnVerifyIAP and is
    /// closed in OnStopServer.
    /// </summary>
    public static IClientSocket Client;
    private IClientSocket ms_client;

    /// <summary>
    /// Set to true in OnStartServer; NetPlay reads it to decide whether a sound is relayed to every
    /// client or sent up to the server.
    /// </summary>
    public static bool IsServer = false;
    /// <summary>
    /// Keys are NetworkIdentity.netId values as strings, added in OnServerAddPlayer once the
    /// profile has loaded and removed in OnServerDisconnect. IsSenderOf compares the stored
    /// connection with the one a message arrived on.
    /// </summary>
    public static Dictionary<string, NetworkConnection> ConnectionsByNetID = new Dictionary<string, NetworkConnection>();
    /// <summary>
    /// The player's loaded character, keyed by netID; _SendMessageToAll and
    /// _SendMessageToAllInRange iterate this table to find recipients.
    /// </summary>
    public static Dictionary<string, CharacterLive> CharactersByNetID = new Dictionary<string, CharacterLive>();
    /// <summary>
    /// Filled by the FetchProfile callback; WaitForFetch polls this table to learn that a profile
    /// has arrived.
    /// </summary>
    public static Dictionary<string, CharacterLive> CharactersByGUID = new Dictionary<string, CharacterLive>();
    /// <summary>
    /// Keyed by the session GUID from the client's character request, added in the FetchProfile
    /// callback; GetCash, AdjustCash and UpdateProfile reach the profile through GUIDsByID.
    /// </summary>
    public static Dictionary<string, ClientProfile> ProfilesByGUID = new Dictionary<string, ClientProfile>();
    public static Dictionary<string, UnitPlayer> PlayersByNetID = new Dictionary<string, UnitPlayer>();
    /// <summary>
    /// Maps a netID to the session GUID, which bridges the netID tables and the GUID tables.
    /// </summary>
    public static Dictionary<string, string> GUIDsByID = new Dictionary<string, string>();
    /// <summary>
    /// Maps connectionId as a string to netID; OnServerDisconnect starts its lookups here because
    /// it only receives the connection.
    /// </summary>
    public static Dictionary<string, string> NetIDByConnID = new Dictionary<string, string>();

    /// <summary>
    /// Set in Start; static methods use it to start coroutines and to reach the inherited client,
    /// so they fail with a null reference if called before Start.
    /// </summary>
    private static GameNetworkManager inst = null;
    public static GameNetworkManager instance
    {
        get { return inst; }
    }

    /// <summary>
    /// Pairs the master-server profile object, whose property 0 holds the profile as JSON, with the
    /// deserialized Profile the server edits in memory. CUID stays 0 until OnServerAddPlayer
    /// assigns the unit's id, and liveCharID is the index of the chosen character.
    /// </summary>
    public class ClientProfile
    {
        public ObservableServerProfile serverProfile;
        public Profile liveProfile;
        public int CUID;
        public int liveCharID;
    }

#region Setup
    private void Start()
    {
        inst = this;
    }

    /// <summary>
    /// Called from OnStartServer. Each registration sends a client message type to its Server_
    /// handler; one type is registered by a bare number instead of a CustomMessageType constant.
    /// </summary>
    private void registerServerMessageHandlers()
    {
        // Game Server
        NetworkServer.RegisterHandler(CustomMessageType.GetInventory, Server_OnGetInventory);
        NetworkServer.RegisterHandler(CustomMessageType.MoveInventory, Server_OnMoveInventory);
        NetworkServer.RegisterHandler(CustomMessageType.SetEquipment, Server_OnSetEquipment);
        NetworkServer.RegisterHandler(CustomMessageType.RemoveEquipment, Server_OnRemoveEquipment);
        NetworkServer.RegisterHandler(CustomMessageType.UseInventoryItem, Server_OnUseInventoryItem);
        NetworkServer.RegisterHandler(CustomMessageType.DropInventoryItem, Server_OnDropInventoryItem);
        NetworkServer.RegisterHandler(CustomMessageType.GetCUID, Server_OnGetCUID);
        NetworkServer.RegisterHandler(CustomMessageType.GetWeapon, Server_OnGetCurrentWeapon);
        NetworkServer.RegisterHandler(CustomMessageType.GetItems, Server_OnGetItems);
        NetworkServer.RegisterHandler(CustomMessageType.PlayerTileUpdate, OnGetPlayerTile);
        NetworkServer.RegisterHandler(CustomMessageType.DialogueAnswer, Server_OnRecievedDialogAnswer);
        NetworkServer.RegisterHandler(CustomMessageType.MissionUpdate, Server_OnRecievedSendAllMissions);
        NetworkServer.RegisterHandler(CustomMessageType.SFX, Server_OnRecievedSFX);
        NetworkServer.RegisterHandler(CustomMessageType.ShopBuy, Server_OnBuyItem);
        NetworkServer.RegisterHandler(CustomMessageType.ShopBuyUpgrade, Server_OnBuyUpgrade);
        NetworkServer.RegisterHandler(CustomMessageType.MessageClient, Server_OnRecievedChatMessage);
        NetworkServer.RegisterHandler(CustomMessageType.UnlockExtraInventory, Server_OnRecievedUnlockExtraInventory);
        NetworkServer.RegisterHandler(CustomMessageType.GetEquipment, Server_OnGetStoredEquipped);
        NetworkServer.RegisterHandler(CustomMessageType.GetAppearance, Server_OnRecievedAppearanceRequest);
        NetworkServer.RegisterHandler(CustomMessageType.GetDamageBar, Server_OnRecievedDamageBarRequest);
        NetworkServer.RegisterHandler(CustomMessageType.PlayerInput, Server_OnRecievedClientInputData);
        NetworkServer.RegisterHandler(999, Server_OnVerifyIAP);
    }

    /// <summary>
    /// Reads the inherited client field, so it has to run once the NetworkClient exists.
    /// Unit-specific messages are handled on the NetPlayer prefab and not here.
    /// </summary>
    public void registerClientMessageHandlers()
    {
        //// GameClient and unit specific messages are on the NetPlayer prefab
        client.RegisterHandler(CustomMessageType.Stream, GameNetworkStreamer.RecieveChunk);
        //// Game Server
        client.RegisterHandler(CustomMessageType.SetInventory, Client_OnSetInventory);
        client.RegisterHandler(CustomMessageType.EquipWeapon, Client_EquipWeapon);
        client.RegisterHandler(CustomMessageType.SetWeaponAmmo, Client_SetWeaponAmmo);
        client.RegisterHandler(CustomMessageType.FireWeapon, Client_OnFireWeapon);
        client.RegisterHandler(CustomMessageType.AddCUID, Client_OnAddCUID);
        client.RegisterHandler(CustomMessageType.RemoveCUID, Client_OnRemoveCUID);
        client.RegisterHandler(CustomMessageType.ItemConsume, Client_OnConsumedItem);
        client.RegisterHandler(CustomMessageType.ItemExpired, Client_OnExpiredItem);
        client.RegisterHandler(CustomMessageType.SetGrenadeAmmo, Client_SetGrenadeAmmo);
        client.RegisterHandler(CustomMessageType.EquipGrenade, Client_EquipGrenade);
        client.RegisterHandler(CustomMessageType.FireGrenade, Client_OnFireGrenade);
        client.RegisterHandler(CustomMessageType.Dialogue, Client_OnRecievedDialog);
        client.RegisterHandler(CustomMessageType.MissionUpdate, Client_OnRecievedMissionUpdate);
        client.RegisterHandler(CustomMessageType.MissionObjectiveUpdate, Client_OnRecievedObjectiveUpdate);
        client.RegisterHandler(CustomMessageType.MissionRemove, Client_OnRecievedMissionRemove);
        client.RegisterHandler(CustomMessageType.SFX, Client_OnRecievedSFX);
        client.RegisterHandler(CustomMessageType.Shop, Client_OnRecievedShop);
        client.RegisterHandler(CustomMessageType.DoKnockdown, Client_OnKnockdown);
        client.RegisterHandler(CustomMessageType.DoExplosion, Client_OnExplosion);
        client.RegisterHandler(CustomMessageType.State, Client_StateChange);
        client.RegisterHandler(CustomMessageType.UnlockExtraInventoryFailed, Client_OnUnlockExtraInventoryFailed);
        client.RegisterHandler(CustomMessageType.UnequipWeapon, Client_UnequipWeapon);
    }

    /// <summary>
    /// Connects to the address of the scene's ConnectionToMaster component on a fixed port, and
    /// only logs once connected. If the scene has no ConnectionToMaster, FindObjectOfType returns
    /// null and the Connect line throws.
    /// </summary>
    public void startGameServerMasterClientConnection()
    {
        Client = new Barebones.Networking.ClientSocketUnet();
        Client.Connected += () =>
        {
            UnityEngine.Debug.LogError("Game Server: Connected to master server!");
        };
        ConnectionToMaster master = FindObjectOfType<ConnectionToMaster>();
        Client.Connect(master.ServerIp, 49198);
    }

    /// <summary>
    /// Returns null when the sender's device id is not in AdminDeviceIDs or the first word is not
    /// ADMIN, and Server_OnRecievedChatMessage then treats the text as ordinary chat; any other
    /// return value is a reply for the sender alone. Text is uppercased and split on single spaces,
    /// so two spaces in a row produce an empty word. Example: "admin char 12 cash 500" gives
    /// [ADMIN, CHAR, 12, CASH, 500] and calls AdjustCash with 500 on the player whose CUID is 12.
    /// </summary>
    public string Server_ParseForCommands(string s, string id)
    {
        // id is the uid field of the chat message, which the client's SendMessage fills with the
        // device identifier only when it sends a command.
        if (!GameNetworkStreamer.Settings.AdminDeviceIDs.Contains(id))
        {
            return null;
        }
        string[] words = s.ToUpper().Split(' ');
        if (words[0] == "ADMIN")
        {
            if (words.Length < 2) return ("Command incomplete");

            int cuid;
            int itemHash;
            int skillIndex;
            float cash;
            UnitHuman candidate;
            switch (words[1])
            {
                // A CHAR command needs at least ADMIN, CHAR, a CUID and a subcommand; every
                // subcommand that passes its own checks, and any fourth word not listed, returns
                // "Command accepted".
                case "CHAR":
                    if (words.Length < 4) return ("Command incomplete");
                    if (!Int32.TryParse(words[2], out cuid)) return ("Command format incorrect");
                    switch (words[3])
                    {
                        case "MISSION":
                            if (words.Length < 3) return ("Command incomplete");
                            break;
                        case "ITEM":
                            if (words.Length < 5) return ("Command incomplete");
                            if (!Int32.TryParse(words[4], out itemHash)) return ("Command format incorrect");
                            break;
                        // The server kills and ragdolls the unit itself, then broadcasts a
                        // knockdown with isDead set so clients within range show the same death.
                        case "KILL":
                            if (!GameController.HumansByCUID.TryGetValue(cuid, out candidate)) return ("Invalid candidate");
                            candidate.stateChange(State.Dead);
                            candidate.doRagdoll(Vector3.zero, 0, true);
                            CustomMessage.ClientKnockdown killMsg = new CustomMessage.ClientKnockdown();
                            killMsg.CUID = candidate.CUID;
                            killMsg.position = candidate.position;
                            killMsg.force = Vector3.zero;
                            killMsg.isDead = true;
                            SendKnockdown(killMsg);
                            break;
                        // Same as KILL except that the unit's state is left alone and isDead is
                        // false, so clients ragdoll the unit without killing it.
                        case "KNOCK":
                            if (!GameController.HumansByCUID.TryGetValue(cuid, out candidate)) return ("Invalid candidate");
                            candidate.doRagdoll(Vector3.zero, 0, false);
                            CustomMessage.ClientKnockdown knockMsg = new CustomMessage.ClientKnockdown();
                            knockMsg.CUID = candidate.CUID;
                            knockMsg.position = candidate.position;
                            knockMsg.force = Vector3.zero;
                            knockMsg.isDead = false;

                            SendKnockdown(knockMsg);
                            break;
                        // The amount may be negative; AdjustCash refuses any change that would
                        // take the balance below zero.
                        case "CASH":
                            if (words.Length < 5) return ("Command incomplete");
                            if (!float.TryParse(words[4], out cash)) return ("Command format incorrect");
                            if (!GameController.HumansByCUID.TryGetValue(cuid, out candidate)) return ("Invalid candidate");
                            // Only players have a cash profile, so an NPC CUID is rejected.
                            if (!(candidate is UnitPlayer)) return ("Invalid candidate");
                            AdjustCash((candidate as UnitPlayer).netID, cash);
                            break;
                        // words[4] is cast to SkillType and words[5], a level, is read into the
                        // itemHash variable. Example: "ADMIN CHAR 7 LVL 2 10" adds Skill.GetXP(10)
                        // + 100 experience to skill 2 of unit 7.
                        case "LVL":
                            if (words.Length < 6) return ("Command incomplete");
                            if (!Int32.TryParse(words[4], out skillIndex)) return ("Command format incorrect");
                            if (!Int32.TryParse(words[5], out itemHash)) return ("Command format incorrect");
                            if (!GameController.HumansByCUID.TryGetValue(cuid, out candidate)) return ("Invalid candidate");
                            float xp = Skill.GetXP(itemHash) + 100;
                            candidate.charLive.addSkillExperience((SkillType)skillIndex, xp);
                            break;
                    }
                    return ("Command accepted");
                case "ITEM":
                    if (words.Length < 3) return ("Command incomplete");
                    if (!Int32.TryParse(words[2], out cuid)) return ("Command format incorrect");
                    return ("Command accepted");
                case "SPAWN":
                    return ("Command accepted");
            }
            // Reached when the second word is none of CHAR, ITEM or SPAWN.
            return ("Bad command");
        }
        return (null);
    }

    /// <summary>
    /// Sends the unit's state as index1 and its CUID as the string ID to players within
    /// GlobalNPCRange of the unit; Client_StateChange parses the ID back to an int. Nothing is sent
    /// for an unknown CUID.
    /// </summary>
    public static void SendState(int _CUID)
    {
        UnitHuman cont;
        if (!GameController.HumansByCUID.TryGetValue(_CUID, out cont))
        {
            return;
        }
        var msg = new CustomMessage.StringTwoIntsAndAFloat
        {
            ID = _CUID.ToString(),
            index1 = (int)cont.state,
        };

        _SendMessageToAllInRange(cont.position, CustomMessageType.State, msg);
    }

    /// <summary>
    /// Sends one MissionUpdate per live mission. SendMission indexes ConnectionsByNetID directly,
    /// so the netID has to be connected.
    /// </summary>
    public static void SendAllMissions(string _netID)
    {
        CharacterLive charLive;
        if (!CharactersByNetID.TryGetValue(_netID, out charLive))
        {
            return;
        }
        foreach (MissionBase miss in charLive.liveMissions)
        {
            SendMission(_netID, miss);
        }
    }

    /// <summary>
    /// A unit is sent when it is within GlobalNPCRange of the requesting player or
    /// GameController.IsImportant marks it for that player, and dead units are always left out.
    /// </summary>
    public static void SendAllAppearances(string _netID)
    {
        UnitPlayer tPlayer;
        if (!PlayersByNetID.TryGetValue(_netID, out tPlayer))
        {
            return;
        }
        foreach (var kvp in GameController.HumansByCUID)
        {
            UnitHuman cont = kvp.Value;
            if (!tPlayer.position.isNear(cont.position, GameNetworkStreamer.Settings.GlobalNPCRange) && !GameController.IsImportant(_netID, cont.charLive))
            {
                continue;
            }
            if (cont.state == State.Dead) continue;
            _sendAppearance(tPlayer, cont);
        }
    }

    /// <summary>
    /// The send waits in a coroutine until the subject reports isReady, so the appearance data
    /// comes from a fully set up unit. A dbID of -1 is logged with the character's name, but the
    /// send goes ahead.
    /// </summary>
    public static void SendAppearance(string _netID, int _CUID)
    {
        UnitPlayer tPlayer;
        UnitHuman subject;
        if (!GameController.HumansByCUID.TryGetValue(_CUID, out subject))
        {
            return;
        }
        if (!PlayersByNetID.TryGetValue(_netID, out tPlayer))
        {
            return;
        }
        if (subject.charLive.dbID == -1)
        {
            Debug.LogError(subject.charLive.name);
        }
        instance.StartCoroutine(WaitForReady(subject, () =>
            {
                _sendAppearance(tPlayer, subject);
            }));
    }

    /// <summary>
    /// sceneIndex is 1 for another player, 0 for a unit on the viewer team's enemy list and 2 for
    /// anything else; a player is never classed as an enemy because the player check comes first.
    /// Minimap and indicator types are chosen for this viewer, so two players can receive different
    /// values for the same unit.
    /// </summary>
    private static void _sendAppearance(UnitPlayer player, UnitHuman cont)
    {
        int dbID = cont.charLive.dbID;
        int appearanceIndex = cont.charLive.appearanceIndex;
        int minimap = (int)GameController.GetMinimapType(player.netID, cont.charLive);
        int indicator = (int)GameController.GetIndicatorType(player.netID, cont.charLive);
        int sceneIndex = 2;
        if (cont is UnitPlayer)
        {
            sceneIndex = 1;
        }
        else if (player.team.enemies.Contains(cont.charLive))
        {
            sceneIndex = 0;
        }
        GameNetworkStreamer.SendAppearance(player.netID, cont.CUID, appearanceIndex, dbID, sceneIndex, minimap, indicator, 1f, (int)cont.state);
    }

    /// <summary>
    /// A null target and an empty sender name send the text to everyone as a public message.
    /// </summary>
    public static void SendMessagePublic(string tx)
    {
        GameNetworkStreamer.SendMessage(null, string.Empty, tx, (int)GameMessageBox.Type.Public);
    }

    /// <summary>
    /// Targets a single player by netID with the Local message type.
    /// </summary>
    public static void SendMessageLocal(string _netID, string tx)
    {
        GameNetworkStreamer.SendMessage(_netID, string.Empty, tx, (int)GameMessageBox.Type.Local);
    }

    /// <summary>
    /// nm is the sender's display name; the target is null, so the team scope is left to
    /// GameNetworkStreamer.
    /// </summary>
    public static void SendMessageTeam(string nm, string tx)
    {
        GameNetworkStreamer.SendMessage(null, nm, tx, (int)GameMessageBox.Type.Team);
    }

    /// <summary>
    /// The mission id travels as a string, and Client_OnRecievedMissionRemove parses it back with
    /// int.Parse.
    /// </summary>
    public static void SendRemoveMission(string netID, int mUID)
    {
        NetworkConnection conn = ConnectionsByNetID[netID];
        StringMessage msg = new StringMessage(mUID.ToString());
        conn.Send(CustomMessageType.MissionRemove, msg);
    }

    public static void SendMission(string _netID, MissionBase _miss)
    {
        NetworkConnection conn = ConnectionsByNetID[_netID];
        CustomMessage.MissionClient msg = new CustomMessage.MissionClient(_miss);
        conn.Send(CustomMessageType.MissionUpdate, msg);
    }

    public static void SendObjective(string _netID, ObjectiveBase _obj)
    {
        NetworkConnection conn = ConnectionsByNetID[_netID];
        CustomMessage.ObjectiveClient msg = new CustomMessage.ObjectiveClient(_obj);
        conn.Send(CustomMessageType.MissionObjectiveUpdate, msg);
    }

    /// <summary>
    /// Builds the shop screen for a player at the vendor whose CUID is given. Each weapon on sale
    /// is listed with the player's skill level and the indices of its fitted attachments, taken
    /// from the player's own copy when the player already owns one, so the client can see which
    /// upgrades are already bought. Example: a weapon whose attachments are fitted, not fitted,
    /// fitted is listed with attachments [0, 2]. The items field carries the whole sale list,
    /// weapons and other items alike.
    /// </summary>
    public static void SendShopList(string netID, int CUID)
    {
        UnitHuman tender = null;
        if (!GameController.HumansByCUID.TryGetValue(CUID, out tender))
        {
            Debug.LogError("SHOP REFRESH: Failed to find tender CUID");
            return;
        }
        // A null placement fails the implicit bool check, so a unit without a placement logs and
        // sends nothing.
        if (!tender.charLive.placement || tender.charLive.placement.saleItems.Count == 0)
        {
            Debug.LogError("SHOP REFRESH: No placement or items for sale");
            return;
        }
        UnitPlayer tPlayer = null;
        if (!PlayersByNetID.TryGetValue(netID, out tPlayer))
        {
            Debug.LogError("SHOP REFRESH: Failed to find tPlayer by netID");
            return;
        }
        List<CustomMessage.Shop.Weapon> weaponUpgrades = new List<CustomMessage.Shop.Weapon>();
        foreach (int hashID in tender.charLive.placement.saleItems)
        {
            Item item = GameController.DB.getItemByHash(hashID);
            if (item is Weapon)
            {
                Weapon gItem = item as Weapon;
                bool owned = false;
                if (tPlayer.charLive.getFirstItem(hashID) != null)
                {
                    gItem = tPlayer.charLive.getFirstItem(hashID) as Weapon;
                    owned = true;
                }
                List<int> attachmentsH = new List<int>();
                for (int i = 0; i < gItem.attachments.Count; i++)
                {
                    WeaponAttachment att = gItem.attachments[i];
                    if (att.fitted)
                    {
                        attachmentsH.Add(i);
                    }
                }
                weaponUpgrades.Add(new CustomMessage.Shop.Weapon { hashID = gItem.hashID, skillLevel = tPlayer.charLive.getSkillLevel(gItem.skill), attachments = attachmentsH, owned = owned });
            }
        }
        CustomMessage.Shop msg = new CustomMessage.Shop()
        {
            CUID = tender.charLive.cont.CUID,
            items = tender.charLive.placement.saleItems,
            dollars = GetCash(tPlayer.netID),
            weapons = weaponUpgrades
        };
        // Unlike the lookups above, a missing netID throws here instead of being logged.
        NetworkConnection conn = ConnectionsByNetID[netID];
        conn.Send(CustomMessageType.Shop, msg);
    }

    public static void SendDialogue(string netID, CustomMessage.Dialogue msg)
    {
        NetworkConnection conn = ConnectionsByNetID[netID];
        conn.Send(CustomMessageType.Dialogue, msg);
    }

    /// <summary>
    /// Streams every item lying in the world to one player, each with its UID, hash, colour and
    /// position.
    /// </summary>
    public static void SendAllItems(string netID)
    {
        foreach (var kvp in GameController.ItemsByUID)
        {
            int UID = kvp.Key;
            ItemIcon icon = kvp.Value;
            GameNetworkStreamer.SendItem(netID, UID, icon.server_item.hashID, icon.colorID, icon.position);
        }
    }

    /// <summary>
    /// Sent to every player, not only those in range, so each client removes the picked-up icon.
    /// </summary>
    public static void SendConsumeItem(int _itemUID, int _CUID)
    {
        CustomMessage.ItemConsume msg = new CustomMessage.ItemConsume() { CUID = _CUID, itemUID = _itemUID };
        _SendMessageToAll(CustomMessageType.ItemConsume, msg);
    }

    public static void SendExpiredItem(int _itemUID)
    {
        IntegerMessage msg = new IntegerMessage(_itemUID);
        _SendMessageToAll(CustomMessageType.ItemExpired, msg);
    }

    /// <summary>
    /// Sends health, armour, cash and the name label once the unit is ready. Cash is read through
    /// cont as UnitPlayer, so the CUID must belong to a player. Example label: a level 4 character
    /// named Ana shows as Ana&lt;color=white&gt; [4].
    /// </summary>
    public static void SendPlayerTile(string _netID, int _CUID)
    {
        UnitHuman cont;
        if (!GameController.HumansByCUID.TryGetValue(_CUID, out cont))
        {
            print("Game Server: Get player data failed for ID: " + _CUID);
            return;
        }
        instance.StartCoroutine(WaitForReady(cont, () =>
        {
            Debug.LogError(cont.charLive.name + ":" + cont.charLive.appearanceIndex + ":" + cont.charLive.resourceID);
            GameNetworkStreamer.SendPlayerTile(_netID, _CUID, cont.charLive.liveStats.MaxArmor, cont.charLive.armorPerc,
                cont.charLive.liveStats.MaxHealth, cont.charLive.healthPerc, GetCash((cont as UnitPlayer).netID), cont.charLive.resourceID,
                cont.charLive.name + "<color=white> [" + cont.charLive.lvl + "]");
        }));
    }

    /// <summary>
    /// Polls once per frame, so the callback runs on the main thread in the first frame that
    /// isReady is true; it never runs if the unit never becomes ready.
    /// </summary>
    public static IEnumerator WaitForReady(UnitHuman cont, Action callback)
    {
        while (!cont.isReady)
        {
            yield return null;
        }
        callback();
    }

    /// <summary>
    /// Fills the server-side UIInventory from the character before building the message, then sends
    /// the same layout that _GetInventoryFor produces for the move handlers.
    /// </summary>
    public static void SendInventory(string netID)
    {
        CharacterLive charLive;
        if (!CharactersByNetID.TryGetValue(netID, out charLive))
        {
            print("Game Server: Get Inventory Request Failed for ID: " + (netID));
            return;
        }
        UIInventory.Populate(charLive);
        CustomMessage.InventorySet msg = _GetInventoryFor(charLive);
        NetworkConnection conn = ConnectionsByNetID[netID];
        conn.Send(CustomMessageType.SetInventory, msg);
    }

    /// <summary>
    /// Recipients come from CharactersByNetID, so a connection whose character has not been
    /// registered receives nothing. With the default skipCUID of -1 no player is skipped.
    /// </summary>
    private static void _SendMessageToAll(short msgID, MessageBase msg, int skipCUID = -1, int channel = Channels.DefaultReliable)
    {
        foreach (var kvp in CharactersByNetID)
        {
            UnitHuman cont = kvp.Value.cont;
            if (skipCUID == cont.CUID)
            {
                continue;
            }
            ConnectionsByNetID[kvp.Key].SendByChannel(msgID, msg, channel);
        }
    }

    /// <summary>
    /// A range of -1 means GlobalNPCRange. Distance is measured from the given position to each
    /// recipient's own unit. position is nullable, but .Value is read without a check, so passing
    /// null throws.
    /// </summary>
    private static void _SendMessageToAllInRange(Vector3? position, short msgID, MessageBase msg, float range = -1, int skipCUID = -1, int channel = Channels.DefaultReliable)
    {
        if (range == -1)
        {
            range = GameNetworkStreamer.Settings.GlobalNPCRange;
        }
        foreach (var kvp in CharactersByNetID)
        {
            UnitHuman cont = kvp.Value.cont;
            if (skipCUID == cont.CUID)
            {
                continue;
            }
            bool ok = position.Value.isNear(cont.position, range);
            if (ok)
            {
                ConnectionsByNetID[kvp.Key].SendByChannel(msgID, msg, channel);
            }
        }
    }

    /// <summary>
    /// Reports the ammo state of the current weapon to its owner. A weapon with an ammoID sends the
    /// total of all matching ammo stacks as index1 and the loaded magazine as index2; example:
    /// stacks of 30 and 12 give index1 = 42. A weapon with ammoID 0 sends index1 = -1 and the wear
    /// ratio in float1, and the client shows wear in place of a round count.
    /// </summary>
    public static void SendWeaponAmmo(string _netID)
    {
        CharacterLive charLive = CharactersByNetID[_netID];
        NetworkConnection conn = ConnectionsByNetID[_netID];
        int ammoID = charLive.cont.currentWeapon.ammoID;
        // The CUID is taken from the stored profile, which OnServerAddPlayer set to the unit's
        // CUID.
        int CUID = ProfilesByGUID[GUIDsByID[_netID]].CUID;
        WeaponLive wep = charLive.cont.currentWeapon;
        if (ammoID != 0)
        {
            List<Item> ammos = charLive.getAllItems(ammoID);
            int linkAmount = 0;
            foreach (Item item in ammos)
            {
                linkAmount += (item as AmmoLive).amount;
            }

            CustomMessage.StringTwoIntsAndAFloat msg = new CustomMessage.StringTwoIntsAndAFloat() { ID = CUID.ToString(), index1 = linkAmount, index2 = wep.magazine };
            conn.Send(CustomMessageType.SetWeaponAmmo, msg);
        }
        else
        {
            CustomMessage.StringTwoIntsAndAFloat msg = new CustomMessage.StringTwoIntsAndAFloat() { ID = CUID.ToString(), index1 = -1, float1 = wep.wearLevelCur / wep.wearLevelMax };
            conn.Send(CustomMessageType.SetWeaponAmmo, msg);
        }
    }

    /// <summary>
    /// Totals every grenade stack with the equipped grenade's hash. When the total is 0, or no
    /// grenade is equipped, it clears the stored sub-item hash, unequips on the server and sends
    /// EquipGrenade with index1 = -1, which Client_EquipGrenade reads as unequip; otherwise it
    /// sends the new count.
    /// </summary>
    public static void SendGrenadeAmmo(string _netID)
    {
        int CUID = ProfilesByGUID[GUIDsByID[_netID]].CUID;
        CharacterLive charLive = CharactersByNetID[_netID];
        NetworkConnection conn = ConnectionsByNetID[_netID];
        int linkAmount = 0;
        if (charLive.cont.currentGrenade != null)
        {
            int subHash = charLive.cont.currentGrenade.hashID;
            List<Item> ammos = charLive.getAllItems(subHash);

            foreach (Item item in ammos)
            {
                linkAmount += (item as GrenadeLive).amount;
            }
        }
        if (linkAmount == 0)
        {
            CustomMessage.StringTwoIntsAndAFloat msg = new CustomMessage.StringTwoIntsAndAFloat() { ID = CUID.ToString(), index1 = -1 };
            charLive.cont.charLive.equippedSubItemHashID = -1;
            charLive.cont.equipGrenade(null);
            conn.Send(CustomMessageType.EquipGrenade, msg);
        }
        else
        {
            CustomMessage.StringTwoIntsAndAFloat msg = new CustomMessage.StringTwoIntsAndAFloat() { ID = CUID.ToString(), index1 = linkAmount };
            conn.Send(CustomMessageType.SetGrenadeAmmo, msg);
        }
    }

    /// <summary>
    /// Skips the connection whose netID matches msg.netID so the client that played the sound does
    /// not hear it twice. Sounds that start on the server come from NetPlay with an empty netID,
    /// which matches no key, so every client gets them.
    /// </summary>
    public static void SendSFXServer(CustomMessage.SFX msg)
    {
        foreach (var kvp in ConnectionsByNetID)
        {
            if (kvp.Key != msg.netID)
            {
                kvp.Value.Send(CustomMessageType.SFX, msg);
            }
        }
    }

    /// <summary>
    /// Uses the default GlobalNPCRange around the knockdown position.
    /// </summary>
    public static void SendKnockdown(CustomMessage.ClientKnockdown msg)
    {
        _SendMessageToAllInRange(msg.position, CustomMessageType.DoKnockdown, msg);
    }

    /// <summary>
    /// Explosions go to every player regardless of distance.
    /// </summary>
    public static void SendExplosion(CustomMessage.ClientExplosion msg)
    {
        _SendMessageToAll(CustomMessageType.DoExplosion, msg);
    }

    /// <summary>
    /// Grenade and weapon fire reach twice the usual range, so shots are shown farther away than
    /// other events.
    /// </summary>
    public static void SendFireGrenade(CustomMessage.ClientFireGrenade msg)
    {
        _SendMessageToAllInRange(msg.position, CustomMessageType.FireGrenade, msg, GameNetworkStreamer.Settings.GlobalNPCRange * 2);
    }

    public static void SendFireWeapon(Vector3 pos, CustomMessage.ClientFireWeapon msg)
    {
        _SendMessageToAllInRange(pos, CustomMessageType.FireWeapon, msg, GameNetworkStreamer.Settings.GlobalNPCRange * 2);
    }

    /// <summary>
    /// The CUID travels as a string; Client_UnequipWeapon parses it and equips null on that unit.
    /// </summary>
    public static void SendUnequipWeapon(int CUID)
    {
        _SendMessageToAll(CustomMessageType.UnequipWeapon, new StringMessage(CUID.ToString()));
    }
#endregion
#region Client Send
    /// <summary>
    /// The check is on the master-server connection, but the message goes over this manager's game
    /// client connection. When the master connection is down the message is dropped silently.
    /// </summary>
    public static void Send(short msgType, MessageBase msg)
    {
        if (Msf.Client.Connection.IsConnected)
        {
            instance.client.connection.Send(msgType, msg);
        }
    }

    /// <summary>
    /// Uses the local player's netID, which the server compares with the sending connection before
    /// charging for the slot.
    /// </summary>
    public static void SendUnlockInventory()
    {
        StringMessage msg = new StringMessage(UnitHuman.LocalPlayer.netID);
        Send(CustomMessageType.UnlockExtraInventory, msg);
    }

    public static void SendGetDamageBar(string _netID, int _CUID)
    {
        var msg = new CustomMessage.StringTwoIntsAndAFloat()
        {
            ID = _netID,
            index1 = _CUID
        };
        Send(CustomMessageType.GetDamageBar, msg);
    }

    public static void GetAppearance(string _netID, int _CUID)
    {
        var msg = new CustomMessage.StringTwoIntsAndAFloat()
        {
            ID = _netID,
            index1 = _CUID
        };
        Send(CustomMessageType.GetAppearance, msg);
    }

    public static void SendGetCurrentlyEquipped(string netID)
    {
        StringMessage msg = new StringMessage(netID);
        Send(CustomMessageType.GetEquipment, msg);
    }

    /// <summary>
    /// Chat always goes out as type 1. Only with command set does it carry the device identifier,
    /// which Server_ParseForCommands matches against AdminDeviceIDs before running anything.
    /// </summary>
    public static void SendMessage(UnitPlayer cont, string tx, bool command = false)
    {
        CustomMessage.Message msg = new CustomMessage.Message()
        {
            netID = cont.netID,
            text = tx,
            type = 1
        };
        if (command)
        {
            msg.uid = SystemInfo.deviceUniqueIdentifier;
        }
        Send(CustomMessageType.MessageClient, msg);
    }

    public static void SendShopBuyItem(CustomMessage.StringTwoIntsAndAFloat msg)
    {
        Send(CustomMessageType.ShopBuy, msg);
    }

    public static void SendShopBuyUpgrades(CustomMessage.Weapon msg)
    {
        Send(CustomMessageType.ShopBuyUpgrade, msg);
    }

    /// <summary>
    /// An empty tx asks the server to open the conversation with unit _CUID.
    /// </summary>
    public static void SendDialogueAnswer(string _netID, int _CUID)
    {
        CustomMessage.DialogueReply msg = new CustomMessage.DialogueReply()
        {
            netID = _netID,
            CUID = _CUID,
            tx = string.Empty
        };
        Send(CustomMessageType.DialogueAnswer, msg);
    }

    public static void SendSFXClient(CustomMessage.SFX msg)
    {
        Send(CustomMessageType.SFX, msg);
    }

    /// <summary>
    /// A numeric tx is read on the server as an option id, and any other text is run as a dialogue
    /// command.
    /// </summary>
    public static void SendDialogueAnswer(string _netID, int _CUID, string _tx)
    {
        CustomMessage.DialogueReply msg = new CustomMessage.DialogueReply()
        {
            netID = _netID,
            CUID = _CUID,
            tx = _tx
        };
        Send(CustomMessageType.DialogueAnswer, msg);
    }

    public static void GetLiveMissions(string _netID)
    {
        Send(CustomMessageType.MissionUpdate, new StringMessage(_netID));
    }

    /// <summary>
    /// An fxID of -1 tells receivers to play the sound by typeID instead of by clip id. A client
    /// sends the sound to the server, which relays it to the others; the server sends straight to
    /// clients.
    /// </summary>
    public static void NetPlay(int tID, int fID, float _vol, float _dist, Vector3 _pos, string netid = "")
    {
        CustomMessage.SFX msg = new CustomMessage.SFX()
        {
            netID = netid,
            typeID = tID,
            fxID = fID,
            position = _pos,
            volume = _vol,
            distance = _dist
        };
        if (!IsServer)
        {
            SendSFXClient(msg);
        }
        else
        {
            SendSFXServer(msg);
        }
    }

    public static void GetAllLiveItems(string _netID)
    {
        Send(CustomMessageType.GetItems, new StringMessage(_netID));
    }

    public static void GetPlayerTile(string _netID, int CUID)
    {
        var msg = new CustomMessage.StringTwoIntsAndAFloat()
        {
            ID = _netID,
            index1 = CUID
        };
        Send(CustomMessageType.PlayerTileUpdate, msg);
    }

    public static void GetCUID(string _netID)
    {
        Send(CustomMessageType.GetCUID, new StringMessage(_netID));
    }

    public static void GetInventory(string _netID)
    {
        Send(CustomMessageType.GetInventory, new StringMessage(_netID));
    }

    public static void ReloadWeapon(string _netID)
    {
        Send(CustomMessageType.ReloadWeapon, new UnityEngine.Networking.NetworkSystem.StringMessage(_netID));
    }

    public static void GetCurrentWeapon(int _CUID)
    {
        Send(CustomMessageType.GetWeapon, new StringMessage(_CUID.ToString()));
    }

    /// <summary>
    /// Swaps two bag slots; the server answers with a full SetInventory.
    /// </summary>
    public static void MoveInventoryItem(string _netID, int _frmIndex, int _toIndex)
    {
        CustomMessage.InventoryMove msg = new CustomMessage.InventoryMove()
        {
            netID = _netID,
            fromIndex = _frmIndex,
            toIndex = _toIndex
        };
        Send(CustomMessageType.MoveInventory, msg);
    }

    /// <summary>
    /// Same payload as MoveInventoryItem under another type: fromIndex is a bag slot and toIndex a
    /// quick bar slot.
    /// </summary>
    public static void MoveToEquipmentBar(string _netID, int _frmIndex, int _toIndex)
    {
        CustomMessage.InventoryMove msg = new CustomMessage.InventoryMove()
        {
            netID = _netID,
            fromIndex = _frmIndex,
            toIndex = _toIndex
        };
        Send(CustomMessageType.SetEquipment, msg);
    }

    /// <summary>
    /// Only fromIndex is used; the server clears that quick bar slot.
    /// </summary>
    public static void RemoveFromEquipmentBar(string _netID, int _frmIndex)
    {
        CustomMessage.InventoryMove msg = new CustomMessage.InventoryMove()
        {
            netID = _netID,
            fromIndex = _frmIndex
        };
        Send(CustomMessageType.RemoveEquipment, msg);
    }

    public static void UseInventoryItem(string _netID, int _UID)
    {
        var msg = new CustomMessage.StringTwoIntsAndAFloat()
        {
            ID = _netID,
            index1 = _UID
        };
        Send(CustomMessageType.UseInventoryItem, msg);
    }

    public static void FireMelee(string netID)
    {
        Send(CustomMessageType.FireMelee, new StringMessage(netID));
    }

    public static void SendClientInputData(CustomMessage.ClientInputData _data)
    {
        Send(CustomMessageType.PlayerInput, _data);
    }

    public static void SendDropIventoryItem(CustomMessage.DropInventoryItem _msg)
    {
        Send(CustomMessageType.DropInventoryItem, _msg);
    }
#endregion
#region Server Recv
    /// <summary>
    /// A is the player's netID and B is forwarded to the master server as a request. On Success the
    /// response's B is parsed as a float and added to the player's cash with AdjustCash; a
    /// non-numeric B makes float.Parse throw, and a Failed status changes nothing.
    /// </summary>
    public void Server_OnVerifyIAP(NetworkMessage netmsg)
    {
        CustomMessage.StringPair iapMsg = netmsg.ReadMessage<CustomMessage.StringPair>();
        string netID = iapMsg.A;
        if (!IsSenderOf(netID, netmsg.conn))
        {
            return;
        }
        StringPairPacket iapPacket = new StringPairPacket { A = iapMsg.B };
        Client.SendMessage(602, iapPacket, (status, response) =>
            {
                StringPairPacket final = response.Deserialize(new StringPairPacket());
                switch (status)
                {
                    case ResponseStatus.Success:
                        float dlls = float.Parse(final.B);
                        AdjustCash(netID, dlls);
                        break;
                    case ResponseStatus.Failed:
                        break;
                }
            });
    }

    /// <summary>
    /// Drops the item with the given UID. If it was the equipped weapon, the stored hash is
    /// cleared, any reload is cancelled and every client is told to unequip. If it was the equipped
    /// grenade, SendGrenadeAmmo recounts the rest and unequips when none are left. The item is then
    /// spawned in the world at the position the client sent, carrying its full amount.
    /// </summary>
    public void Server_OnDropInventoryItem(NetworkMessage netmsg)
    {
        CustomMessage.DropInventoryItem msg = netmsg.ReadMessage<CustomMessage.DropInventoryItem>();
        UnitPlayer player;
        if (!IsSenderOf(msg.netID, netmsg.conn) || !PlayersByNetID.TryGetValue(msg.netID, out player))
        {
            return;
        }
        Item item = player.charLive.getItemByUID(msg.itemUID);
        if (item == null)
        {
            return;
        }
        player.charLive.removeItem(item);
        if (player.currentWeapon == item)
        {
            player.charLive.equippedWeaponHashID = -1;
            player.server_cancelReload();
            player.equipWeapon(null);
            SendUnequipWeapon(player.CUID);
        }
        if (player.currentGrenade == item)
        {
            SendGrenadeAmmo(msg.netID);
        }
        SendMessageLocal(msg.netID, "Dropped <color=white>" + Mathf.RoundToInt(item.amount) + "</color> x <color=yellow>" + item.name + "</color>");
        SendInventory(msg.netID);

        ItemIcon gridIcon = GameController.SpawnItem(item, msg.position);
        gridIcon.server_amount = item.amount;
    }

    public void Server_OnRecievedSendAllMissions(NetworkMessage netmsg)
    {
        string netID = netmsg.ReadMessage<StringMessage>().value;
        SendAllMissions(netID);
    }

    /// <summary>
    /// Passes movement and action input to the player's unit once the netID matches the sending
    /// connection.
    /// </summary>
    public void Server_OnRecievedClientInputData(NetworkMessage netmsg)
    {
        CustomMessage.ClientInputData msg = netmsg.ReadMessage<CustomMessage.ClientInputData>();
        UnitPlayer player;
        if (!IsSenderOf(msg.netID, netmsg.conn) || !PlayersByNetID.TryGetValue(msg.netID, out player))
        {
            return;
        }
        player.recieveInputData(msg);
    }

    /// <summary>
    /// Both paths strip characters with Validator.CharacterClean. A command sends its reply only to
    /// the sender; ordinary chat is also profanity-filtered, sent under the character's name and
    /// shown over the speaker's head, cut to 10 characters in quotes.
    /// </summary>
    public void Server_OnRecievedChatMessage(NetworkMessage netmsg)
    {
        CustomMessage.Message msg = netmsg.ReadMessage<CustomMessage.Message>();
        UnitPlayer player;
        if (!IsSenderOf(msg.netID, netmsg.conn) || !PlayersByNetID.TryGetValue(msg.netID, out player))
        {
            return;
        }
        string parseMSG = Server_ParseForCommands(msg.text, msg.uid);
        string filteredMSG = Validator.CharacterClean(msg.text);
        if (string.IsNullOrEmpty(parseMSG))
        {
            filteredMSG = Validator.ProfanityClean(filteredMSG);
            SendMessageTeam(player.charLive.name, "<color=white>" + filteredMSG + "</color>");
            if (player)
            {
                string headmessage = "\"" + filteredMSG.Truncate(10) + "\"";
                GameNetworkStreamer.SendHeadText(null, player.CUID, headmessage, 5, 1f);
            }
        }
        else
        {
            GameNetworkStreamer.SendMessage(msg.netID, string.Empty, parseMSG, (int)GameMessageBox.Type.Local);
        }
    }

    /// <summary>
    /// The reply goes to the netID named in the message, for the CUID in index1.
    /// </summary>
    public void Server_OnRecievedAppearanceRequest(NetworkMessage netmsg)
    {
        CustomMessage.StringTwoIntsAndAFloat msg = netmsg.ReadMessage<CustomMessage.StringTwoIntsAndAFloat>();
        SendAppearance(msg.ID, msg.index1);
    }

    /// <summary>
    /// Shows the armour bar (type 1) while armour is left, otherwise the health bar (type 0); a
    /// unit with neither armour nor health gets no reply.
    /// </summary>
    public void Server_OnRecievedDamageBarRequest(NetworkMessage netmsg)
    {
        CustomMessage.StringTwoIntsAndAFloat msg = netmsg.ReadMessage<CustomMessage.StringTwoIntsAndAFloat>();
        UnitHuman cont;
        if (!GameController.HumansByCUID.TryGetValue(msg.index1, out cont))
        {
            return;
        }
        if (cont.charLive.liveStats.CurrentArmor > 0)
        {
            GameNetworkStreamer.SendSmallDamageBar(msg.ID, cont.CUID, cont.charLive.armorPerc, 1);
        }
        else if (cont.charLive.liveStats.CurrentHealth > 0)
        {
            GameNetworkStreamer.SendSmallDamageBar(msg.ID, cont.CUID, cont.charLive.healthPerc, 0);
        }
    }

    /// <summary>
    /// Example: with 8 slots the next slot costs (8 - 5) * 50 = 150, and with exactly 5 it costs 0.
    /// When the cash is short the client is told through UnlockExtraInventoryFailed and the slot
    /// count stays the same.
    /// </summary>
    public void Server_OnRecievedUnlockExtraInventory(NetworkMessage netmsg)
    {
        StringMessage msg = netmsg.ReadMessage<StringMessage>();
        string netID = msg.value;
        CharacterLive charLive;
        if (!IsSenderOf(netID, netmsg.conn) || !CharactersByNetID.TryGetValue(netID, out charLive))
        {
            print("Game Server: Unlock inventory Failed for ID: " + (netID));
            return;
        }
        // The cost grows with each slot bought, because inventorySlots is increased after every
        // successful purchase.
        float cost = (charLive.inventorySlots - 5) * 50;
        if (!AdjustCash(netID, -cost))
        {
            ConnectionsByNetID[netID].Send(CustomMessageType.UnlockExtraInventoryFailed, new StringMessage());
            return;
        }
        charLive.inventorySlots += 1;
        SendInventory(netID);
        SendPlayerTile(netID, charLive.cont.CUID);
    }

    /// <summary>
    /// The server plays nothing itself and relays the sound to every client except the sender.
    /// </summary>
    public void Server_OnRecievedSFX(NetworkMessage netmsg)
    {
        CustomMessage.SFX msg = netmsg.ReadMessage<CustomMessage.SFX>();
        SendSFXServer(msg);
    }

    /// <summary>
    /// The three reply forms sent by SendDialogueAnswer pick between starting a talk, choosing an
    /// option and running a text command.
    /// </summary>
    public void Server_OnRecievedDialogAnswer(NetworkMessage netmsg)
    {
        CustomMessage.DialogueReply msg = netmsg.ReadMessage<CustomMessage.DialogueReply>();
        if (!IsSenderOf(msg.netID, netmsg.conn))
        {
            return;
        }
        if (msg.tx == string.Empty)
        {
            GameDialogue.Talk(msg.netID, msg.CUID);
        }
        else
        {
            int optionID;
            if (Int32.TryParse(msg.tx, out optionID))
            {
                GameDialogue.Get(msg.netID, msg.CUID, optionID);
            }
            else
            {
                GameDialogue.Run(msg.netID, msg.CUID, msg.tx);
            }
        }
    }

    public void Server_OnGetItems(NetworkMessage netmsg)
    {
        string netID = netmsg.ReadMessage<StringMessage>().value;
        SendAllItems(netID);
    }

    public void OnGetPlayerTile(NetworkMessage netmsg)
    {
        CustomMessage.StringTwoIntsAndAFloat msg = netmsg.ReadMessage<CustomMessage.StringTwoIntsAndAFloat>();
        var netID = msg.ID;
        SendPlayerTile(netID, msg.index1);
    }

    /// <summary>
    /// Charges only for listed attachments not yet fitted, then fits them all. Indices come from
    /// the client and index the attachments list directly, so an index out of range throws. A
    /// repeated unfitted index is charged each time it appears; example: [1, 1] on an attachment
    /// costing 200 charges 400. The shop is then rebuilt for the vendor in gItemMsg.CUID.
    /// </summary>
    public void Server_OnBuyUpgrade(NetworkMessage msg)
    {
        CustomMessage.Weapon gItemMsg = msg.ReadMessage<CustomMessage.Weapon>();
        CharacterLive charLive;
        if (!IsSenderOf(gItemMsg.netID, msg.conn) || !CharactersByNetID.TryGetValue(gItemMsg.netID, out charLive))
        {
            print("Game Server: Upgrade Failed for ID: " + (gItemMsg.netID));
            return;
        }
        Item invItem = charLive.getFirstItem(gItemMsg.hashID);
        if (invItem == null)
        {
            Debug.LogError("Item not found!");
            return;
        }
        float cost = 0;
        foreach (int upgradeIndex in gItemMsg.attachments)
        {
            WeaponAttachment attachment = (invItem as Weapon).attachments[upgradeIndex];
            if (!attachment.fitted)
            {
                cost += attachment.cost;
            }
        }
        if (!AdjustCash(gItemMsg.netID, -cost))
        {
            Debug.LogError("Not enough money!");
            return;
        }
        // Fitting happens only after AdjustCash succeeds, so a refused payment leaves the weapon
        // unchanged.
        foreach (int upgradeIndex in gItemMsg.attachments)
        {
            (invItem as WeaponLive).attachments[upgradeIndex].fitted = true;
        }
        SendPlayerTile(gItemMsg.netID, charLive.cont.CUID);
        SendShopList(gItemMsg.netID, gItemMsg.CUID);
    }

    /// <summary>
    /// index1 is the item hash and index2 the vendor's CUID. The cash check comes before addItem,
    /// so the item is added only when it can be paid for, and the charge is taken after a
    /// successful add.
    /// </summary>
    public void Server_OnBuyItem(NetworkMessage msg)
    {
        CustomMessage.StringTwoIntsAndAFloat gItemMsg = msg.ReadMessage<CustomMessage.StringTwoIntsAndAFloat>();
        CharacterLive charLive;
        if (!IsSenderOf(gItemMsg.ID, msg.conn) || !CharactersByNetID.TryGetValue(gItemMsg.ID, out charLive))
        {
            print("Game Server: Buy Failed for ID: " + (gItemMsg.ID));
            return;
        }
        // Only an item on the tender's sale list is sold.
        UnitHuman tender;
        if (!GameController.HumansByCUID.TryGetValue(gItemMsg.index2, out tender) || !tender.charLive.placement || !tender.charLive.placement.saleItems.Contains(gItemMsg.index1))
        {
            return;
        }
        Item gItem = GameController.DB.getItemByHash(gItemMsg.index1);
        if (GetCash(gItemMsg.ID) < gItem.cost)
        {
            return;
        }
        if (!charLive.addItem(gItem, 1))
        {
            return;
        }
        if (!AdjustCash(gItemMsg.ID, -gItem.cost))
        {
            return;
        }
        SendInventory(gItemMsg.ID);
        SendPlayerTile(gItemMsg.ID, charLive.cont.CUID);
        SendShopList(gItemMsg.ID, gItemMsg.index2);
    }

    /// <summary>
    /// Re-equips the grenade and weapon whose hashes are stored on the character. The weapon equip
    /// is sent to every connection so all clients show it, while the grenade equip goes only to the
    /// owner. A stored weapon no longer held clears its hash and ends the method.
    /// </summary>
    public void Server_OnGetStoredEquipped(NetworkMessage netmsg)
    {
        string netID = netmsg.ReadMessage<StringMessage>().value;
        CharacterLive charLive;
        if (!IsSenderOf(netID, netmsg.conn) || !CharactersByNetID.TryGetValue(netID, out charLive))
        {
            print("Game Server: Use Inventory Item Request Failed for ID: " + (netID));
            return;
        }
        if (charLive.equippedSubItemHashID != -1)
        {
            GrenadeLive item = charLive.getFirstItem(charLive.equippedSubItemHashID) as GrenadeLive;
            // A missing grenade is forgotten, and the stored weapon below is still restored.
            if (item == null)
            {
                charLive.equippedSubItemHashID = -1;
            }
            else
            {
                CustomMessage.StringTwoIntsAndAFloat cMsg = new CustomMessage.StringTwoIntsAndAFloat() { ID = charLive.cont.CUID.ToString(), index1 = item.hashID };
                charLive.equippedSubItemHashID = item.hashID;
                charLive.cont.equipGrenade(item);
                ConnectionsByNetID[netID].Send(CustomMessageType.EquipGrenade, cMsg);
                SendGrenadeAmmo(netID);
            }
        }
        if (charLive.equippedWeaponHashID != -1)
        {
            WeaponLive item = charLive.getFirstItem(charLive.equippedWeaponHashID) as WeaponLive;
            if (item == null)
            {
                charLive.equippedWeaponHashID = -1;
                return;
            }
            charLive.cont.server_cancelReload();
            charLive.cont.equipWeapon(item);
            CustomMessage.WeaponSet wepMSG = GetSerializedWeapon(charLive, item);
            foreach (var kvp in ConnectionsByNetID)
            {
                kvp.Value.Send(CustomMessageType.EquipWeapon, wepMSG);
            }
            SendWeaponAmmo(netID);
        }
    }

    /// <summary>
    /// index1 is tried first as an item UID and then as an item hash, so the client may send
    /// either. Weapons and grenades are equipped as in Server_OnGetStoredEquipped, quest items and
    /// ammo stop here, and a consumable heals only when health is not full. Example: a heal value
    /// of 40 at level 10 restores 40 * 10 * 0.55 = 220.
    /// </summary>
    public void Server_OnUseInventoryItem(NetworkMessage netmsg)
    {
        CustomMessage.StringTwoIntsAndAFloat msg = netmsg.ReadMessage<CustomMessage.StringTwoIntsAndAFloat>();
        CharacterLive charLive;
        if (!IsSenderOf(msg.ID, netmsg.conn) || !CharactersByNetID.TryGetValue(msg.ID, out charLive))
        {
            print("Game Server: Use Inventory Item Request Failed for ID: " + (msg.ID));
            return;
        }
        Item item = charLive.getItemByUID(msg.index1);
        if (item == null)
        {
            item = charLive.getFirstItem(msg.index1);
        }
        if (item is WeaponLive)
        {
            WeaponLive wepitem = item as WeaponLive;
            charLive.equippedWeaponHashID = wepitem.hashID;
            charLive.cont.server_cancelReload();
            charLive.cont.equipWeapon(wepitem);
            CustomMessage.WeaponSet wepMSG = GetSerializedWeapon(charLive, wepitem);
            foreach (var kvp in ConnectionsByNetID)
            {
                kvp.Value.Send(CustomMessageType.EquipWeapon, wepMSG);
            }
            SendWeaponAmmo(msg.ID);
        }
        else if (item is GrenadeLive)
        {
            GrenadeLive grenadeItem = item as GrenadeLive;
            CustomMessage.StringTwoIntsAndAFloat cMsg = new CustomMessage.StringTwoIntsAndAFloat() { ID = charLive.cont.CUID.ToString(), index1 = grenadeItem.hashID };
            charLive.equippedSubItemHashID = grenadeItem.hashID;
            charLive.cont.equipGrenade(grenadeItem);
            ConnectionsByNetID[msg.ID].Send(CustomMessageType.EquipGrenade, cMsg);
            SendGrenadeAmmo(msg.ID);
        }
        else if (item is QuestLive)
        {
            return;
        }
        else if (item is AmmoLive)
        {
            return;
        }
        if (item is ItemLive)
        {
            GameItem gItem = GameController.DB.getItemByHash(item.hashID) as GameItem;
            ItemLive itemLive = item as ItemLive;
            if (gItem.type == ItemType.Consumable)
            {
                if (charLive.healthPerc != 1)
                {
                    float amount = (itemLive.getCashHealAmount() * charLive.lvl) * 0.55f;
                    charLive.adjustHealth(amount);
                    charLive.useItem(item);
                    SendInventory(msg.ID);
                    SendPlayerTile(msg.ID, charLive.cont.CUID);
                    // The head-text size comes from the heal amount clamped to 0..500, passed to
                    // ScaleRange with output bounds 0.85 and 2.1, so large heals show bigger text.
                    float scale = Extensions.ScaleRange(Mathf.Clamp(amount, 0, 500), 0, 500, 0.85f, 2.1f);
                    StringBuilder sb = new StringBuilder();
                    sb.Append('+');
                    sb.Append(Mathf.Round(amount));
                    sb.Append(" HP");
                    GameNetworkStreamer.SendHeadText(null, charLive.cont.CUID, sb.ToString(), (int)HeadType.Health, scale);
                    SendMessagePublic("<color=white>" + charLive.name + "</color> has used item <color=white>" + gItem.name + "</color>");
                }
            }
        }
    }

    /// <summary>
    /// Lists the indices of fitted attachments; IndexOf returns the first equal element, so the
    /// index depends on how WeaponAttachment defines equality. Accuracy is the character's accuracy
    /// for the weapon's skill, not the weapon's base value.
    /// </summary>
    public static CustomMessage.WeaponSet GetSerializedWeapon(CharacterLive charLive, WeaponLive weapon)
    {
        List<int> attachmentsI = new List<int>();
        foreach (WeaponAttachment att in weapon.attachments)
        {
            if (att.fitted)
            {
                attachmentsI.Add(weapon.attachments.IndexOf(att));
            }
        }
        CustomMessage.WeaponSet weaponSet = new CustomMessage.WeaponSet()
        {
            CUID = charLive.cont.CUID,
            itemHash = weapon.hashID,
            magazine = weapon.magazine,
            accuracy = charLive.getAccuracy(weapon.skill, weapon.accuracy),
            wearlevel = weapon.wearLevelCur,
            attachments = attachmentsI
        };
        return weaponSet;
    }

    /// <summary>
    /// msg.value is a CUID in text form, and int.Parse throws on anything else. The reply goes only
    /// to the asker, and an unarmed unit gets no reply.
    /// </summary>
    public void Server_OnGetCurrentWeapon(NetworkMessage netmsg)
    {
        StringMessage msg = netmsg.ReadMessage<StringMessage>();
        UnitHuman charController;
        if (!GameController.HumansByCUID.TryGetValue(int.Parse(msg.value), out charController))
        {
            print("Game Server: Get currently equipped Request Failed for ID: " + (msg.value));
            return;
        }
        WeaponLive invItem = charController.currentWeapon;
        if (invItem == null) return;
        CustomMessage.WeaponSet weaponSet = GetSerializedWeapon(charController.charLive, invItem);
        netmsg.conn.Send(CustomMessageType.EquipWeapon, weaponSet);
    }

    /// <summary>
    /// inventoryHashs entries are item UIDs, read with getItemByUID, while the quick bar stores the
    /// item's hash. A quick bar slot therefore names a kind of item and not one stack. Indices are
    /// not range-checked, so a bad index throws.
    /// </summary>
    public void Server_OnSetEquipment(NetworkMessage netmsg)
    {
        CustomMessage.InventoryMove msg = netmsg.ReadMessage<CustomMessage.InventoryMove>();
        CharacterLive charLive;
        if (!IsSenderOf(msg.netID, netmsg.conn) || !CharactersByNetID.TryGetValue(msg.netID, out charLive))
        {
            print("Game Server: Move Inventory Request Failed for ID: " + (msg.netID));
            return;
        }
        Item invItem = charLive.getItemByUID(charLive.inventoryHashs[msg.fromIndex]);
        if (invItem == null)
        {
            print("Game Server: Move Inventory request, failed to fetch item");
            return;
        }
        charLive.quickBarHashs[msg.toIndex] = invItem.hashID;
        UpdateProfile(msg.netID);

        CustomMessage.InventorySet resp = _GetInventoryFor(charLive);
        netmsg.conn.Send(CustomMessageType.SetInventory, resp);
    }

    /// <summary>
    /// -1 marks an empty quick bar slot, which _GetInventoryFor sends as an empty entry.
    /// </summary>
    public void Server_OnRemoveEquipment(NetworkMessage netmsg)
    {
        CustomMessage.InventoryMove msg = netmsg.ReadMessage<CustomMessage.InventoryMove>();
        CharacterLive charLive;
        if (!IsSenderOf(msg.netID, netmsg.conn) || !CharactersByNetID.TryGetValue(msg.netID, out charLive))
        {
            print("Game Server: Move Inventory Request Failed for ID: " + (msg.netID));
            return;
        }
        charLive.quickBarHashs[msg.fromIndex] = -1;
        UpdateProfile(msg.netID);

        CustomMessage.InventorySet resp = _GetInventoryFor(charLive);
        netmsg.conn.Send(CustomMessageType.SetInventory, resp);
    }

    public void Server_OnMoveInventory(NetworkMessage netmsg)
    {
        CustomMessage.InventoryMove msg = netmsg.ReadMessage<CustomMessage.InventoryMove>();
        CharacterLive charLive;
        if (!IsSenderOf(msg.netID, netmsg.conn) || !CharactersByNetID.TryGetValue(msg.netID, out charLive))
        {
            print("Game Server: Move Inventory Request Failed for ID: " + (msg.netID));
            return;
        }
        // The items of the two slots change places, so none is lost on an occupied or the same slot.
        int toHash = charLive.inventoryHashs[msg.toIndex];
        charLive.inventoryHashs[msg.toIndex] = charLive.inventoryHashs[msg.fromIndex];
        charLive.inventoryHashs[msg.fromIndex] = toHash;
        UpdateProfile(msg.netID);

        CustomMessage.InventorySet resp = _GetInventoryFor(charLive);
        netmsg.conn.Send(CustomMessageType.SetInventory, resp);
    }

    /// <summary>
    /// The reply carries both netID and CUID so Client_OnAddCUID can find the right controller in
    /// GameClient.LiveControllers.
    /// </summary>
    public void Server_OnGetCUID(NetworkMessage netmsg)
    {
        string netID = netmsg.ReadMessage<StringMessage>().value;
        CharacterLive charLive;
        if (!CharactersByNetID.TryGetValue(netID, out charLive))
        {
            print("Game Server: Get CUID Request Failed for ID: " + (netID));
            return;
        }

        var resp = new CustomMessage.StringTwoIntsAndAFloat()
        {
            ID = netID,
            index1 = charLive.cont.CUID
        };
        netmsg.conn.Send(CustomMessageType.AddCUID, resp);
    }

    public void Server_OnGetInventory(NetworkMessage netmsg)
    {
        string netID = netmsg.ReadMessage<StringMessage>().value;
        SendInventory(netID);
    }
#endregion
    /// <summary>
    /// True only when the netID is registered and its stored connection is the same object the
    /// message came on. Null netIDs and players still waiting for their profile return false.
    /// </summary>
    private static bool IsSenderOf(string netID, NetworkConnection conn)
    {
        NetworkConnection owner;
        return netID != null && ConnectionsByNetID.TryGetValue(netID, out owner) && owner == conn;
    }

    /// <summary>
    /// Builds one entry per bag slot and one per quick bar slot, keeping slot positions. Bag
    /// entries are looked up by UID. Quick bar entries are looked up by hash and, for anything
    /// other than a weapon, carry the summed amount of all stacks; example: stacks of 3 and 2 show
    /// a quantity of 5. A quick bar hash the character no longer holds is sent as an empty entry.
    /// </summary>
    private static CustomMessage.InventorySet _GetInventoryFor(CharacterLive charLive)
    {
        CustomMessage.InventorySet iSet = new CustomMessage.InventorySet();
        foreach (int hashID in charLive.inventoryHashs)
        {
            if (hashID == -1)
            {
                iSet.inventory.Add(new InventoryItem());
                continue;
            }
            Item invItem = charLive.getItemByUID(hashID);
            iSet.inventory.Add(new InventoryItem(invItem));
        }
        foreach (int hashID in charLive.quickBarHashs)
        {
            if (hashID == -1)
            {
                iSet.quickBar.Add(new InventoryItem());
                continue;
            }
            Item item = charLive.getFirstItem(hashID);
            List<Item> items = charLive.getAllItems(hashID);
            int? quantity = null;
            if (item == null)
            {
                iSet.quickBar.Add(new InventoryItem());
                continue;
            }
            if (!(item is Weapon))
            {
                quantity = 0;
                foreach (Item link in items)
                {
                    quantity += link.amount;
                }
            }
            if (quantity != null)
            {
                iSet.quickBar.Add(new InventoryItem(item, quantity.Value));
            }
            else
            {
                iSet.quickBar.Add(new InventoryItem(item));
            }
        }
        return iSet;
    }

#region Client Recv
    /// <summary>
    /// ID carries the CUID as a string, as written by SendState.
    /// </summary>
    public void Client_StateChange(NetworkMessage netmsg)
    {
        CustomMessage.StringTwoIntsAndAFloat msg = (netmsg.ReadMessage<CustomMessage.StringTwoIntsAndAFloat>());
        UnitHuman cont;
        if (!GameController.HumansByCUID.TryGetValue(int.Parse(msg.ID), out cont))
        {
            return;
        }
        cont.stateChange((State)msg.index1);
    }

    public void Client_OnUnlockExtraInventoryFailed(NetworkMessage netmsg)
    {
        string msg = "Sorry, you don't have enough credit to unlock the extra slots.";
        UIMessage.ShowMessage("Ooops!", msg, GameUISFX.Type.Purchase, null);
    }

    /// <summary>
    /// Uses Refresh while the shop is open so a purchase updates the window in place instead of
    /// opening it again.
    /// </summary>
    public void Client_OnRecievedShop(NetworkMessage netmsg)
    {
        CustomMessage.Shop msg = (netmsg.ReadMessage<CustomMessage.Shop>());
        if (UIShop.isVisible)
        {
            UIShop.Refresh(msg);
        }
        else
        {
            UIShop.Show(msg);
        }
    }

    /// <summary>
    /// A real fxID plays that clip; -1 falls back to the sound entry chosen by typeID.
    /// </summary>
    public void Client_OnRecievedSFX(NetworkMessage netmsg)
    {
        CustomMessage.SFX msg = netmsg.ReadMessage<CustomMessage.SFX>();
        if (msg.fxID != -1)
        {
            GameSFX.instance.play(GameSFX.GetClipByID(msg.fxID), msg.volume, msg.distance, msg.position);
            return;
        }
        GameSFX.instance.play(GameSFX.GetEntryByType((GameSFX.Type)msg.typeID), msg.volume, msg.distance, msg.position);
    }

    public void Client_OnRecievedMissionRemove(NetworkMessage netmsg)
    {
        StringMessage msg = netmsg.ReadMessage<StringMessage>();
        int ID = int.Parse(msg.value);
        UIMissionWindow.RemoveMission(ID);
    }

    public void Client_OnRecievedMissionUpdate(NetworkMessage netmsg)
    {
        CustomMessage.MissionClient msg = (netmsg.ReadMessage<CustomMessage.MissionClient>());
        UIMissionWindow.AddMission(msg);
    }

    public void Client_OnRecievedObjectiveUpdate(NetworkMessage netmsg)
    {
        CustomMessage.ObjectiveClient msg = (netmsg.ReadMessage<CustomMessage.ObjectiveClient>());
        UIMissionWindow.UpdateObjective(msg);
    }

    public void Client_OnRecievedDialog(NetworkMessage netmsg)
    {
        CustomMessage.Dialogue dMsg = (netmsg.ReadMessage<CustomMessage.Dialogue>());
        UIDialogueWindow.Show(dMsg);
    }

    /// <summary>
    /// Nothing happens if either the unit or the world item is already gone.
    /// </summary>
    public void Client_OnConsumedItem(NetworkMessage netmsg)
    {
        CustomMessage.ItemConsume msg = netmsg.ReadMessage<CustomMessage.ItemConsume>();
        UnitHuman cont;
        if (!GameController.HumansByCUID.TryGetValue(msg.CUID, out cont))
        {
            print("Client: Consumed item failed for ID: " + (msg.CUID));
            return;
        }
        ItemIcon icon = null;
        if (!GameController.ItemsByUID.TryGetValue(msg.itemUID, out icon))
        {
            return;
        }
        icon.Consume(cont as UnitPlayer);
    }

    public void Client_OnExpiredItem(NetworkMessage netmsg)
    {
        IntegerMessage msg = netmsg.ReadMessage<IntegerMessage>();
        ItemIcon icon = null;
        if (!GameController.ItemsByUID.TryGetValue(msg.value, out icon))
        {
            return;
        }
        icon.Expire();
    }

    public void Client_OnFireGrenade(NetworkMessage netmsg)
    {
        CustomMessage.ClientFireGrenade msg = netmsg.ReadMessage<CustomMessage.ClientFireGrenade>();
        UnitHuman cont;
        if (!GameController.HumansByCUID.TryGetValue(msg.CUID, out cont))
        {
            print("Client: Grenade Fire Request Failed for ID: " + (msg.CUID));
            return;
        }
        cont.client_fireGrenade(msg);
    }

    /// <summary>
    /// The position is set before the ragdoll so every client starts the fall from the server's
    /// position. A dead unit is switched to Dead before the ragdoll starts.
    /// </summary>
    public void Client_OnKnockdown(NetworkMessage netmsg)
    {
        CustomMessage.ClientKnockdown msg = netmsg.ReadMessage<CustomMessage.ClientKnockdown>();
        UnitHuman cont;
        if (!GameController.HumansByCUID.TryGetValue(msg.CUID, out cont))
        {
            return;
        }
        cont.setPosition(msg.position);
        if (msg.isDead)
        {
            cont.stateChange(State.Dead);
        }
        cont.doRagdoll(msg.force, 0, false);
    }

    /// <summary>
    /// Plays the effect and sound once, then moves and ragdolls each listed unit still known on
    /// this client, skipping the rest.
    /// </summary>
    public void Client_OnExplosion(NetworkMessage netmsg)
    {
        CustomMessage.ClientExplosion msg = netmsg.ReadMessage<CustomMessage.ClientExplosion>();
        GameFX.SpawnFX(msg.vfx, msg.position, msg.scale);
        GameSFX.instance.play(GameSFX.GetEntryByType(GameSFX.Type.Explosion), 1, 500, msg.position);
        foreach (CustomMessage.ClientExplosion.Candidate candidate in msg.candidates)
        {
            UnitHuman cont;
            if (!GameController.HumansByCUID.TryGetValue(candidate.CUID, out cont))
            {
                continue;
            }
            cont.setPosition(candidate.position);
            if (candidate.isDead)
            {
                cont.stateChange(State.Dead);
            }
            cont.doRagdoll(candidate.force, 0, candidate.isDead);
        }
    }

    public void Client_OnFireWeapon(NetworkMessage netmsg)
    {
        CustomMessage.ClientFireWeapon msg = netmsg.ReadMessage<CustomMessage.ClientFireWeapon>();
        UnitHuman cont;
        if (!GameController.HumansByCUID.TryGetValue(msg.frm_CUID, out cont))
        {
            print("Client: Weapon Fire Request Failed for ID: " + (msg.frm_CUID));
            return;
        }
        cont.client_fireWeapon(msg);
    }

    /// <summary>
    /// index2 becomes the magazine of the unit's current weapon, so a weapon must be equipped on
    /// this client before the message arrives. The full message goes to GameUI, which also gets the
    /// -1 case for weapons without ammo.
    /// </summary>
    public void Client_SetWeaponAmmo(NetworkMessage netmsg)
    {
        CustomMessage.StringTwoIntsAndAFloat msg = netmsg.ReadMessage<CustomMessage.StringTwoIntsAndAFloat>();
        UnitHuman cont;
        int CUID = int.Parse(msg.ID);
        if (!GameController.HumansByCUID.TryGetValue(CUID, out cont))
        {
            print("Client: Weapon Equip Request Failed for ID: " + (msg.ID));
            return;
        }
        cont.server_cancelReload();
        cont.currentWeapon.magazine = msg.index2;
        GameUI.SetWeaponAmmo(msg);
    }

    /// <summary>
    /// Only the UI count changes; the unit lookup only confirms that the CUID exists.
    /// </summary>
    public void Client_SetGrenadeAmmo(NetworkMessage netmsg)
    {
        CustomMessage.StringTwoIntsAndAFloat msg = netmsg.ReadMessage<CustomMessage.StringTwoIntsAndAFloat>();
        UnitHuman cont;
        int CUID = int.Parse(msg.ID);
        if (!GameController.HumansByCUID.TryGetValue(CUID, out cont))
        {
            print("Client: Weapon Equip Request Failed for ID: " + (msg.ID));
            return;
        }
        GameUI.SetGrenadeAmmo(msg.index1);
    }

    public void Client_UnequipWeapon(NetworkMessage netmsg)
    {
        StringMessage msg = netmsg.ReadMessage<StringMessage>();
        int CUID = int.Parse(msg.value);
        UnitHuman cont;
        if (!GameController.HumansByCUID.TryGetValue(CUID, out cont))
        {
            print("Client: Grenade Equip Request Failed for ID: " + (CUID));
            return;
        }
        cont.equipWeapon(null);
    }

    /// <summary>
    /// -1 unequips. Otherwise a fresh GrenadeLive is built from the item database definition,
    /// because the client holds no copy of the server's inventory item.
    /// </summary>
    public void Client_EquipGrenade(NetworkMessage netmsg)
    {
        CustomMessage.StringTwoIntsAndAFloat msg = netmsg.ReadMessage<CustomMessage.StringTwoIntsAndAFloat>();
        UnitHuman cont;
        int CUID = int.Parse(msg.ID);
        if (!GameController.HumansByCUID.TryGetValue(CUID, out cont))
        {
            print("Client: Grenade Equip Request Failed for ID: " + (msg.ID));
            return;
        }
        if (msg.index1 == -1)
        {
            cont.equipGrenade(null);
            return;
        }
        Item newItem = GameController.DB.getItemByHash(msg.index1);
        GrenadeLive item = new GrenadeLive(newItem as Grenade);
        cont.equipGrenade(item);
    }

    /// <summary>
    /// Rebuilds the weapon from its database definition and applies the server's magazine, accuracy
    /// and fitted attachment indices. An itemHash of -1 leaves the current weapon as it is.
    /// </summary>
    public void Client_EquipWeapon(NetworkMessage netmsg)
    {
        CustomMessage.WeaponSet msg = netmsg.ReadMessage<CustomMessage.WeaponSet>();
        UnitHuman cont;
        if (!GameController.HumansByCUID.TryGetValue(msg.CUID, out cont))
        {
            print("Client: Weapon Equip Request Failed for ID: " + (msg.CUID));
            return;
        }
        if (msg.itemHash != -1)
        {
            Item newItem = GameController.DB.getItemByHash(msg.itemHash);
            WeaponLive item = new WeaponLive(newItem as Weapon);
            item.magazine = msg.magazine;
            item.accuracy = msg.accuracy;
            foreach (int attachIndex in msg.attachments)
            {
                item.attachments[attachIndex].fitted = true;
            }
            cont.equipWeapon(item);
        }
    }

    /// <summary>
    /// Replaces the bag list and then syncs all 10 quick bar slots, so the message must hold at
    /// least 10 quick bar entries. An existing icon is destroyed before the new one is dropped, and
    /// a slot whose entry is empty is cleared.
    /// </summary>
    public void Client_OnSetInventory(NetworkMessage netmsg)
    {
        CustomMessage.InventorySet msg = netmsg.ReadMessage<CustomMessage.InventorySet>();

        UIInventory.Inventory.Clear();
        foreach (InventoryItem item in msg.inventory)
        {
            UIInventory.Inventory.Add(item);
        }

        for (int i = 0; i < 10; i++)
        {
            UISlot slot = GameUI.instance.equipmentSlots[i];
            InventoryItem item = msg.quickBar[i];
            if (item.hashID != -1)
            {
                UIIcon icon = GameUI.SpawnInventoryIcon(item.hashID, item.quantity);
                icon.itemUniqueID = -1;
                if (slot.icon)
                {
                    slot.icon.destroyIcon();
                }
                slot.dropIcon(icon, true);
            }
            else if (slot.icon)
            {
                slot.icon.destroyIcon();
            }
        }
        UIInventory.PopulateClient();
    }

    /// <summary>
    /// Throws if GameClient.LiveControllers has no entry for the netID, so the controller must be
    /// registered before the reply arrives.
    /// </summary>
    public void Client_OnAddCUID(NetworkMessage netmsg)
    {
        CustomMessage.StringTwoIntsAndAFloat msg = netmsg.ReadMessage<CustomMessage.StringTwoIntsAndAFloat>();
        GameClient.LiveControllers[msg.ID].setCUID(msg.index1);
        print("Game Server: New Player " + msg.ID + " [" + msg.index1 + "]");
    }

    /// <summary>
    /// Removes the unit only from the lookup table and leaves its scene object alone.
    /// </summary>
    public void Client_OnRemoveCUID(NetworkMessage netmsg)
    {
        CustomMessage.StringTwoIntsAndAFloat msg = netmsg.ReadMessage<CustomMessage.StringTwoIntsAndAFloat>();
        GameController.HumansByCUID.Remove(msg.index1);
        print("Game Server: Removing Player [" + msg.index1 + "]");
    }
#endregion
#region Server Connection
    /// <summary>
    /// Runs once when hosting starts. Handlers are registered after the world items are spawned,
    /// and the master-server socket opens last.
    /// </summary>
    public override void OnStartServer()
    {
        // The server runs at a capped frame rate of 15.
        Application.targetFrameRate = 15;
        minimapCamera.SetActive(false);
        Instantiate(server_SFXPrefab);
        IsServer = true;
        GameController.StartZombieChecker();
        GameController.instance.setupGameForServer();

        ItemPlacement[] item_placements = FindObjectsOfType<ItemPlacement>();
        foreach (ItemPlacement placement in item_placements)
        {
            placement.spawnItem();
        }

        registerServerMessageHandlers();
        startGameServerMasterClientConnection();
    }

    /// <summary>
    /// Resets the game through setupGameForServer and closes the master-server socket if one was
    /// opened, before the base shutdown.
    /// </summary>
    public override void OnStopServer()
    {
        GameController.instance.setupGameForServer();
        if (Client != null)
        {
            Client.Disconnect();
        }
        base.OnStopServer();
    }
#endregion
#region Client Connection
    /// <summary>
    /// Shows a message, then fades and quits the level once it is dismissed; the base handler is
    /// not called.
    /// </summary>
    public override void OnClientDisconnect(NetworkConnection conn)
    {

        UIMessage.ShowMessage("Ooops!", "Your session has been disconnected.", GameUISFX.Type.Error, () =>
        {
            UIFade.Hide(() =>
            {
                GameMenuLevel.Quit();
            });
        });
    }
#endregion
#region Server Connection
    /// <summary>
    /// Follows connection id to netID to GUID to profile, so it throws for a connection whose
    /// player never finished joining. The profile is saved and every client, the departing one
    /// included, is told to remove the CUID before the player is taken out of each table. The game
    /// server is destroyed when no players are left.
    /// </summary>
    public override void OnServerDisconnect(NetworkConnection conn)
    {
        string connID = conn.connectionId.ToString();
        string netID = NetIDByConnID[connID];
        string guid = GUIDsByID[netID];
        ClientProfile profile = ProfilesByGUID[guid];
        CharacterLive charLive = CharactersByNetID[netID];
        print("Game Server: Disconnecting Player " + (netID));
        UpdateProfile(netID);
        CustomMessage.StringTwoIntsAndAFloat resp = new CustomMessage.StringTwoIntsAndAFloat()
        {
            ID = netID,
            index1 = profile.CUID
        };
        foreach (var kvp in ConnectionsByNetID)
        {
            kvp.Value.Send(CustomMessageType.RemoveCUID, resp);
        }
        GameController.KillCharacter(charLive);
        GameController.HumansByCUID.Remove(profile.CUID);
        GameController.PlayersByCUID.Remove(profile.CUID);
        PlayersByNetID.Remove(netID);
        ConnectionsByNetID.Remove(netID);
        CharactersByNetID.Remove(netID);
        CharactersByGUID.Remove(guid);
        GUIDsByID.Remove(netID);
        ProfilesByGUID.Remove(guid);
        NetIDByConnID.Remove(connID);
        base.OnServerDisconnect(conn);

        Debug.LogError("Players left on server: " + PlayersByNetID.Count);
        if (PlayersByNetID.Count == 0)
        {
            GameSpawnerManager.DestroyGameServer();
        }
    }

    /// <summary>
    /// Throws KeyNotFoundException for a netID that has not finished joining.
    /// </summary>
    public static float GetCash(string _netID)
    {
        return (ProfilesByGUID[GUIDsByID[_netID]]).liveProfile.cash;
    }

    /// <summary>
    /// Returns false and changes nothing when the new balance would be negative; otherwise the
    /// balance is clamped to 0..int.MaxValue, saved, and the player is told with a chat line, a
    /// refreshed tile, a head text and a cash sound everyone can hear. Example: with 100 cash, -150
    /// returns false and -60 leaves 40. "C0" formats the amount as currency with no decimals in
    /// UIShop.Culture.
    /// </summary>
    public static bool AdjustCash(string _netID, float amount)
    {
        Profile tProfile = ProfilesByGUID[GUIDsByID[_netID]].liveProfile;
        UnitPlayer tPlayer = CharactersByNetID[_netID].cont as UnitPlayer;
        string printCash = amount.ToString("C0", UIShop.Culture);
        if (tProfile.cash + amount < 0)
        {
            return false;
        }
        tProfile.cash += amount;
        tProfile.cash = Mathf.Clamp(tProfile.cash, 0, int.MaxValue);
        UpdateProfile(_netID);
        SendMessageLocal(_netID, "Cash adjusted <color=yellow>" + printCash + "</color>!");
        SendPlayerTile(_netID, tPlayer.CUID);
        if (amount > 0)
        {
            GameNetworkStreamer.SendHeadText(null, tPlayer.CUID, "+" + printCash, (int)HeadType.Health, 1f);
        }
        else
        {
            // A negative amount is formatted with its own minus sign.
            GameNetworkStreamer.SendHeadText(null, tPlayer.CUID, printCash, (int)HeadType.Damage, 1f);
        }
        NetPlay((int)GameSFX.Type.PickupCash, -1, 1f, 150f, tPlayer.position);
        return true;
    }

    /// <summary>
    /// Runs asynchronously: the callback adds the player to ProfilesByGUID and CharactersByGUID,
    /// which ends WaitForFetch. On failure it only logs, so the waiting join never continues.
    /// Property 0 holds the profile as JSON, read with type names and ProfileBinder. A guest gets a
    /// new character at index 0 with starting items, written back to the property.
    /// </summary>
    private void FetchProfile(CustomMessage.CharacterRequestClient client_cr)
    {
        CharacterLive charLive = null;
        ObservableServerProfile serverProfile = new ObservableServerProfile(client_cr.username);
        serverProfile.Add(new ObservableString(0, string.Empty));
        print("Game Server: Fetching Character for " + (client_cr.username));
        Msf.Server.Profiles.FillProfileValues(serverProfile, (successful, error) =>
        {
            if (!successful)
            {
                Logs.Error(error);
                return;
            }
            string json = serverProfile.GetProperty<ObservableString>(0).Value;
            JsonSerializerSettings settings = new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.All, SerializationBinder = new ProfileBinder() };
            Profile profile = JsonConvert.DeserializeObject<Profile>(json, settings);
            if (client_cr.isGuest)
            {
                GameController.DB.createNewCharacterInProfile(profile, 0, client_cr.username);
                GameController.AddStartingPackage(profile.characters[0]);
                json = JsonConvert.SerializeObject(profile, settings);
                serverProfile.GetProperty<ObservableString>(0).Set(json);
            }
            charLive = profile.characters[client_cr.index];
            ClientProfile clientProfile = new ClientProfile { liveCharID = client_cr.index, liveProfile = profile, serverProfile = serverProfile };
            // Add throws if the same session GUID is fetched twice while the first is still
            // registered.
            ProfilesByGUID.Add(client_cr.guid, clientProfile);
            CharactersByGUID.Add(client_cr.guid, charLive);
            print("Game Server: Found Character " + charLive.name + " (Session guID:" + client_cr.guid + ")");
        });
    }

    /// <summary>
    /// Serializes the edited Profile with type names and stores it in property 0 of the
    /// master-server profile, the same property FetchProfile reads.
    /// </summary>
    public static void UpdateProfile(string netID)
    {
        JsonSerializerSettings settings = new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.All };
        string guid = GUIDsByID[netID];
        ClientProfile profilePair = ProfilesByGUID[guid];
        string json = JsonConvert.SerializeObject(profilePair.liveProfile, settings);
        profilePair.serverProfile.GetProperty<ObservableString>(0).Set(json);
    }

    /// <summary>
    /// Polls each frame until FetchProfile's callback has stored the character under this GUID.
    /// </summary>
    public static IEnumerator WaitForFetch(string guid, Action callback)
    {
        while (!CharactersByGUID.ContainsKey(guid))
        {
            yield return null;
        }
        callback();
    }

    /// <summary>
    /// Waits the given time and then runs the callback when one is given.
    /// </summary>
    public static IEnumerator WaitForSeconds(float seconds, Action callback = null)
    {
        yield return new WaitForSeconds(seconds);
        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// The character request is the extra message the client attaches in OnClientConnect. The
    /// player object is created at the START point at once, but the connection is attached only
    /// after the profile arrives. netId is read after AddPlayerForConnection, which spawns the
    /// object. The new CUID is also saved on the profile so OnServerDisconnect can remove the unit
    /// later.
    /// </summary>
    public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId, NetworkReader netMsg)
    {
        CustomMessage.CharacterRequestClient client_cr = netMsg.ReadMessage<CustomMessage.CharacterRequestClient>();
        Transform start = GameController.instance.START;
        GameObject playerObject = Instantiate(playerPrefab, start.position, Quaternion.identity);
        NetworkIdentity net = playerObject.GetComponent<NetworkIdentity>();
        FetchProfile(client_cr);
        StartCoroutine(WaitForFetch(client_cr.guid, () =>
            {
                NetworkServer.AddPlayerForConnection(conn, playerObject, playerControllerId);
                string netID = net.netId.ToString();
                CharacterLive charLive = CharactersByGUID[client_cr.guid];
                charLive.transform = playerObject.transform;

                ConnectionsByNetID.Add(netID, conn);
                CharactersByNetID.Add(netID, charLive);
                GUIDsByID.Add(netID, client_cr.guid);
                NetIDByConnID.Add(conn.connectionId.ToString(), netID);

                UnitHuman cont = playerObject.GetComponent<UnitHuman>();
                ClientProfile profile = ProfilesByGUID[client_cr.guid];
                cont.setCUID(GameController.GetCUID());
                cont.setPosition(start.position);
                profile.CUID = cont.CUID;
                Debug.LogError("Game Server: New Player " + net.netId + "[" + cont.CUID + "]");
                GameController.JoinGame(charLive);
                GameController.CalculateAveragePlayerLevel();
                GameController.RefreshZombies();
            }));
    }
    /// <summary>
    /// Attaches GameClient.CurrentClientData to the add-player request, which OnServerAddPlayer
    /// reads as a CharacterRequestClient.
    /// </summary>
    public override void OnClientConnect(NetworkConnection conn)
    {
        print("Client connected!");
        ClientScene.AddPlayer(conn, 0, GameClient.CurrentClientData);
    }
#endregion
}
