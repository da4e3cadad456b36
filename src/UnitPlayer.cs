/*
 * Runs a player-controlled human on both the server and the clients. On the owning client, each
 * frame casts the cursor into the world to get a ground point and a target CUID. It then packs key
 * and mouse presses into clientData as one InputType order. The server receives these orders in
 * recieveInputData and turns them into navmesh moves, turns, reloads, grenade throws, attacks or
 * dialogue walks. Startup is split across OnStartServer, OnStartClient and OnStartLocalPlayer: the
 * last two defer CUID- and profile-dependent requests through polling coroutines. Every state
 * transition goes through stateChange, which sets the agent, the busy flag and the melee animation
 * before _updateState.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using static CustomMessage;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class UnitPlayer : UnitHuman
{
    /// <summary>
    /// Order kinds the client writes into clientData.type. The server's switch in recieveInputData
    /// has no case for Default, so an order left at Default does nothing there beyond the crouch
    /// and mouse-direction updates that run before the switch.
    /// </summary>
    public enum InputType
    {
        Default, /* not set */
        None, /* nothing */
        Turn, /* turn only */
        Move, /* move only */
        Grenade, /* throw grenade */
        Fire, /* attack */
        Reload /* reload */
    }
    [Header("Client Values")]
    public Transform prefabReticle;
    public ClientInputData clientData;
    /// <summary>
    /// Ground point of the last right-click move order, or null when none is pending. Update clears
    /// it once the player is within 5 units of it.
    /// </summary>
    public Vector3? client_MovePos;
    public LayerMask mouseIgnoreLayers;

    private Vector3 positionOld;
    
    /// <summary>
    /// At most one reticle exists at a time; every path that spawns one, or that ends an order,
    /// first calls destroyReticle.
    /// </summary>
    private Reticle reticle;

    /// <summary>
    /// Target head-tilt value, computed from the clamped body-to-mouse angle; anim_head eases
    /// toward it.
    /// </summary>
    private float tilt_f;
    #region Unity Scripted Functions

    private string _netID;

    /// <summary>
    /// Computed from netId on the first read and reused afterwards. It is the key for
    /// LiveControllers, PlayersByNetID and the server requests.
    /// </summary>
    public string netID
    {
        get
        {
            if (_netID == null)
            {
                _netID = this.netId.ToString();
            }
            return _netID;
        }
    }

    /// <summary>
    /// Sets this as LocalPlayer before setup, because setupPlayer and the callbacks in
    /// OnStartClient read LocalPlayer. If no character is loaded yet, setup is deferred until the
    /// profile lists at least one character.
    /// </summary>
    public override void OnStartLocalPlayer()
    {
        UnitHuman.LocalPlayer = this;

        if (GameClient.CurrentCharacter == null)
        {
            StartCoroutine(WaitForProfileSync(() =>
            {
                setupPlayer();
            }));
        }
        else
        {
            setupPlayer();
        }

        base.OnStartLocalPlayer();
    }

    /// <summary>
    /// Runs on every client for every player object. The CUID request is sent first; the appearance
    /// and weapon requests need CUID and wait until WaitForCUID sees it change from -1.
    /// </summary>
    public override void OnStartClient()
    {
        init();
        GameClient.LiveControllers.Add(netID, this);
        GameNetworkManager.GetCUID(netID);
        
        StartCoroutine(WaitForCUID(() => {
            print("New client!" + CUID);
            GameNetworkManager.GetAppearance(LocalPlayer.netID, CUID);
            GameNetworkManager.GetCurrentWeapon(CUID);
        }));
        base.OnStartClient();
    }

    public override void OnStartServer()
    {
        GameNetworkManager.PlayersByNetID.Add(netID, this);
        base.OnStartServer();
    }

    /// <summary>
    /// Requests the local player's items, inventory, missions and equipment from the server, keyed
    /// by netID. The tile request also needs CUID, so it waits. clientData is created here and
    /// nowhere else shown, so getInputs must not run before this.
    /// </summary>
    private void setupPlayer()
    {
        GameController.instance.setupGameForPlayer(this.transform);
        GameNetworkManager.GetAllLiveItems(netID);
        GameNetworkManager.GetInventory(netID);
        GameNetworkManager.GetLiveMissions(netID);
        GameNetworkManager.SendGetCurrentlyEquipped(netID); // get the weapons
        
        StartCoroutine(WaitForCUID(() => {
            GameNetworkManager.GetPlayerTile(netID, CUID);
        }));       
        clientData = new ClientInputData() {
            netID = netID
        };
        GameUI.Init();


    }

    /// <summary>
    /// Polls once per frame until the current profile has at least one character, then runs the
    /// callback once.
    /// </summary>
    private IEnumerator WaitForProfileSync(System.Action callback)
    {
        while (GameClient.CurrentProfile.characters.Count == 0)
        {
            yield return null;
        }
        callback();
    }

    /// <summary>
    /// Polls once per frame while CUID is still -1. It runs the callback on the first frame CUID
    /// holds anything else.
    /// </summary>
    private IEnumerator WaitForCUID(System.Action callback)
    {
        while (CUID == -1)
        {
            yield return null;
        }
        callback();
    }

    public override void init()
    {
        base.init();
        stateChange(State.Idle);
    }


    /// <summary>
    /// The game-area check runs on every instance. The server then drives the head tilt and
    /// walk-speed animation values. Only the owning client reads input, and it does so before
    /// base.Update.
    /// </summary>
    private void Update()
    {
        doGameAreaCheck();
        if (GameNetworkManager.IsServer)
        {
            // rotate body according to mouse position
            float signedAngle = SignedAngleBetween(transform.forward, server_mouseDir);
            // Limits the head turn to 45 degrees either way. For example, a mouse 60 degrees to
            // the right is treated as 45, which gives the upper end of the tilt range.
            signedAngle = Mathf.Clamp(signedAngle, -45f, 45f);

            if (currentWeapon != null && currentWeapon.twoHanded)
            {
                // Two-handed weapons use a lopsided range, -2.8 to 0.5, for the angle range -45 to
                // 45. Other weapons use a symmetric -1.2 to 1.2.
                tilt_f = Extensions.ScaleRange(signedAngle, -45, 45, -2.8f, .5f);
            }
            else
            {
                tilt_f = Extensions.ScaleRange(signedAngle, -45, 45, -1.2f, 1.2f);
            }

            // Moves a fraction of deltaTime × 7 toward the target each frame, about 0.117 at 60
            // fps. The head eases in rather than snapping.
            anim_head = Mathf.Lerp(anim_head, tilt_f, Time.deltaTime * 7f);

            anim_speed = agent.desiredVelocity.magnitude;
        }
        else if (this.isLocalPlayer)
        {
            // CLIENT PLAYER ON THEIR CLIENT
            if (client_MovePos != null && position.isNear((Vector3)client_MovePos, 5f))
            {
                // The move order counts as reached within 5 units, so the move reticle disappears
                // a little before arrival.
                destroyReticle();
                client_MovePos = null;
            }
            else if (isStateIncapacitated())
            {
                destroyReticle();
            }
            // mouse position required for both
            getMousePosition();
            // getMousePosition has to run first, because getInputs reads the clientData.position
            // and targetCUID it fills in.
            getInputs();
        }
        base.Update();
    }

    protected override bool atEndOfPath()
    {
        // Arrival means the agent is on the navmesh and within its stopping distance plus 0.25.
        // destPos is reset to zero when this is true.
        if (agent.isOnNavMesh && position.isNear(destPos, agent.stoppingDistance + 0.25f))
        {
            destPos = Vector3.zero;
            return true;
        }
        return false;
    }

    private void destroyReticle()
    {
        if (reticle)
        {
            reticle.destroy();
            reticle = null;
        }
    }

    /// <summary>
    /// Grounded units get up; every other state returns to Idle.
    /// </summary>
    public override void stateCycle()
    {
        switch (state)
        {
            case State.Grounded:
                stateChange(State.GettingUp);
                break;
            default:
                stateChange(State.Idle);
                break;
        }
    }

    /// <summary>
    /// Removes this unit's queued movement first, on the server. Melee_b is cleared on every change
    /// and set again only for Attack. _updateState runs last for every state, including those that
    /// only set fields.
    /// </summary>
    public override void stateChange(State _state)
    {
        // currently only players do this
        if (GameNetworkManager.IsServer)
        {
            GameController.QueueMovementRemove(this);
        }

        if (anim && playAnimation())
        {
            anim.SetBool("Melee_b", false);
        }

        switch (_state)
        {
            case State.Idle:
                isBusy = false;
                if (playAnimation())
                {
                    agent.velocity = Vector3.zero;
                    agent.isStopped = true;
                    anim_speed = 0;
                }
                break;
            case State.Walking:
            case State.AttackMove:
                if (GameNetworkManager.IsServer)
                {
                    agent.isStopped = false;
                } 
                break;
            case State.Dead:
                if (GameNetworkManager.IsServer)
                {
                    GameController.QueueMovementRemove(this);
                    GameRespawn.AddRespawn(charLive);
                }
                clear();
                break;
            case State.GettingUp:
                isBusy = true;
                doGetup();
                break;
            case State.Grounded:
                clear();
                isBusy = true;
                if (GameNetworkManager.IsServer)
                {
                    GameController.QueueMovementRemove(this);
                    // The getting-up delay is shortened by the network's average delay. For
                    // example, an AverageDelay of 0.2 gives a waitTimer of now + 7.8.
                    waitTimer = Time.unscaledTime + 8f - GameNetworkStreamer.AverageDelay;
                }
                break;
            case State.Attack:
                if (anim && playAnimation())
                {
                    anim.SetBool("Melee_b", true);
                }
                break;
            default:
                isBusy = false;
                break;
        }
        _updateState(_state);
    }

    /// <summary>
    /// True only on the frame either Control key goes down or up. getInputs uses it to send crouch
    /// changes right away rather than waiting for another order.
    /// </summary>
    private bool crouchKeyCheck()
    {
        return Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.RightControl) || 
               Input.GetKeyUp(KeyCode.LeftControl) || Input.GetKeyUp(KeyCode.RightControl);
    }

    /// <summary>
    /// Returns at once while the pointer is over UI. Crouch is read before the position check.
    /// Nothing else is read when the cursor found no usable point, which shows up as a position of
    /// zero.
    /// </summary>
    private void getInputs()
    {
        if (EventSystem.current.IsPointerOverGameObject())
        {
            return;
        }
        clientData.isCrouched = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
        if (clientData.position != Vector3.zero)
        {
            // Alt+left-click only shows the CUID under the cursor in the message box and sends
            // nothing.
            if (Input.GetMouseButtonDown(0) && Input.GetKey(KeyCode.LeftAlt))
            {
                GameMessageBox.AddText(clientData.targetCUID.ToString());
                return;
            }

            if (Input.GetKeyDown(KeyCode.G))
            {
                destroyReticle();
            }
            if (crouchKeyCheck())
            {
                clientData.forceSendAndReset();
            }

            // if player is trying to throw a grenade
            if (Input.GetKey(KeyCode.G))
            {
                // put a reticle where their grenade will go
                if (!reticle)
                {
                    // Material 1 is the grenade reticle; it follows the cursor while G is held.
                    reticle = spawnReticle(clientData.position, 1);
                }
                reticle.position = clientData.position;
                // Letting go of the left button while holding G throws the grenade, but only when
                // one is equipped.
                if (Input.GetMouseButtonUp(0))
                {
                    destroyReticle();
                    if (currentGrenade != null)
                    {
                        clientData.type = InputType.Grenade;
                        clientData.forceSendAndReset();
                    }
                }
            } 
            else
            {
                // shoot the weapon
                if (Input.GetMouseButton(0))
                {
                    destroyReticle();
                    // targetCUID is the unit under the mouse, set by getMousePosition.
                    if (clientData.targetCUID != -1)
                    {
                        clientData.type = InputType.Fire;
                        clientData.forceSendAndReset();
                    }
                    else
                    {
                        clientData.type = InputType.Turn;
                        clientData.forceSendAndReset();
                    }
                }
                if (Input.GetMouseButtonUp(0))
                {
                    clientData.type = InputType.None;
                    clientData.forceSendAndReset();
                }
            }
            if (Input.GetKeyUp(KeyCode.G))
            {
                destroyReticle();
            }
            // move to position
            if (Input.GetMouseButtonDown(1))
            {
                client_MovePos = clientData.position;
                destroyReticle();
                // A crouched right-click sends Turn instead of Move, so the player faces the point
                // without walking. The server also ignores Move orders marked crouched.
                if (!clientData.isCrouched)
                {
                    reticle = spawnReticle(clientData.position, 0);
                    clientData.type = InputType.Move;
                    clientData.forceSendAndReset();
                }
                else
                {
                    clientData.type = InputType.Turn;
                    clientData.forceSendAndReset();
                }
            }
            // Reload is not sent while a melee weapon is held.
            if (Input.GetKeyDown(KeyCode.R) && !isHoldingMeleeWeapon())
            {
                clientData.type = InputType.Reload;
                clientData.forceSendAndReset();
            }
        }
    }

    /// <summary>
    /// Raycasts the cursor with no distance limit. On a miss, or on a hit in mouseIgnoreLayers,
    /// only the position is zeroed and targetCUID keeps its previous value.
    /// </summary>
    private void getMousePosition()
    {
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;

        if (Physics.Raycast(ray, out hit, Mathf.Infinity))
        {
            if (mouseIgnoreLayers.Contains(hit.transform.gameObject.layer))
            {
                clientData.position = Vector3.zero;
            }
            else
            {
                clientData.position = hit.point;
                // The hit object is tested for UnitHuman, but the CUID is read from its root's
                // UnitHuman. Anything else leaves no target.
                clientData.targetCUID = -1;
                // Covers units whose collider sits on a child object. Any UnitHuman on the hit
                // transform is enough, and the CUID comes from the root's UnitHuman.
                if (hit.transform.GetComponent<UnitHuman>())
                {
                    UnitHuman target = hit.transform.root.GetComponent<UnitHuman>();
                    clientData.targetCUID = target.CUID;
                }
            }
        }
        else
        {
            clientData.position = Vector3.zero;
        }
    }

    /// <summary>
    /// _materialID is 0 for move markers and 1 for grenade aim. The reticle is placed one unit
    /// above the given point. A _seconds value of -1 is passed to animate unchanged.
    /// </summary>
    private Reticle spawnReticle(Vector3 _position, int _materialID, float _seconds = -1)
    {
        Transform reticleTransform = Instantiate(prefabReticle);
        Reticle r = reticleTransform.GetComponent<Reticle>();

        // raised off the ground a little
        Vector3 raiseOffGround = Vector3.up;

        r.animate(_position + raiseOffGround, _materialID, _seconds);
        return r;
    }

    /// <summary>
    /// The owning client only updates its weapon UI. The else branch also runs on clients for other
    /// players' objects: it stores the weapon hashID, or -1 for none, and drops the current attack.
    /// base.equipWeapon runs in both cases.
    /// </summary>
    public override void equipWeapon(WeaponLive _weapon)
    {
        if (!GameNetworkManager.IsServer && isLocalPlayer)
        {
            GameUI.SetWeapon(_weapon);
        }
        else
        {
            if (_weapon != null)
            {
                charLive.equippedWeaponHashID = _weapon.hashID;
            }
            else
            {
                charLive.equippedWeaponHashID = -1;
            }
            clearInstructions();
        }

        base.equipWeapon(_weapon);
    }

    /// <summary>
    /// Same split as equipWeapon, but without an isLocalPlayer check. The grenade hashID, or -1, is
    /// stored under equippedSubItemHashID.
    /// </summary>
    public override void equipGrenade(GrenadeLive _grenade)
    {
        if (!GameNetworkManager.IsServer)
        {
            GameUI.SetGrenade(_grenade);
        }
        else
        {
            if (_grenade != null)
            {
                charLive.equippedSubItemHashID = _grenade.hashID;
            }
            else
            {
                charLive.equippedSubItemHashID = -1;
            }
        }

        base.equipGrenade(_grenade);
    }

    /// <summary>
    /// Acts only when the area changes. Music and the area name announcement are only for the local
    /// player, and leaving into no area just records null.
    /// </summary>
    private void doGameAreaCheck()
    {
        GameArea area = GameController.GetGameArea(position);
        if (currentGameArea != area)
        {
            currentGameArea = area;
            if (area != null && isLocalPlayer)
            {
                GameMusic.Play(currentGameArea.musicAreaID);
                GameUI.Announce(area.name);
            }
        }
    }
    #endregion

    #region Tools

    #endregion

    #region AI & Client Logic

    /// <summary>
    /// Server-side handler for one client order. It is ignored while incapacitated. The mouse
    /// direction is flattened to the XZ plane before use. Crouching while moving or attacking stops
    /// the agent at once, then the order itself goes to WaitForBusy as a callback.
    /// </summary>
    public void recieveInputData(CustomMessage.ClientInputData clientData)
    {
        if (isStateIncapacitated())
        {
            return;
        }
        server_mousePos = clientData.position;
        server_mouseDir = (server_mousePos - transform.position).normalized.OnlyXZ();

        anim_crouch = clientData.isCrouched;
        if (clientData.isCrouched)
        {
            if (isMoving() || isStateAttack())
            {
                // cancel any move orders, but do not rotate
                agent.velocity = Vector3.zero;
                agent.isStopped = true;

                clearInstructions();
                // stop running on the spot if crouched
            }
        }

        StartCoroutine(WaitForBusy(() => {
            switch (clientData.type)
            {
                case (InputType.None):
                    if (!isHoldingMeleeWeapon())
                    {
                        clearInstructions();
                    }
                    break;
                case (InputType.Reload):
                    clearInstructions();
                    server_reloadWeapon();
                    break;
                case (InputType.Turn):
                    // always clear
                    clearInstructions();
                    agent.velocity = Vector3.zero;
                    agent.isStopped = true;

                    // rot is the yaw that sendUpdate in UnitNetwork sends in place of the body's
                    // own yaw whenever it isn't identity. Setting it here makes clients show the
                    // turn; Move resets it to identity.
                    rot = Quaternion.LookRotation(server_mouseDir);
                    // end of movement stuff
                    break;
                case (InputType.Move):
                    // A return inside this lambda ends only the callback and skips the order.
                    if (clientData.isCrouched)
                    {
                        return;
                    }
            
                    rot = Quaternion.identity;
                    clearInstructions();
                        
                    move(server_mousePos);
                    break;
                case (InputType.Grenade):
                    // Grenades are thrown only when reloadTimer is -1.
                    if (reloadTimer != -1)
                    {
                        return;
                    }
                    clearInstructions();

                    server_GrenadePosition = clientData.position;
                    agent.velocity = Vector3.zero;
                    agent.isStopped = true;

                    server_rotateAndFireGrenade();
                    break;
                case (InputType.Fire):
                    // The target may have left or been destroyed since the client sent its CUID,
                    // so both the missing key and a null entry are skipped.
                    if (!GameController.HumansByCUID.ContainsKey(clientData.targetCUID))
                    {
                        return;
                    }
                    UnitHuman cont = GameController.HumansByCUID[clientData.targetCUID];
                    if (cont == null)
                    {
                        return;
                    }
                    // A target that is neither a team enemy nor a player is approached for
                    // dialogue instead of attacked. With this unit at (10,0,0) and the target at
                    // (0,0,0), dif is (1,0,0), and the walk ends at (2,0,0) before Talk runs.
                    if (!team.enemies.Contains(cont.charLive) && !(cont is UnitPlayer))
                    {
                        clearInstructions();
                            
                        Vector3 dif = (position - cont.position).normalized;
                        Vector3 loc = cont.position + dif * 2f;
                        
                        move(loc, () =>
                        {
                            GameDialogue.Talk(netID, cont.CUID);
                        });

                        rot = Quaternion.identity;
                    }
                    else
                    {
                        // Drops any arrival callback left from an earlier dialogue walk, so
                        // attacking doesn't also start a conversation.
                        onDestination = null;
                        server_attack(cont);
                    }
                    break;
            }
        }));
    }

    /// <summary>
    /// Warps the navmesh agent to the new point as well. The base class only moves the transform
    /// and its interpolation targets.
    /// </summary>
    public override void setPosition(Vector3 _position)
    {
        base.setPosition(_position);
        if (agent)
        {
            agent.Warp(position);
        }
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Ends the melee animation and any running attack coroutine, and forgets the server-side
    /// target. Most new orders call this first.
    /// </summary>
    private void clearInstructions()
    {
        anim.SetBool("Melee_b", false);
        if (coAttack != null)
        {
            StopCoroutine(coAttack);
            coAttack = null;
        }
        server_target = null;
    }

    /// <summary>
    /// Vector3.Angle gives 0 to 180 degrees. The sign comes from whether a × b points up, so
    /// turning right is positive. For example, forward to right gives 90 and forward to left gives
    /// -90. Mathf.Sign returns 1 for 0, so parallel or opposite vectors count as positive.
    /// </summary>
    private float SignedAngleBetween(Vector3 a, Vector3 b)
    {
        float angle = Vector3.Angle(a, b);
        float angleSign = Mathf.Sign(Vector3.Dot (Vector3.up, Vector3.Cross(a, b)));

        float signed_angle = angle * angleSign;
        return signed_angle;
    }

    #region FX

    /// <summary>
    /// An empty override, so no footstep is played for players through this method.
    /// </summary>
    public override void playFootstep()
    {
    }
    #endregion

    #endregion

    #region Unity Scripted Functions

    private void UNetVersion()
    {

    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool wroteSyncVar = false;
        // No fields of this class are written; the result reports only whether the base class
        // wrote anything.
        var b = base.OnSerialize(writer, forceAll);
        // Custom serialization, SyncVars only work server > client)
        return wroteSyncVar || b;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
    }

    #endregion
}
