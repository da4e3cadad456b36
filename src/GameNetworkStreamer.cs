/*
 * Batches game state into text packets on the server and decodes them on the client. Server-side
 * Send methods serialize values with the separator characters and file them in static queues keyed
 * by netID. Update then drains each queue on its own timer: it builds one string per character,
 * item or message group and passes the list to _SendChunk, which packs the strings behind a
 * network timestamp into size-limited Stream messages. On the client, RecieveChunk splits each
 * message back into packages and routes them by type ID to the _Recieve handlers. Positions for
 * characters the client lacks are parked in the movement cache and trigger an appearance request;
 * the reply spawns the character at the cached position. Awake must run before any static member
 * touches the movement cache.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.Networking.Match;
using Debug = UnityEngine.Debug;

// Class that processes network messages between client/server
public class GameNetworkStreamer : MonoBehaviour
{
    /// <summary>
    /// Client-side list holding the latest position of each character not yet spawned. Each entry
    /// carries an expiry time and is removed either when the character's appearance arrives or when
    /// _FlushSpawnCache finds it expired.
    /// </summary>
    public List<TrackerMovement> movementCache = new List<TrackerMovement>(); // time stamped positional movement icons cache by CUID waiting for recieved appearance message ID
    /// <summary>
    /// Next unscaled time at which the movement cache is scanned. Starting at -1 makes the first
    /// client Update scan at once, and each scan then sets it one second ahead.
    /// </summary>
    private float timerQueueMovementCache = -1f; // time to flush cache because its stale

    /// <summary>
    /// Each of these timers holds the next unscaled time its queue may be sent. Starting at -1
    /// makes the first server Update fire every queue immediately, since Time.unscaledTime is never
    /// negative.
    /// </summary>
    private float timerQueueCharUpdate = -1f; // time to process character queue updates
    private float timerQueueItem = -1f; // time to process ground item updates
    private float timerQueueMessage = -1f; // time to process message queue
    private float timerQueueBarDamage = -1f; // time to process damage queue
    private float timerQueueBarXP = -1f; // time to process XP queue

    // Inner Vars
    private static GameNetworkStreamer inst = null; // instance object
    /// <summary>
    /// Supplies the queue intervals, the chunk size limit, the NPC range and the movement cache
    /// lifetime read throughout this class, shared by all static methods.
    /// </summary>
    public static NetworkSettings Settings = new NetworkSettings(); //Server and Client network settings

    // Delay per character averaging
    public static float AverageDelay = 0f;

    // Character creation queue
    private static List<int> CurrentlySpawningQueue = new List<int>();

    // Client messaging queues
    private static Dictionary<string, Dictionary<int, SerializedData>> QueueCharUpdate = new Dictionary<string, Dictionary<int, SerializedData>>(); // Character update messages
    /// <summary>
    /// Ground item sends per netID, keyed by item ID. The first serialized string queued for an
    /// item is kept until the queue is sent.
    /// </summary>
    private static Dictionary<string, Dictionary<int, string>> QueueItem = new Dictionary<string, Dictionary<int, string>>(); // Item update messages
    /// <summary>
    /// Per netID, the messages in the order they were queued. All of them go out together as one
    /// package.
    /// </summary>
    private static Dictionary<string, List<string>> QueueMessage = new Dictionary<string, List<string>>(); // Game messaging box queue
    /// <summary>
    /// Per netID, one entry per bar ID. Later calls for the same bar only move its endFill.
    /// </summary>
    private static Dictionary<string, List<TrackerBar>> QueueTrackersBarDamage = new Dictionary<string, List<TrackerBar>>(); // Damage queue
    /// <summary>
    /// Per netID, one entry per skill. Later calls for the same skill only move its endXP.
    /// </summary>
    private static Dictionary<string, List<TrackerExperience>> QueueTrackersBarXP = new Dictionary<string, List<TrackerExperience>>(); // XP queue
    /// <summary>
    /// Per netID and character, the latest small health bar values. No timer drives this queue: it
    /// is drained into QueueCharUpdate inside _ProcessCharUpdateQueue and cleared there.
    /// </summary>
    private static Dictionary<string, Dictionary<int, TrackerHealth>> QueueTrackersHealth = new Dictionary<string, Dictionary<int, TrackerHealth>>(); // Smaller health bar queue

    // Serializer Utility
    public const char __SplitTime = '~';
    /// <summary>
    /// From outermost to innermost: '~' ends the timestamp header, '|' separates packages in a
    /// chunk, ':' separates segments within a package, ';' splits a type from its ID or a field ID
    /// from its data, and '^' separates attributes inside a value. The receiver splits on these
    /// characters with no escaping, so serialized values must not contain them.
    /// </summary>
    public const char __SplitPair = ';';
    public const char __SplitAttributes = '^';
    public const char __SplitSubject = ':';
    public const char __SplitChunk = '|';

    // Instance
    public static GameNetworkStreamer instance
    {
        // Returns the component registered in Awake, and null until one has awoken.
        get
        {
            return inst;
        }
    }

    /// <summary>
    /// Registers this component as the shared instance. If more than one exists, the one whose
    /// Awake runs last wins, and the static movement-cache helpers read through it.
    /// </summary>
    void Awake()
    {
        inst = this;
    }

    // Helper method for accessing movement cache outside instance 
    private static List<TrackerMovement> MovementCache 
    {
        // Static code reaches the instance list through this property, so caching or flushing
        // before Awake fails with a null reference.
        get
        {
            return instance.movementCache;
        }
    }

    // Update
    void Update()
    {
        // Clients only maintain the spawn cache, and the server only sends queues. Each server
        // queue has its own interval; with a 0.1 s character interval and a 1 s item interval, for
        // example, character updates go out about ten times as often as item drops.
        if (!GameNetworkManager.IsServer)
        {
            _FlushSpawnCache(ref timerQueueMovementCache);
        }
        else
        {
            // The health bar queue rides on this timer: _ProcessCharUpdateQueue drains it, but
            // only runs when QueueCharUpdate holds at least one netID at its tick.
            _ProcessQueueTimer(QueueCharUpdate, ref timerQueueCharUpdate, Settings.ServerCharUpdateQueueProcess, _ProcessCharUpdateQueue);
            _ProcessQueueTimer(QueueItem, ref timerQueueItem, Settings.ServerItemQueueProcess, _ProcessSendItemQueue);
            _ProcessQueueTimer(QueueMessage, ref timerQueueMessage, Settings.ServerMessageQueueProcess, _ProcessMessageQueue);
            _ProcessQueueTimer(QueueTrackersBarDamage, ref timerQueueBarDamage, Settings.ServerBarDamageQueueProcess, _ProcessBarDamageQueue);
            _ProcessQueueTimer(QueueTrackersBarXP, ref timerQueueBarXP, Settings.ServerBarXPQueueProcess, _ProcessBarXPQueue);
        }
    }

    // Helper method to get player and NPC GameObject and check & compares the range vs the settings for the global range update queue
    private static bool _distanceCheck(string _netID, int _CUID)
    {
        // Returns true when both the player for _netID and the character exist, and they are
        // either within GlobalNPCRange or GameController.IsImportant accepts the pairing. An
        // unknown ID on either side yields false, so nothing is queued for it.
        UnitPlayer charPlayer;
        if (!GameNetworkManager.PlayersByNetID.TryGetValue(_netID, out charPlayer)) { return false; }
        
        UnitHuman charTarget;
        if (!GameController.HumansByCUID.TryGetValue(_CUID, out charTarget)) { return false; }

        if (!charPlayer.position.isNear(charTarget.position, Settings.GlobalNPCRange))
        {
            // A character outside the range still passes when it is marked important for that
            // player.
            if (!GameController.IsImportant(_netID, charTarget.charLive))
            {
                return false;
            }
        }

        return true;
    }


    // Timer helper method for processing the update and clear functions of a queue built onto a dictionary of netID keys and list of serialized strings
    private static void _ProcessQueueTimer(Dictionary<string, List<string>> _queue, ref float _timerCurrent, float _timerReset, Action _callback)
    {
        // Fires once the scheduled time has passed. The callback runs only when the queue has
        // netID entries, and the queue is cleared right after it, so the callback must consume
        // everything it needs before returning.
        if (Time.unscaledTime > _timerCurrent)
        {
            if (_queue.Count > 0)
            {
                // The callback reads its static queue directly; _queue here is used only for the
                // emptiness check and the clear, so each pairing in Update must name the same
                // queue twice.
                _callback();
                _queue.Clear();
            }

            // The next time is set from now whether or not anything was sent: at 12.0 with a 0.25
            // reset, the next check is at 12.25. A slow frame therefore delays later sends rather
            // than bunching them.
            _timerCurrent = Time.unscaledTime + _timerReset;
        }
    }

    // Timer helper method for processing the update and clear functions of a queue built onto a dictionary of netID keys and list of TrackerBarDamage objects
    private static void _ProcessQueueTimer(Dictionary<string, List<TrackerBar>> _queue, ref float _timerCurrent, float _timerReset, Action _callback)
    {
        // Same timing and clearing rule as the string-list overload, applied to the damage bar
        // queue.
        if (Time.unscaledTime > _timerCurrent)
        {
            if (_queue.Count > 0)
            {
                _callback();
                _queue.Clear();
            }

            _timerCurrent = Time.unscaledTime + _timerReset;
        }
    }

    // Timer helper method for processing the update and clear functions of a queue built onto a dictionary of netID keys and list of TrackerBarXP objects
    private static void _ProcessQueueTimer(Dictionary<string, List<TrackerExperience>> _queue, ref float _timerCurrent, float _timerReset, Action _callback)
    {
        // Same timing and clearing rule, applied to the experience bar queue.
        if (Time.unscaledTime > _timerCurrent)
        {
            if (_queue.Count > 0)
            {
                _callback();
                _queue.Clear();
            }

            _timerCurrent = Time.unscaledTime + _timerReset;
        }
    }

    // Timer helper method for processing the update and clear functions of a queue built onto a dictionary of netID keys and SerializedData objects
    private static void _ProcessQueueTimer(Dictionary<string, Dictionary<int, SerializedData>> _queue, ref float _timerCurrent, float _timerReset, Action _callback)
    {
        // Same timing and clearing rule, applied to the character field queue; clearing it also
        // discards the health bars merged into it during the callback.
        if (Time.unscaledTime > _timerCurrent)
        {
            if (_queue.Count > 0)
            {
                _callback();
                _queue.Clear();
            }

            _timerCurrent = Time.unscaledTime + _timerReset;
        }
    }

    // Timer helper method for processing the update and clear functions of a queue built onto a dictionary of netID keys and strings
    private static void _ProcessQueueTimer(Dictionary<string, Dictionary<int, string>> _queue, ref float _timerCurrent, float _timerReset, Action _callback)
    {
        // Same timing and clearing rule, applied to the ground item queue.
        if (Time.unscaledTime > _timerCurrent)
        {
            if (_queue.Count > 0)
            {
                _callback();
                _queue.Clear();
            }

            _timerCurrent = Time.unscaledTime + _timerReset;
        }
    }


    // Cache helper method for removing any stale movement packages for NPCs not yet created by the client
    private static void _FlushSpawnCache(ref float _timerCurrent)
    {
        // Scans at most once per second, on its own fixed interval that Settings does not control.
        if (Time.unscaledTime > _timerCurrent)
        {
            // Walks backwards so that removing the current entry leaves the indexes still to be
            // visited unchanged.
            for (int i = MovementCache.Count - 1; i > -1; i--)
            {
                TrackerMovement movementCache = MovementCache[i];
                
                // An entry expires once its stored time has passed; that time is set to its last
                // update plus ClientMovementCacheFlush.
                if (Time.unscaledTime > movementCache.time)
                {
                    // Dropping the CUID from CurrentlySpawningQueue lets the next position message
                    // for that character be cached again and send a fresh appearance request.
                    CurrentlySpawningQueue.Remove(movementCache.CUID);
                    MovementCache.Remove(movementCache);
                }
            }

            _timerCurrent = Time.unscaledTime + 1f;
        }
    }

    // Cache helper method for getting the cached movement package of a character by CUID
    private static TrackerMovement _GetFromSpawnCache(int _CUID)
    {
        // Linear search that returns the matching entry, or null when the character has no cached
        // movement. _UpdateMovementCache keeps at most one entry per CUID, so the search direction
        // does not change the result.
        for (int i = MovementCache.Count - 1; i > -1; i--)
        {
            if (MovementCache[i].CUID == _CUID)
            {
                return MovementCache[i];
            }
        }
        return null;
    }

    // Method for inserting a serialized character message pack into the queue
    private static void _InsertQueue(string _netID, int _CUID, Dictionary<string, Dictionary<int, SerializedData>> _queue, SerializedPair _pair)
    {
        // The queue has three levels: netID, then character ID, then the field's pair ID. A later
        // value for the same field replaces the earlier one, so each interval sends only the
        // newest position, head text or damage bar per character. For example, head texts of 10
        // and then 15 for one character in the same window send only 15. Missing levels are
        // created on first use.
        Dictionary<int, SerializedData> NetQueue;
        if (_queue.TryGetValue(_netID, out NetQueue))
        {
            SerializedData CUIDQueue;
            if (NetQueue.TryGetValue(_CUID, out CUIDQueue))
            {
                string value;
                if (CUIDQueue.data.TryGetValue(_pair.ID, out value))
                {
                    CUIDQueue.data[_pair.ID] = _pair.data;
                }
                else
                {
                    CUIDQueue.data.Add(_pair.ID, _pair.data);
                }
            }
            else
            {
                NetQueue.Add(_CUID, new SerializedData() { data = new Dictionary<int, string>() { { _pair.ID, _pair.data } } });
            }
        }
        else
        {
            _queue.Add(_netID, new Dictionary<int, SerializedData>() { { _CUID, new SerializedData() { data = new Dictionary<int, string>() { { _pair.ID, _pair.data } } } } });
        }
    }

    // Helper method for updating the movement cache
    private static void _UpdateMovementCache(int _CUID, Vector3 _position, float _rotationY, int _time)
    {
        // Reuses the character's entry when one exists, so repeated positions for an unspawned
        // character refresh a single entry rather than piling up.
        TrackerMovement cache = _GetFromSpawnCache(_CUID);
        if (cache == null)
        {
            cache = new TrackerMovement();
            MovementCache.Add(cache);
        }

        cache.CUID = _CUID;
        // Each update pushes the expiry forward by ClientMovementCacheFlush seconds, so an entry
        // is flushed only after that long without a new position.
        cache.time = Time.unscaledTime + Settings.ClientMovementCacheFlush;
        cache.position = _position;
        cache.rotationY = _rotationY;
        // Receives the delay computed in _RecievePosition, not the sender's raw timestamp.
        cache.timeStamp = _time;
    }

    //Helper method for sending the queued messages to clients in chunks
    private static void _SendChunk(List<string> _data, NetworkConnection _conn)
    {
        int chunks = 1;

        // Packs the items into strings of the form timestamp~item|item. An item is appended before
        // the size check, so a chunk can exceed MaxChunkSize by up to one item. With MaxChunkSize
        // 10 and a five-character header such as 1234~, appending aaaa gives length 9 and the '|'
        // makes 10. Adding bbbb gives 14, over the limit, so 1234~aaaa|bbbb is sent, and cccc
        // starts a new chunk with a fresh timestamp.
        StringBuilder chunkString = new StringBuilder();
        bool firstChunk = false;

        for (int i = 0; i < _data.Count; i++)
        {
            string data = _data[i];

            // Each chunk gets its own timestamp, taken when its first item is added. The receiver
            // uses it to measure transit delay for the positions inside.
            if (!firstChunk)
            {
                chunkString.Append(NetworkTransport.GetNetworkTimestamp());
                chunkString.Append(__SplitTime);
                firstChunk = true;
            }

            chunkString.Append(data);

            if (chunkString.Length > Settings.MaxChunkSize)
            {
                _conn.Send(CustomMessageType.Stream, new StringMessage(chunkString.ToString()));
                // Setting Length to 0 empties the builder for reuse by the next chunk.
                chunkString.Length = 0;

                chunks++;

                firstChunk = false;
            }
            else
            {
                // No separator follows the last item, and none follows a chunk that was just sent,
                // because the next chunk starts with its own header.
                if (i < _data.Count - 1)
                {
                    chunkString.Append(__SplitChunk);
                }
            }
        }

        // Sends the remainder. An empty input list leaves the builder empty, so nothing is sent at
        // all.
        if (chunkString.Length > 0)
        {
            _conn.Send(CustomMessageType.Stream, new StringMessage(chunkString.ToString()));
        }
    }
    

    // Handleer method for receiving chunks of messages
    public static void RecieveChunk(NetworkMessage _netmsg)
    {
        // Expects one Stream message built by _SendChunk: a timestamp, '~', then packages joined
        // by '|'. Each package is split on ':' into a header and segments, and the header on ';'
        // into a type ID and, for characters and items, an ID. A character package reads
        // type;CUID:field;data:field;data, and each segment is dispatched by its field ID. A
        // non-numeric value makes int.Parse throw, which stops the rest of the message.
        string rawMessageString = _netmsg.ReadMessage<StringMessage>().value;

        string[] rawTimePackageArray = rawMessageString.Split(__SplitTime);
        string[] packageArray = rawTimePackageArray[1].Split(__SplitChunk);
        // The header timestamp is the default send time for every position in this message.
        int timeStamp = int.Parse(rawTimePackageArray[0]);

        for (int i = 0; i < packageArray.Length; i++)
        {
            string[] rawPairArray = packageArray[i].Split(__SplitSubject);
            string[] typeFlagArray = rawPairArray[0].Split(__SplitPair);

            // Segment 0 is the header, so values start at index 1. A message package carrying
            // three queued messages, for example, makes three passes here.
            for (int y = 1; y < rawPairArray.Length; y++)
            {
                string[] stringArray = rawPairArray[y].Split(__SplitPair);

                // Unknown field IDs fall through the switch and are ignored.
                if (int.Parse(typeFlagArray[0]) == SerializedIDs.Char)
                {
                    int CUID = int.Parse(typeFlagArray[1]);

                    switch (int.Parse(stringArray[0]))
                    {
                        case SerializedIDs.CharPositionRotationAndTime:
                            _RecievePosition(CUID, stringArray[1], timeStamp, _netmsg);
                            break;
                        case SerializedIDs.CharAppearance:
                            _RecieveAppearance(CUID, stringArray[1]);
                            break;
                        case SerializedIDs.CharDamageBar:
                            _RecievedDamageBar(CUID, stringArray[1]);
                            break;
                        case SerializedIDs.CharHeadText:
                            _RecieveHeadText(CUID, stringArray[1]);
                            break;
                        case SerializedIDs.CharPlayerData:
                            _RecievedPlayerData(CUID, stringArray[1]);
                            break;
                    }
                }

                if (int.Parse(typeFlagArray[0]) == SerializedIDs.Item)
                {
                    int IUID = int.Parse(typeFlagArray[1]);
                    // Only the part of the segment before any ';' is passed on as the item value.
                    _RecieveItem(IUID, stringArray[0]);
                }

                if (int.Parse(typeFlagArray[0]) == SerializedIDs.Message)
                {
                    _RecieveMessage(stringArray[0]);
                }
                
                if (int.Parse(typeFlagArray[0]) == SerializedIDs.BarDamage)
                {
                    _RecieveBarDamage(stringArray[0]);
                }

                if (int.Parse(typeFlagArray[0]) == SerializedIDs.BarXP)
                {
                    _RecieveBarXP(stringArray[0]);
                }
            }
        }
    }

    // Update method for sending the batch of all serialized character queue messages 
    private static void _ProcessCharUpdateQueue()
    {
        // For each player, first turns that player's pending health bars into CharDamageBar fields
        // in QueueCharUpdate, then builds one package per character from all of its queued fields.
        // This way health bars travel in the same chunks as the other character fields.
        foreach (KeyValuePair<string, UnitPlayer> p in GameNetworkManager.PlayersByNetID)
        {
            string netID = p.Key;
            UnitPlayer charPlayer = p.Value;
            List<string> messagesPackage = new List<string>();

            // Smaller damage updates
            Dictionary<int, TrackerHealth> healthQueue;
            if (QueueTrackersHealth.TryGetValue(netID, out healthQueue))
            {
                foreach (KeyValuePair<int, TrackerHealth> pp in healthQueue)
                {
                    _SendDamageBar(netID, pp.Key, pp.Value);
                }
            }

            // Character updates
            Dictionary<int, SerializedData> queue;
            // A player with no queued character fields, even after the health bars were merged,
            // gets nothing this tick.
            if (!QueueCharUpdate.TryGetValue(netID, out queue)) { continue; }

            foreach (KeyValuePair<int, SerializedData> pg in queue)
            {
                int targetCUID = pg.Key;
                Dictionary<int, string> unserialized = pg.Value.data;

                int count = 0;
                StringBuilder rawString = new StringBuilder();
                // Builds type;CUID:field;data:field;data. A character with a queued head text and
                // damage bar, for example, yields two segments after the header, in the
                // dictionary's enumeration order.
                rawString.Append(SerializedIDs.Char);
                rawString.Append(__SplitPair);
                rawString.Append(targetCUID);
                rawString.Append(__SplitSubject);

                foreach (KeyValuePair<int, string> ppp in unserialized)
                {
                    rawString.Append(ppp.Key);
                    rawString.Append(__SplitPair);
                    rawString.Append(ppp.Value);
                    // The ':' goes between fields only, never after the last one.
                    if (count < unserialized.Count - 1)
                    {
                        rawString.Append(__SplitSubject);
                    }
                    count++;
                }

                messagesPackage.Add(rawString.ToString());
            }
            // ConnectionsByNetID must hold every netID in PlayersByNetID, because its indexer
            // throws for a missing key.
            if (messagesPackage.Count > 0)
            {
                GameNetworkStreamer._SendChunk(messagesPackage, GameNetworkManager.ConnectionsByNetID[netID]);
            }
        }
        // Cleared only after the loop over all players, so each player's health entries are
        // consumed before the timer helper clears QueueCharUpdate.
        QueueTrackersHealth.Clear();
    }

    // Update method for sending the batch of all serialized ground item queue messages
    private static void _ProcessSendItemQueue()
    {
        // Items missing from ItemsByUID, or already expiring when the timer fires, are skipped.
        // Because the whole queue is cleared afterwards, they are not retried. Each remaining item
        // becomes type;IUID:value.
        foreach (KeyValuePair<string, UnitPlayer> p in GameNetworkManager.PlayersByNetID)
        {
            string netID = p.Key;
            UnitPlayer charPlayer = p.Value;
            List<string> messagesPackage = new List<string>();

            Dictionary<int, string> queue;
            if (!QueueItem.TryGetValue(netID, out queue)) { continue; }

            foreach (KeyValuePair<int, string> pg in queue)
            {
                int IUID = pg.Key;
                string message = pg.Value;
                ItemIcon icon;
                if (!GameController.ItemsByUID.TryGetValue(IUID, out icon)) { continue; }
                if (icon.isExpiring) { continue; }

                StringBuilder rawString = new StringBuilder();
                rawString.Append(SerializedIDs.Item);
                rawString.Append(__SplitPair);
                rawString.Append(IUID);
                rawString.Append(__SplitSubject);
                rawString.Append(message);
                messagesPackage.Add(rawString.ToString());
            }

            // A player whose items were all skipped passes an empty list, for which _SendChunk
            // sends nothing.
            GameNetworkStreamer._SendChunk(messagesPackage, GameNetworkManager.ConnectionsByNetID[netID]);
        }
    }

    // Update method for sending the batch of all serialized game messaging box queue messages 
    private static void _ProcessMessageQueue()
    { 
        // Scans the whole message queue for each player and keeps the entry whose key equals that
        // player's netID. Keys are unique, so each player gets at most one package, holding all of
        // their messages as type:msg:msg.
        foreach (KeyValuePair<string, UnitPlayer> p in GameNetworkManager.PlayersByNetID)
        {
            string netID = p.Key;
            UnitPlayer charPlayer = p.Value;
            List<string> messagesPackage = new List<string>();

            
            foreach (KeyValuePair<string, List<string>> pg in QueueMessage)
            {
                string messageNetID = pg.Key;
                List<string> messages = pg.Value;
                if (messageNetID != netID) { continue;}

                StringBuilder rawString = new StringBuilder();
                rawString.Append(SerializedIDs.Message);
                rawString.Append(__SplitSubject);

                int count = 0;
                foreach (string message in messages)
                {
                    rawString.Append(message);
                    if (count < messages.Count - 1)
                    {
                        rawString.Append(__SplitSubject);
                    }
                    count++;
                }

                messagesPackage.Add(rawString.ToString());
            }

            // Players with no queued messages pass an empty list and receive nothing.
            GameNetworkStreamer._SendChunk(messagesPackage, GameNetworkManager.ConnectionsByNetID[netID]);
        }
    }

    // Update method for sending the batch of all damage tracker bar queue messages
    private static void _ProcessBarDamageQueue()
    {
        // Makes one package per queued bar, in the form type:text^color^startFill^endFill;
        // _RecieveBarDamage reads the fields in this order.
        foreach (KeyValuePair<string, UnitPlayer> p in GameNetworkManager.PlayersByNetID)
        {
            string netID = p.Key;
            UnitPlayer charPlayer = p.Value;
            List<string> messagesPackage = new List<string>();

            List<TrackerBar> queue;
            if (!QueueTrackersBarDamage.TryGetValue(netID, out queue)) { continue; }

            for (int i = 0; i < queue.Count; i++)
            {
                TrackerBar tracker = queue[i];
                StringBuilder rawString = new StringBuilder();
                rawString.Append(SerializedIDs.BarDamage);
                rawString.Append(__SplitSubject);
                rawString.Append(tracker.text);
                rawString.Append(__SplitAttributes);
                rawString.Append(tracker.colorID);
                rawString.Append(__SplitAttributes);
                rawString.Append(tracker.startFill);
                rawString.Append(__SplitAttributes);
                rawString.Append(tracker.endFill);
                messagesPackage.Add(rawString.ToString());
            }

            GameNetworkStreamer._SendChunk(messagesPackage, GameNetworkManager.ConnectionsByNetID[netID]);
        }
    }

    // Update method for sending the batch of all xp tracker bar queue messages
    private static void _ProcessBarXPQueue()
    {
        // Makes one package per skill, in the form type:skill^startXP^endXP, matching the order
        // _RecieveBarXP reads.
        foreach (KeyValuePair<string, UnitPlayer> p in GameNetworkManager.PlayersByNetID)
        {
            string netID = p.Key;
            UnitPlayer charPlayer = p.Value;
            List<string> messagesPackage = new List<string>();

            List<TrackerExperience> queue;
            if (!QueueTrackersBarXP.TryGetValue(netID, out queue)) { continue; }

            for (int i = 0; i < queue.Count; i++)
            {
                TrackerExperience tracker = queue[i];
                StringBuilder rawString = new StringBuilder();
                rawString.Append(SerializedIDs.BarXP);
                rawString.Append(__SplitSubject);
                rawString.Append(tracker.skillID);
                rawString.Append(__SplitAttributes);
                rawString.Append(tracker.startXP);
                rawString.Append(__SplitAttributes);
                rawString.Append(tracker.endXP);
                messagesPackage.Add(rawString.ToString());
            }

            GameNetworkStreamer._SendChunk(messagesPackage, GameNetworkManager.ConnectionsByNetID[netID]);
        }
    }

    // Recieve helper method for for recieving and processing a position update of a character 
    private static void _RecievePosition(int _CUID, string _data, int _timeStamp, NetworkMessage _msg)
    {
        // The value is position^rotation^state with an optional fourth client time. When that
        // field is present, it replaces the chunk timestamp in the delay calculation.
        string[] packageArray = _data.Split(__SplitAttributes);
        Vector3 position = packageArray[0].parseLittleVector3();
        float rotationY = float.Parse(packageArray[1]);
        State state = (State)int.Parse(packageArray[2]);
        if (packageArray.Length > 3) { _timeStamp = int.Parse(packageArray[3]);}

        byte error;
        // The transport turns the send timestamp into a delay in milliseconds for this connection.
        int rawCurrentTime = NetworkTransport.GetRemoteDelayTimeMS(_msg.conn.hostId, _msg.conn.connectionId, _timeStamp, out error);
        // Running average in seconds in which each new sample counts half: from 0.10 with a 50 ms
        // sample, the average becomes 0.075.
        AverageDelay = (AverageDelay + ((float)rawCurrentTime / 1000f)) / 2f;

        UnitHuman charTarget;
        if (!GameController.HumansByCUID.TryGetValue(_CUID, out charTarget))
        {
            if (charTarget is UnitPlayer) { return; } // Don't accept server messages about us

            // For an unknown character, the latest position is cached and only the first such
            // message asks the server for an appearance. CurrentlySpawningQueue blocks further
            // requests until the appearance arrives or the cache entry is flushed.
            _UpdateMovementCache(_CUID, position, rotationY, rawCurrentTime);
            if (CurrentlySpawningQueue.Contains(_CUID)) { return; }
            CurrentlySpawningQueue.Add(_CUID); // Prevent stacking spawns
            string netID = UnitHuman.LocalPlayer.netID; // If we don't have this character, we need to request their appearance packet from the server!
            GameNetworkManager.GetAppearance(netID, _CUID);
        }
        else
        {
            // A known character takes the movement directly, along with the measured delay.
            charTarget.recieveMovement(position, rotationY, state, rawCurrentTime);
        }
    }

    // Recieve helper method for for recieving and processing a character appearance update
    private static void _RecieveAppearance(int _CUID, string _data)
    {
        // Field order is dbID, appearance, map icon, bar color, indicator, scale, state, matching
        // the order SendAppearance writes.
        string[] packageArray = _data.Split(__SplitAttributes);
        int _DBID = int.Parse(packageArray[0]);
        int appearanceID = int.Parse(packageArray[1]);
        UIBlip.Type mapIcon = (UIBlip.Type)int.Parse(packageArray[2]);
        int barColorID = int.Parse(packageArray[3]);
        IndicatorIcon indicatorIcon = (IndicatorIcon)int.Parse(packageArray[4]);
        float scale = float.Parse(packageArray[5]);
        int charState = int.Parse(packageArray[6]);

        bool isStatic = UIBlip.isStatic(mapIcon);

        UnitHuman charTarget;
        if (CurrentlySpawningQueue.Contains(_CUID)) // If we don't have this character, we need to request their appearance packet from the server!
        {
            // While a CUID is in CurrentlySpawningQueue it also has a movement cache entry,
            // because the two are added together in _RecievePosition and removed together here and
            // in _FlushSpawnCache. The character is spawned at that cached position unless it
            // already exists, and spawning also requests its current weapon.
            TrackerMovement cache = _GetFromSpawnCache(_CUID);
            if (!GameController.HumansByCUID.TryGetValue(_CUID, out charTarget))
            {
                charTarget = GameController.SpawnNPCClient(_CUID, cache.position, cache.rotationY, charState, _DBID, barColorID, appearanceID);
                GameNetworkManager.GetCurrentWeapon(_CUID);
            }
            // Clears both records, so later positions go straight to the spawned character.
            CurrentlySpawningQueue.Remove(_CUID);
            MovementCache.Remove(cache);
        }
        else if (!GameController.HumansByCUID.TryGetValue(_CUID, out charTarget))
        {
            // A character that is neither known nor awaiting spawn cannot take an appearance, so
            // the message is dropped.
            print("Failed to get appearance for " + _CUID);
            return;
        }

        if (charTarget is UnitPlayer)
        {
            print("Recieved player appearance for " + _CUID);
        }

        charTarget.setCharacter(_DBID, appearanceID, barColorID);
        charTarget.isStatic = isStatic;
        GameController.SetIndicator(charTarget, indicatorIcon);
        // The local player always gets the Player minimap icon, whatever icon the server sent.
        if (charTarget.isLocalPlayer)
        {
            GameController.SetMinimapIcon(charTarget, UIBlip.Type.Player);
        }
        else
        {
            GameController.SetMinimapIcon(charTarget, mapIcon);
        }
    }

    // Recieve helper method for displaying head text on a character
    private static void _RecieveHeadText(int _CUID, string _data)
    {
        // The value is text^color^scale, and the color ID indexes GameUI.Colors.
        string[] packageArray = _data.Split(__SplitAttributes);
        string text = packageArray[0];
        int colorID = int.Parse(packageArray[1]);
        float scale = float.Parse(packageArray[2]);

        UnitHuman charTarget;
        if (!GameController.HumansByCUID.TryGetValue(_CUID, out charTarget))
        {
            print("Client: Head text update failed for ID: " + _CUID);
            return;
        }

        charTarget.showText(text, scale, GameUI.Colors[colorID]);
    }

    // Receive helper method for showing a floating damage status bar above a character
    private static void _RecievedDamageBar(int _CUID, string _data)
    {
        // The value is perc^color as written by _SendDamageBar, with perc rounded to two decimals.
        string[] packageArray = _data.Split(__SplitAttributes);
        float perc = float.Parse(packageArray[0]);
        int colorID = int.Parse(packageArray[1]);

        UnitHuman charTarget;
        if (!GameController.HumansByCUID.TryGetValue(_CUID, out charTarget))
        {
            print("Client: Damage update failed for ID: " + _CUID);
            return;
        }

        charTarget.showDamageBar(perc, GameUI.Colors[colorID]);
    }

    // Recieve helper method for showing the RPG status icon on the player hud with the passive/tile info
    private static void _RecievedPlayerData(int _CUID, string _data)
    {
        // Field order percArmor, percHealth, cash, maxArmor, maxHealth, resource, tile name
        // matches SendPlayerTile. The CUID is handed to the HUD without any character lookup.
        string[] packageArray = _data.Split(__SplitAttributes);
        float percArmor = float.Parse(packageArray[0]);
        float percHealth = float.Parse(packageArray[1]);
        float cash = float.Parse(packageArray[2]);
        float maxArmor = float.Parse(packageArray[3]);
        float maxHealth = float.Parse(packageArray[4]);
        int resourceID = int.Parse(packageArray[5]);
        string tileName = packageArray[6];
        GameUI.instance.updatePlayerIcon(_CUID, maxArmor, percArmor, maxHealth, percHealth, cash, resourceID, tileName);
    }

    // Receive helper method for receiving and showing a spawned ground item
    private static void _RecieveItem(int _IUID, string _data)
    {
        // The position is parsed with parseLittleVector3 from the string SendItem wrote with
        // toLittleString.
        string[] packageArray = _data.Split(__SplitAttributes);
        int itemID = int.Parse(packageArray[0]);
        int cost = int.Parse(packageArray[1]);
        Vector3 position = packageArray[2].parseLittleVector3();
        GameController.Client_SpawnItem(itemID, _IUID, position, cost, 2f);
    }

    // Receive helper method for receiving and printing a message on the game messaging queue
    private static void _RecieveMessage(string _data)
    {
        // The value is name^text^type as built by SendMessage, and the type integer is cast to
        // GameMessageBox.Type.
        string[] packageArray = _data.Split(__SplitAttributes);
        string name = packageArray[0];
        string text = packageArray[1];
        GameMessageBox.Type type = (GameMessageBox.Type)int.Parse(packageArray[2]);
        GameMessageBox.Message(text, type, name);
    }
    private static void _RecieveBarDamage(string _data)
    {
        // Reads text, color, startFill and endFill in the order _ProcessBarDamageQueue writes
        // them.
        string[] packageArray = _data.Split(__SplitAttributes);
        string text = packageArray[0];
        int colorID = int.Parse(packageArray[1]);
        float startFill = float.Parse(packageArray[2]);
        float endFill = float.Parse(packageArray[3]);
    }
    private static void _RecieveBarXP(string _data)
    {
        // Reads skill, startXP and endXP; each call adds one segment to that skill's experience
        // bar.
        string[] packageArray = _data.Split(__SplitAttributes);
        SkillType skillID = (SkillType)int.Parse(packageArray[0]);
        float startXP = float.Parse(packageArray[1]);
        float endXP = float.Parse(packageArray[2]);
        GameUI.AddExperienceBarSegment(skillID, startXP, endXP);
    }


    // Public interface for sending the serialized message pack for positional updates for local characters including states and optional timestamps from movement events
    public static void SendPosition(int _CUID, Vector3 _pos, float _rotY, int _state, string _exNetID = null, int _clientTime = -1)
    {
        // Writes the position with toLittleString(1), the rotation rounded to a whole number (87.6
        // becomes 88), the state, and the client time when _clientTime is not -1.
        StringBuilder rawString = new StringBuilder();
        rawString.Append(_pos.toLittleString(1));
        rawString.Append(__SplitAttributes);
        rawString.Append(Math.Round(_rotY));
        rawString.Append(__SplitAttributes);
        rawString.Append(_state);
        if (_clientTime != -1)
        {
            rawString.Append(__SplitAttributes);
            rawString.Append(_clientTime);
        }
        SerializedPair pair = new SerializedPair() { ID = SerializedIDs.CharPositionRotationAndTime, data = rawString.ToString() };

        // Queues the position for every player except _exNetID and any player failing
        // _distanceCheck. A newer position queued before the next send replaces this one.
        foreach (KeyValuePair<string, UnitPlayer> p in GameNetworkManager.PlayersByNetID)
        {
            if (!string.IsNullOrEmpty(_exNetID) && _exNetID == p.Key) { continue; }
            if (!_distanceCheck(p.Key, _CUID)) { continue; }
            _InsertQueue(p.Key, _CUID, QueueCharUpdate, pair);
        }
    }

    // Public interface for sending the serialized message pack for character appearance/stylization and game state updates
    public static void SendAppearance(string _netID, int _CUID, int _appearanceID, int _dbID, int _bColorID, int _mapIcon, int _headIcon, float _scale, int _state)
    {

        // Queued only for _netID, with no range check; scale is rounded to one decimal.
        StringBuilder rawString = new StringBuilder();
        rawString.Append(_dbID);
        rawString.Append(__SplitAttributes);
        rawString.Append(_appearanceID);
        rawString.Append(__SplitAttributes);
        rawString.Append(_mapIcon);
        rawString.Append(__SplitAttributes);
        rawString.Append(_bColorID);
        rawString.Append(__SplitAttributes);
        rawString.Append(_headIcon);
        rawString.Append(__SplitAttributes);
        rawString.Append(Math.Round(_scale, 1));
        rawString.Append(__SplitAttributes);
        rawString.Append(_state);
        SerializedPair pair = new SerializedPair() { ID = SerializedIDs.CharAppearance, data = rawString.ToString() };

        _InsertQueue(_netID, _CUID, QueueCharUpdate, pair);
    }

    // Public interface for sending the health and damage values of an NPC target into the serialized damage message queue and the floating damage text in the queue as well
    public static void SendNPCDamage(string _netID, int _CUID, float _amount, float _perc, int _colorID)
    {
        // Sends the bar first, then a head text showing the amount rounded to a whole number, so
        // 12.6 shows as 13.
        SendSmallDamageBar(_netID, _CUID, _perc, _colorID);

        // The amount is clamped to 0–500 before it reaches ScaleRange with bounds 0.75 and 1.8, so
        // a 900 hit gets the same text scale as a 500 hit, and a negative amount the same as 0.
        float scale = Extensions.ScaleRange(Mathf.Clamp(_amount, 0f, 500f), 0f, 500f, 0.75f, 1.8f);
        SendHeadText(_netID, _CUID, Mathf.Round(_amount).ToString(), _colorID, scale);
    }

    // Public interface for sending the smaller floating combat bar above the target depicting only health
    public static void SendSmallDamageBar(string _netID, int _CUID, float _perc, int _colorID)
    {
        // A null or empty netID sends to every player that passes the range check; otherwise only
        // to that player.
        if (string.IsNullOrEmpty(_netID))
        {
            foreach (KeyValuePair<string, UnitPlayer> p in GameNetworkManager.PlayersByNetID)
            {
                if (!_distanceCheck(p.Key, _CUID)) { continue; }
                _SendSmallDamageBar(p.Key, _CUID, _perc, _colorID);
            }
        }
        else
        {
            if (!_distanceCheck(_netID, _CUID)) { return; }
            _SendSmallDamageBar(_netID, _CUID, _perc, _colorID);
        }
    }

    // Private method for assigning the values from SendSmallDamageBar after the distance check in the public interface
    private static void _SendSmallDamageBar(string _netID, int _CUID, float _perc, int _colorID)
    {
        // The range is checked again here, so each call arriving from SendSmallDamageBar runs
        // _distanceCheck twice.
        if (!_distanceCheck(_netID, _CUID)) { return; }

        Dictionary<int, TrackerHealth> trackersQueue;
        // Only one tracker is stored per netID and character. A later call for the same pair
        // assigns the new perc and color to the existing tracker rather than adding another.
        if (QueueTrackersHealth.TryGetValue(_netID, out trackersQueue))
        {
            TrackerHealth tracker;
            if (trackersQueue.TryGetValue(_CUID, out tracker))
            {
                tracker.perc = _perc;
                tracker.colorID = _colorID;
            }
            else
            {
                tracker = new TrackerHealth() { perc = _perc, colorID = _colorID };
                trackersQueue.Add(_CUID, tracker);
            }
        }
        else
        {
            TrackerHealth tracker = new TrackerHealth() { perc = _perc, colorID = _colorID };
            trackersQueue = new Dictionary<int, TrackerHealth>();
            trackersQueue.Add(_CUID, tracker);
            QueueTrackersHealth.Add(_netID, trackersQueue);
        }
    }

    // Public interface for sending serialized head text queue messages
    public static void SendHeadText(string _netID, int _CUID, string _text, int _colorID, float _scale)
    {
        // Serializes text^color^scale with the scale rounded to one decimal (1.27 becomes 1.3) and
        // queues it as the character's head text field. A null or empty netID broadcasts, and
        // every target must pass the range check.
        StringBuilder rawString = new StringBuilder();
        rawString.Append(_text);
        rawString.Append(__SplitAttributes);
        rawString.Append(_colorID);
        rawString.Append(__SplitAttributes);
        rawString.Append(Math.Round(_scale, 1));
        SerializedPair pair = new SerializedPair() { ID = SerializedIDs.CharHeadText, data = rawString.ToString() };

        if (string.IsNullOrEmpty(_netID))
        {
            foreach (KeyValuePair<string, UnitPlayer> p in GameNetworkManager.PlayersByNetID)
            {
                if (!_distanceCheck(p.Key, _CUID)) { continue; }
                _InsertQueue(p.Key, _CUID, QueueCharUpdate, pair);
            }
        }
        else
        {
            if (!_distanceCheck(_netID, _CUID)) { return; }
            _InsertQueue(_netID, _CUID, QueueCharUpdate, pair);
        }
    }

    // Public interface for sending serialized player status icon queue messages after tile or idle damage updates
    public static void SendPlayerTile(string _netID,
        int _CUID,
        float _maxArmor,
        float _percArmor,
        float _maxHealth,
        float _percHealth,
        float _cash,
        int _resourceID,
        string _tileName)
    {
        // Percentages are rounded to two decimals (0.456 becomes 0.46), and cash and the maxima to
        // whole numbers. Unlike the other character sends there is no range check, and a null or
        // empty netID queues the data for every player.
        StringBuilder rawString = new StringBuilder();
        rawString.Append(Math.Round(_percArmor, 2));
        rawString.Append(__SplitAttributes);
        rawString.Append(Math.Round(_percHealth, 2));
        rawString.Append(__SplitAttributes);
        rawString.Append(Math.Round(_cash));
        rawString.Append(__SplitAttributes);
        rawString.Append(Math.Round(_maxArmor));
        rawString.Append(__SplitAttributes);
        rawString.Append(Math.Round(_maxHealth));
        rawString.Append(__SplitAttributes);
        rawString.Append(_resourceID);
        rawString.Append(__SplitAttributes);
        rawString.Append(_tileName);
        SerializedPair pair = new SerializedPair() { ID = SerializedIDs.CharPlayerData, data = rawString.ToString() };

        if (string.IsNullOrEmpty(_netID))
        {
            foreach (KeyValuePair<string, UnitPlayer> p in GameNetworkManager.PlayersByNetID)
            {
                _InsertQueue(p.Key, _CUID, QueueCharUpdate, pair);
            }
        }
        else
        {
            _InsertQueue(_netID, _CUID, QueueCharUpdate, pair);
        }

        
    }

    // Private method for serializing a small health bar tracker into the character message queue
    private static void _SendDamageBar(string _netID, int _CUID, TrackerHealth _tracker)
    {
        // Called by _ProcessCharUpdateQueue while it builds a player's send, turning a health
        // tracker into the CharDamageBar field of that character's queued data.
        StringBuilder rawString = new StringBuilder();
        rawString.Append(Math.Round(_tracker.perc, 2));
        rawString.Append(__SplitAttributes);
        rawString.Append(_tracker.colorID);
        SerializedPair pair = new SerializedPair() { ID = SerializedIDs.CharDamageBar, data = rawString.ToString() };

        _InsertQueue(_netID, _CUID, QueueCharUpdate, pair);
    }
    
    // Public interface for sending serialized message pack for the main skill bar to fill up in the client UI
    public static void SendXPMainBar(string _netID, int _skillID, float _startXP, float _endXP)
    {
        // Merges calls per skill: a queued entry keeps its original startXP and takes the new
        // endXP as given. So 100→120 followed by 120→150 in one window reaches the client as a
        // single 100→150 segment. New entries round both values to whole numbers.
        List<TrackerExperience> trackersQueue;
        if (QueueTrackersBarXP.TryGetValue(_netID, out trackersQueue))
        {
            for (int i = 0; i < trackersQueue.Count; i++)
            {
                if (trackersQueue[i].skillID == _skillID)
                {
                    trackersQueue[i].endXP = _endXP;
                    return;
                }
            }

            trackersQueue.Add(new TrackerExperience() { skillID = _skillID, startXP = Mathf.Round(_startXP), endXP = Mathf.Round(_endXP) });
        }
        else
        {
            trackersQueue = new List<TrackerExperience>();
            trackersQueue.Add(new TrackerExperience() { skillID = _skillID, startXP = Mathf.Round(_startXP), endXP = Mathf.Round(_endXP) });
            QueueTrackersBarXP.Add(_netID, trackersQueue);
        }
    }

    // Public interface for sending serialized message pack for the damage bar to fill up in the client UI, not implemented currently
    public static void SendDamageMainBar(string _netID, int _ID, string _text, int _startFill, int _endFill, int _colorID)
    {
        // Same merge rule, keyed by bar ID: the first call's text, color and startFill stay, and
        // only endFill follows later calls.
        List<TrackerBar> trackersQueue;
        if (QueueTrackersBarDamage.TryGetValue(_netID, out trackersQueue))
        {
            for (int i = 0; i < trackersQueue.Count; i++)
            {
                if (trackersQueue[i].ID == _ID)
                {
                    trackersQueue[i].endFill = _endFill;
                    return;
                }
            }

            trackersQueue.Add(new TrackerBar() { ID = _ID, text = _text, startFill = _startFill, endFill = _endFill, colorID = _colorID });
        }
        else
        {
            trackersQueue = new List<TrackerBar>();
            trackersQueue.Add(new TrackerBar() { ID = _ID, text = _text, startFill = _startFill, endFill = _endFill, colorID = _colorID });
            QueueTrackersBarDamage.Add(_netID, trackersQueue);
        }
    }
    
    // Public interface for sending serialized message pack depicitng a ground item drop
    public static void SendItem(string _netID, int _IUID, int _itemID, int _colorID, Vector3 _position)
    {
        // Builds itemID^color^position once and queues it for every player when netID is null or
        // empty, otherwise for that player only, with no range check.
        StringBuilder rawString = new StringBuilder();
        rawString.Append(_itemID);
        rawString.Append(__SplitAttributes);
        rawString.Append(_colorID);
        rawString.Append(__SplitAttributes);
        rawString.Append(_position.toLittleString(1));

        if (string.IsNullOrEmpty(_netID))
        {
            foreach (KeyValuePair<string, UnitPlayer> p in GameNetworkManager.PlayersByNetID)
            {
                _SendItem(p.Key, _IUID, rawString.ToString());
            }
        }
        else
        {
            _SendItem(_netID, _IUID, rawString.ToString());
        }
    }

    // Private method for queuing the serialized ground item messages
    private static void _SendItem(string _netID, int _IUID, string _serializedItem)
    {
        // The first value queued for an item ID is kept, and repeats before the next item send are
        // ignored. Character fields, by contrast, are overwritten by later values.
        Dictionary<int, string> NetQueue;
        if (QueueItem.TryGetValue(_netID, out NetQueue))
        {
            if (!NetQueue.ContainsKey(_IUID))
            {
                NetQueue.Add(_IUID, _serializedItem);
            }
        }
        else
        {
            NetQueue = new Dictionary<int, string>();
            NetQueue.Add(_IUID, _serializedItem);
            QueueItem.Add(_netID, NetQueue);
        }
    }

    // Public interface for sending serialized message pack for the game messaging queue
    public static void SendMessage(string _netID, string _name, string _text, int _type)
    {
        // Broadcasts to every player when netID is null or empty, otherwise queues for that player
        // only.
        StringBuilder rawString = new StringBuilder();
        rawString.Append(_name);
        rawString.Append(__SplitAttributes);
        rawString.Append(_text);
        rawString.Append(__SplitAttributes);
        rawString.Append(_type);

        if (string.IsNullOrEmpty(_netID))
        {
            foreach (KeyValuePair<string, UnitPlayer> p in GameNetworkManager.PlayersByNetID)
            {
                _SendMessage(p.Key, rawString.ToString());
            }
        }
        else
        {
            _SendMessage(_netID, rawString.ToString());
        }
    }

    // Private method for queuing the serialized game messaging box queue
    private static void _SendMessage(string _netID, string _msg)
    {
        // Messages are appended, never merged, so every queued message is delivered in order
        // within the player's single message package.
        List<string> NetQueue;
        if (!QueueMessage.TryGetValue(_netID, out NetQueue))
        {
            NetQueue = new List<string>();
            QueueMessage.Add(_netID, NetQueue);
        }
        NetQueue.Add(_msg);
    }
}
