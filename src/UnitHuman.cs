using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Base of players and NPCs. Movement and its network sends come from UnitNetwork.
/// </summary>
public class UnitHuman : UnitNetwork, IDamageable
{
    public static UnitPlayer LocalPlayer;

    public virtual State state { get; set; }

    public CharacterLive charLive;
    public CharacterStatsLive liveStats;
    public int teamID;
    public Team team
    {
        get { return GameController.Teams[teamID]; }
    }
    public GameArea currentGameArea;
    public bool isReady;
    public bool isStatic;

    public NavMeshAgent agent;
    public Animator anim;
    public SFX sfx;
    public UIBlip minimapIcon;
    public TDIcon currentIndicatorIcon;

    public WeaponLive currentWeapon;
    public GrenadeLive currentGrenade;

    /// <summary>
    /// The look last set by setCharacter: the database entry (players' or NPCs'), its appearance
    /// and the bar colour, 1 for a player.
    /// </summary>
    public int dbID = -1;
    public int appearanceID;
    public int barColorID;

    /// <summary>
    /// The ordered facing. Identity means none, and sendUpdate then sends the body's yaw.
    /// </summary>
    public Quaternion rot = Quaternion.identity;
    public Vector3 destPos;
    public Action onDestination;

    protected UnitHuman server_target;
    protected Vector3 server_mousePos;
    protected Vector3 server_mouseDir;
    protected Vector3 server_GrenadePosition;

    /// <summary>
    /// -1 while no reload is running.
    /// </summary>
    protected float reloadTimer = -1;
    protected float waitTimer;
    protected bool isBusy;

    protected float anim_head;
    protected float anim_speed;
    protected bool anim_crouch;

    protected Coroutine coAttack;
    protected Coroutine coGettingUp;

    [Header("Combat")]
    public float reloadTime = 1.5f;
    /// <summary>
    /// Seconds between two shots or blows.
    /// </summary>
    public float attackInterval = 0.5f;
    /// <summary>
    /// Base damage of a blow; a melee weapon multiplies it, bare hands use it as it is.
    /// </summary>
    public Vector2 meleeDamage = new Vector2(5f, 10f);
    public float getUpTime = 2f;
    public float corpseTime = 5f;
    public float grenadeFlightTime = 1f;

    /// <summary>
    /// The units that hit this one since it last came to life, by CUID, with the skill they used.
    /// Its death pays them XP.
    /// </summary>
    Dictionary<int, SkillType> attackers = new Dictionary<int, SkillType>();

    #region Setup

    public virtual void init()
    {
        if (!sfx)
        {
            sfx = GameSFX.instance;
        }
        isReady = true;
    }

    /// <summary>
    /// Registers the unit under its CUID, and a player also as a player.
    /// </summary>
    public void setCUID(int _CUID)
    {
        CUID = _CUID;
        GameController.HumansByCUID[_CUID] = this;
        if (this is UnitPlayer)
        {
            GameController.PlayersByCUID[_CUID] = this as UnitPlayer;
        }
    }

    public void setCharacter(int _dbID, int _appearanceID, int _bColorID)
    {
        dbID = _dbID;
        appearanceID = _appearanceID;
        barColorID = _bColorID;
    }

    /// <summary>
    /// On the server: arrival at the destination, the end of a reload and the end of a wait
    /// (on the ground, getting up).
    /// </summary>
    protected override void Update()
    {
        if (GameNetworkManager.IsServer && isReady)
        {
            if ((state == State.Walking || state == State.AttackMove) && atEndOfPath())
            {
                Action arrived = onDestination;
                onDestination = null;
                if (state == State.Walking)
                {
                    stateChange(State.Idle);
                }
                if (arrived != null)
                {
                    arrived();
                }
            }
            if (reloadTimer != -1 && Time.unscaledTime > reloadTimer)
            {
                finishReload();
            }
            if (waitTimer > 0 && Time.unscaledTime > waitTimer)
            {
                waitTimer = 0;
                stateCycle();
            }
        }
        base.Update();
    }

    #endregion

    #region State

    /// <summary>
    /// The state machine of NPCs (UnitPlayer has its own). Only the server drives the agent.
    /// </summary>
    public virtual void stateChange(State _state)
    {
        if (GameNetworkManager.IsServer && agent)
        {
            switch (_state)
            {
                case State.Idle:
                case State.Paused:
                    isBusy = false;
                    agent.velocity = Vector3.zero;
                    agent.isStopped = true;
                    break;
                case State.Walking:
                case State.AttackMove:
                    isBusy = false;
                    agent.isStopped = false;
                    break;
                case State.Grounded:
                    isBusy = true;
                    waitTimer = Time.unscaledTime + 5f;
                    break;
                case State.GettingUp:
                    isBusy = true;
                    doGetup();
                    break;
                case State.Dead:
                    isBusy = true;
                    clear();
                    break;
            }
        }
        _updateState(_state);
    }

    public virtual void stateCycle()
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
    /// The server tells the clients in range of every change.
    /// </summary>
    protected void _updateState(State _state)
    {
        bool changed = state != _state;
        state = _state;
        if (changed && GameNetworkManager.IsServer)
        {
            GameNetworkManager.SendState(CUID);
        }
    }

    public bool isStateIncapacitated()
    {
        return state == State.Grounded || state == State.GettingUp || state == State.Dead;
    }

    protected bool isStateAttack()
    {
        return state == State.Attack || state == State.AttackMove;
    }

    protected bool isMoving()
    {
        return state == State.Walking || state == State.AttackMove;
    }

    /// <summary>
    /// A unit on the ground or dead is a ragdoll, which the animator does not drive.
    /// </summary>
    protected bool playAnimation()
    {
        return anim && state != State.Grounded && state != State.Dead;
    }

    /// <summary>
    /// Knocks the unit down; UnitAI adds its ragdoll proxy. A dead unit stays where it fell.
    /// </summary>
    public virtual void doRagdoll(Vector3 force, int bodyPart, bool isDead = false)
    {
        if (isDead || state == State.Dead)
        {
            return;
        }
        clear();
        stateChange(State.Grounded);
    }

    public virtual void doGetup()
    {
        if (GameNetworkManager.IsServer)
        {
            waitTimer = Time.unscaledTime + getUpTime;
        }
    }

    #endregion

    #region Movement

    protected void move(Vector3 _position, Action _onArrive = null)
    {
        GameController.QueueMovementAdd(this, _position, State.Walking, false, _onArrive);
    }

    /// <summary>
    /// Drops every order: queued moves, the arrival callback, the attack and its target.
    /// </summary>
    protected void clear()
    {
        GameController.QueueMovementRemove(this);
        onDestination = null;
        if (coAttack != null)
        {
            StopCoroutine(coAttack);
            coAttack = null;
        }
        server_target = null;
        if (GameNetworkManager.IsServer && agent)
        {
            agent.velocity = Vector3.zero;
            agent.isStopped = true;
        }
    }

    protected virtual bool atEndOfPath()
    {
        return agent && agent.isOnNavMesh && position.isNear(destPos, agent.stoppingDistance + 0.25f);
    }

    #endregion

    #region Combat

    /// <summary>
    /// In range and not behind anything on the sight-blocking layers.
    /// </summary>
    protected bool isVisible(UnitHuman _target, float _range)
    {
        if (!_target || _target.state == State.Dead || !position.isNear(_target.position, _range))
        {
            return false;
        }
        Vector3 eye = position + Vector3.up * 1.5f;
        Vector3 to = _target.position + Vector3.up * 1.5f - eye;
        return !Physics.Raycast(eye, to, to.magnitude, GameController.SightBlockingLayers);
    }

    /// <summary>
    /// Goes for the target until it is dead: closes in to weapon range, then fires or strikes.
    /// Asking again for the same target changes nothing.
    /// </summary>
    protected void server_attack(UnitHuman _target)
    {
        if (!_target || _target == this || _target.state == State.Dead || isStateIncapacitated())
        {
            return;
        }
        if (server_target == _target && coAttack != null)
        {
            return;
        }
        if (coAttack != null)
        {
            StopCoroutine(coAttack);
        }
        server_target = _target;
        coAttack = StartCoroutine(attack());
    }

    IEnumerator attack()
    {
        while (server_target && server_target.state != State.Dead && !isStateIncapacitated())
        {
            UnitHuman target = server_target;
            if (!isVisible(target, attackRange()))
            {
                // An NPC gives up on what it cannot see; a player follows its order.
                if (!(this is UnitPlayer) && !isVisible(target, liveStats.SeeRange))
                {
                    break;
                }
                rot = Quaternion.identity;
                GameController.QueueMovementRemove(this);
                GameController.QueueMovementAdd(this, target.position, State.AttackMove, true);
                yield return GameNetworkManager.WaitForSeconds(0.25f);
                continue;
            }
            GameController.QueueMovementRemove(this);
            agent.velocity = Vector3.zero;
            agent.isStopped = true;
            Vector3 dir = (target.position - position).OnlyXZ();
            if (dir != Vector3.zero)
            {
                rot = Quaternion.LookRotation(dir);
                rotation = rot;
            }
            if (state != State.Attack)
            {
                stateChange(State.Attack);
            }
            if (reloadTimer == -1 && !server_fireWeapon(target))
            {
                break;
            }
            yield return GameNetworkManager.WaitForSeconds(attackInterval);
        }
        coAttack = null;
        server_target = null;
        if (isStateAttack())
        {
            stateChange(State.Idle);
        }
    }

    float attackRange()
    {
        if (currentWeapon == null || isHoldingMeleeWeapon())
        {
            return GameController.MeleeRange;
        }
        return liveStats.SeeRange * (1f + charLive.getRangeMult(currentWeapon.skill));
    }

    /// <summary>
    /// One shot or blow. A firearm uses a round of its magazine (an empty one starts a reload)
    /// and can miss by its firing cone; the clients draw the shot. False when out of ammo.
    /// </summary>
    bool server_fireWeapon(UnitHuman _target)
    {
        WeaponLive weapon = currentWeapon;
        bool melee = weapon == null || isHoldingMeleeWeapon();
        SkillType skill = weapon != null ? weapon.skill : SkillType.Melee;
        Vector2 damageRange = meleeDamage;
        bool hit = true;
        if (!melee)
        {
            if (weapon.magazine <= 0)
            {
                server_reloadWeapon();
                if (reloadTimer == -1 && this is UnitPlayer)
                {
                    GameNetworkManager.SendMessageLocal((this as UnitPlayer).netID, "Out of ammo!");
                }
                return reloadTimer != -1;
            }
            weapon.magazine--;
            damageRange = (GameController.DB.getItemByHash(weapon.ammoID) as Ammo).damage;
            hit = UnityEngine.Random.value * 90f >= charLive.getAccuracy(skill, weapon.accuracy);
            if (this is UnitPlayer)
            {
                GameNetworkManager.SendWeaponAmmo((this as UnitPlayer).netID);
            }
        }

        CustomMessage.ClientFireWeapon msg = new CustomMessage.ClientFireWeapon();
        msg.frm_CUID = CUID;
        if (hit)
        {
            float damage = weapon != null ? charLive.getDamage(weapon, damageRange) : charLive.getDamage(skill, damageRange);
            damage *= _target.charLive.getDamageResistance(charLive.lvl);
            if (!(_target is UnitPlayer))
            {
                giveXP(_target.charLive, skill);
            }
            _target.takeDamage(damage, charLive);
            msg.end = _target.position + Vector3.up;
            msg.hit_CUID = _target.CUID;
            msg.vfx = VFXType.None;
            msg.isDead = _target.state == State.Dead;
            GameNetworkManager.NetPlay((int)(melee ? GameSFX.Type.Melee : GameSFX.Type.ImpactFlesh), -1, 1f, 200f, _target.position);
        }
        else
        {
            msg.end = _target.position + UnityEngine.Random.insideUnitSphere.OnlyXZ() * 2f;
            msg.vfx = VFXType.Dust;
        }
        GameNetworkManager.SendFireWeapon(position, msg);
        return true;
    }

    /// <summary>
    /// Starts a reload when the magazine is not full and rounds of its ammo are in the inventory.
    /// </summary>
    protected void server_reloadWeapon()
    {
        WeaponLive weapon = currentWeapon;
        if (weapon == null || isHoldingMeleeWeapon() || reloadTimer != -1)
        {
            return;
        }
        if (weapon.magazine >= magazineSize(weapon) || charLive.getFirstItem(weapon.ammoID) == null)
        {
            return;
        }
        reloadTimer = Time.unscaledTime + reloadTime;
    }

    public void server_cancelReload()
    {
        reloadTimer = -1;
    }

    int magazineSize(WeaponLive _weapon)
    {
        Weapon template = GameController.DB.getItemByHash(_weapon.hashID) as Weapon;
        return template != null ? template.magazine : _weapon.magazine;
    }

    void finishReload()
    {
        reloadTimer = -1;
        WeaponLive weapon = currentWeapon;
        if (weapon == null)
        {
            return;
        }
        int need = magazineSize(weapon) - weapon.magazine;
        foreach (Item rounds in charLive.getAllItems(weapon.ammoID))
        {
            while (need > 0 && rounds.amount > 0)
            {
                charLive.useItem(rounds);
                weapon.magazine++;
                need--;
            }
        }
        if (this is UnitPlayer)
        {
            string netID = (this as UnitPlayer).netID;
            GameNetworkManager.SendWeaponAmmo(netID);
            GameNetworkManager.SendInventory(netID);
        }
    }

    /// <summary>
    /// Throws one of the equipped grenades at server_GrenadePosition; the clients throw their copy.
    /// </summary>
    protected void server_rotateAndFireGrenade()
    {
        GrenadeLive grenade = currentGrenade;
        if (grenade == null)
        {
            return;
        }
        Item stock = charLive.getFirstItem(grenade.hashID);
        if (stock == null)
        {
            return;
        }
        Vector3 dir = (server_GrenadePosition - position).OnlyXZ();
        if (dir != Vector3.zero)
        {
            rot = Quaternion.LookRotation(dir);
            rotation = rot;
        }
        charLive.useItem(stock);
        fireGrenade(grenade.hashID, server_GrenadePosition);
        GameNetworkManager.SendFireGrenade(new CustomMessage.ClientFireGrenade() { CUID = CUID, hashID = grenade.hashID, position = server_GrenadePosition });
        if (this is UnitPlayer)
        {
            string netID = (this as UnitPlayer).netID;
            GameNetworkManager.SendGrenadeAmmo(netID);
            GameNetworkManager.SendInventory(netID);
        }
    }

    void fireGrenade(int _hashID, Vector3 _target)
    {
        Grenade ammo = GameController.DB.getItemByHash(_hashID) as Grenade;
        Vector3 start = position + Vector3.up * 1.5f;
        Vector3 velocity = GameController.CalculateGrenadeTradjectory(start, _target, grenadeFlightTime);
        GameFX.FireGrenade(start, velocity, ammo, CUID, 3.5f, ammo.fxType);
    }

    protected bool isHoldingMeleeWeapon()
    {
        return currentWeapon != null && (currentWeapon.meleeID != -1 || currentWeapon.ammoID == 0);
    }

    public virtual void equipWeapon(WeaponLive _weapon)
    {
        currentWeapon = _weapon;
    }

    public virtual void equipGrenade(GrenadeLive _grenade)
    {
        currentGrenade = _grenade;
    }

    /// <summary>
    /// A client draws a shot of this unit: the bullet (none for a blow), and the target's fall.
    /// </summary>
    public void client_fireWeapon(CustomMessage.ClientFireWeapon _msg)
    {
        if (currentWeapon != null && !isHoldingMeleeWeapon())
        {
            Vector3 start = position + Vector3.up * 1.5f;
            Vector3 dir = _msg.end - start;
            Quaternion look = dir != Vector3.zero ? Quaternion.LookRotation(dir) : rotation;
            GameFX.FireProjectile(transform, start, _msg.end, look, 0, _msg.vfx);
        }
        UnitHuman target;
        if (_msg.isDead && GameController.HumansByCUID.TryGetValue(_msg.hit_CUID, out target))
        {
            target.stateChange(State.Dead);
            target.doRagdoll((target.position - position).normalized * 5f, _msg.bodyPart, true);
        }
    }

    public void client_fireGrenade(CustomMessage.ClientFireGrenade _msg)
    {
        fireGrenade(_msg.hashID, _msg.position);
    }

    /// <summary>
    /// Armour takes the damage first, then health. At no health the unit dies.
    /// </summary>
    public void takeDamage(float _damage, CharacterLive _from)
    {
        if (state == State.Dead || charLive.invunerable)
        {
            return;
        }
        CharacterStatsLive stats = charLive.liveStats;
        float toArmor = Mathf.Min(stats.CurrentArmor, _damage);
        if (toArmor > 0)
        {
            charLive.adjustArmor(-toArmor);
        }
        charLive.adjustHealth(-(_damage - toArmor));
        GameNetworkStreamer.SendNPCDamage(null, CUID, _damage, charLive.healthPerc, 0);
        if (this is UnitPlayer)
        {
            GameNetworkManager.SendPlayerTile((this as UnitPlayer).netID, CUID);
        }
        if (stats.CurrentHealth <= 0)
        {
            die(_from);
        }
    }

    /// <summary>
    /// A player respawns (UnitPlayer.stateChange). An NPC killed by a player counts for that
    /// player's missions and may drop loot for them; its body goes after corpseTime.
    /// </summary>
    void die(CharacterLive _from)
    {
        stateChange(State.Dead);
        GameNetworkManager.NetPlay((int)(charLive.type == CharacterType.Zombie ? GameSFX.Type.ZombieDeath : charLive.type == CharacterType.Female ? GameSFX.Type.FemaleDeath : GameSFX.Type.MaleDeath), -1, 1f, 200f, position);
        UnitPlayer killer = _from != null ? _from.cont as UnitPlayer : null;
        if (killer && !(this is UnitPlayer))
        {
            GameMissions.NPCKilled(killer.netID, charLive.dbID, charLive.areaID);
            Item loot = GameLootHandler.GetLoot(_from, charLive.lvl);
            if (loot != null)
            {
                GameController.SpawnItem(loot, position, -1f, 1f, killer.teamID, killer.netID);
            }
        }
        GameController.KillCharacter(charLive);
        attackers.Clear();
        if (!(this is UnitPlayer))
        {
            CharacterLive body = charLive;
            StartCoroutine(WaitForSeconds(corpseTime, () => GameController.DespawnCharacter(body)));
        }
    }

    /// <summary>
    /// XP for a hit: a tenth of what the target is worth to this unit, in the skill used. The
    /// target remembers the hit for the XP of its death.
    /// </summary>
    public void giveXP(CharacterLive _target, SkillType _skill)
    {
        if (!_target.cont)
        {
            return;
        }
        _target.cont.attackers[CUID] = _skill;
        addXP(_skill, _target.getExperience(charLive.lvl) * 0.1f);
    }

    /// <summary>
    /// XP for a death, to each unit that hit the dead one.
    /// </summary>
    public void applyXP(CharacterLive _killed, int _CUID)
    {
        // Only a death pays XP; a player who leaves the match pays none.
        if (!_killed.cont || _killed.cont.state != State.Dead)
        {
            return;
        }
        SkillType skill;
        if (!_killed.cont.attackers.TryGetValue(_CUID, out skill))
        {
            return;
        }
        addXP(skill, _killed.getExperience(charLive.lvl));
    }

    void addXP(SkillType _skill, float _xp)
    {
        float before = charLive.getSkillExperience(_skill);
        bool levelled = charLive.addSkillExperience(_skill, _xp);
        if (this is UnitPlayer)
        {
            string netID = (this as UnitPlayer).netID;
            GameNetworkStreamer.SendXPMainBar(netID, (int)_skill, before, before + _xp);
            if (levelled)
            {
                GameNetworkManager.SendPlayerTile(netID, CUID);
            }
        }
    }

    #endregion

    #region UI and FX

    public void showText(string _text, float _scale, Color _color)
    {
        GameUI.SpawnText(_text, _scale, _color, transform, Vector3.up * 2f);
    }

    public void showDamageBar(float _perc, Color _color)
    {
        GameUI.SpawnEnergyBar(_perc, this, _color, GameUI.EnergyBarCharacterSize, Vector3.up * 2.5f);
    }

    public void showIndicatorIcon(IndicatorIcon _type)
    {
        destroyIndicatorIcon();
        if (_type == IndicatorIcon.None)
        {
            return;
        }
        currentIndicatorIcon = GameUI.SpawnIndicatorIcon((int)_type, transform);
        currentIndicatorIcon.type = _type;
    }

    public void destroyIndicatorIcon()
    {
        if (currentIndicatorIcon)
        {
            Destroy(currentIndicatorIcon.gameObject);
            currentIndicatorIcon = null;
        }
    }

    public virtual void playFootstep()
    {
    }

    #endregion

    #region Coroutines

    protected IEnumerator WaitForSeconds(float seconds, Action callback)
    {
        return GameNetworkManager.WaitForSeconds(seconds, callback);
    }

    protected IEnumerator WaitForBusy(Action callback)
    {
        while (isBusy)
        {
            yield return null;
        }
        callback();
    }

    #endregion
}
