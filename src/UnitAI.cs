/*
 * Drives an AI unit: once per second of unscaled time it attacks visible enemies, or goes Idle
 * once its target leaves sight range. Idle sends the unit along its placement waypoints or to a
 * roam position. A knockdown swaps the live body for a spawned ragdoll proxy. Getting up moves the
 * unit to where the ragdoll lies, removes the proxy and returns to Idle after 3.5 seconds.
 */
using MLSpace;
using UnityEngine;
using UnityEngine.Networking;

public class UnitAI : UnitHuman {
    public override State state {
        set {
            base.state = value;
        }
        get {
            return base.state;
        }
    }

    public Transform prefabProxy;
    public Collider real_collider;
    public GameObject real_renderer;

    private RagdollManager proxy_ragdoll;
    private Transform proxy_transform;
    /// <summary>
    /// The -1 makes the first Update run the target check at once. After that it holds the next
    /// unscaled time for a check.
    /// </summary>
    private float lookForTargetTimer = -1;

    public override void init() {
        base.init(); // our base stuff

        // Units begin Paused, so init issues no roam or waypoint move.
        stateChange(State.Paused);
    }

    private void Update() {
        // look for our target
        if (Time.unscaledTime > lookForTargetTimer) {
            if (!isStateIncapacitated()) {
                if (server_target == null) {
                    lookForVisibleTargetController();
                } else {
                    if (!isVisible(server_target, liveStats.SeeRange)) {
                        stateChange(State.Idle);
                    }
                }
            }

            // The next check is scheduled even while incapacitated.
            lookForTargetTimer = Time.unscaledTime + 1;
        }

        base.Update();
    }

    private void spawnProxy() {
        proxy_transform = Instantiate(prefabProxy, position, rotation);
        proxy_ragdoll = proxy_transform.GetComponent<RagdollManager>();

        // Hides the real collider and renderer so that only the proxy is seen and hit.
        real_collider.enabled = false;
        real_renderer.SetActive(false);
    }

    private void despawnProxy() {
        setPosition(proxy_ragdoll.rootTransform.position.OnlyXZ(0));
        // Resets the root before the proxy is destroyed.
        proxy_ragdoll.rootTransform.localPosition = Vector3.zero;
        Destroy(proxy_transform.gameObject);

        proxy_transform = null;
        proxy_ragdoll = null;

        real_collider.enabled = true;
        real_renderer.SetActive(true);
    }

    public override void doRagdoll(Vector3 force, int bodyPart, bool isDead = false) {
        if (state == State.Dead) {
            return; // no I will not ragdoll if I am dead
        }

        // Pending actions, queued movement and the agent are all halted before the proxy replaces
        // the body.
        clear();
        GameController.QueueMovementRemove(this);

        agent.velocity = Vector3.zero;
        agent.isStopped = true;
        spawnProxy();

        // After a 0.25 second delay, ragdoll physics starts on the proxy. A pending get-up is
        // cancelled so that it cannot switch the unit to Idle while it is down.
        StartCoroutine(WaitForSeconds(0.25f, () => {
            proxy_ragdoll.startRagdoll(new int[] {bodyPart}, force, null, true);
            if (coGettingUp != null) {
                StopCoroutine(coGettingUp);
                coGettingUp = null;
            }

            // With isDead set, no head text or Grounded state is applied here.
            if (!isDead) {
                GameNetworkStreamer.SendHeadText(null, CUID, "Knockdown!", 5, 1);
                stateChange(State.Grounded);
            }
        }));
    }

    public override void doGetup() {
        // The setPosition inside despawnProxy, called with OnlyXZ(0), runs after this one and
        // decides the final position.
        setPosition(proxy_ragdoll.rootTransform.position.OnlyXZ(-1));
        // despawnProxy reads the ragdoll root where it lies, then resets it.
        despawnProxy();

        sendUpdate();
        // The coroutine is stored so that a new knockdown can cancel the return to Idle.
        coGettingUp = StartCoroutine(WaitForSeconds(3.5f, () => {
            stateChange(State.Idle);
        }));
    }

    public override void stateChange(State _state) {
        base.stateChange(_state);
        switch (_state) {
            case State.Idle: {
                // Placed units that may not roam follow their waypoints, and stay put if they have
                // none. The others roam, and fall back to Paused when no roam position is found.
                // Paused has no case here, so that call does not recurse further.
                if (charLive.placement &&
                    !charLive.placement.allowRoam) {
                    if (charLive.placement.waypoints.Count > 0) {
                        move(charLive.placement.getNextWaypoint(true), null);
                    }
                } else {
                    Vector3 roam;
                    if (currentGameArea.getRoamPosition(position, charLive.subAreaID, out roam)) {
                        move(roam, null);
                    } else {
                        stateChange(State.Paused);
                    }
                }
                break;
            }
        }
    }

    public override void setPosition(Vector3 _position) {
        base.setPosition(_position);

        // Warp moves the NavMeshAgent to the new position at once instead of pathing there.
        agent.Warp(position); // put him back
    }

    public override void stateCycle() {
        base.stateCycle();
    }

    // gets the visible target for command controller only
    protected void lookForVisibleTargetController() {
        // server_attack is called for each visible enemy, not just the first. Entries without a
        // controller or transform are skipped.
        for (int i = 0; i < team.enemies.Count; i++) {
            CharacterLive enemyLive = team.enemies[i];
            if (!enemyLive.cont) {
                continue;
            }

            if (!enemyLive.transform) {
                continue;
            }

            UnitHuman enemy = enemyLive.cont;
            if (isVisible(enemy, liveStats.SeeRange)) {
                server_attack(enemy);
            }
        }
    }

    private void UNetVersion() {
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll) {
        bool toReturn = default(bool);
        bool result = base.OnSerialize(writer, forceAll);
        // OR-ing into false returns the base result unchanged.
        return toReturn |= result;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState) {
        base.OnDeserialize(reader, initialState);
    }
}
