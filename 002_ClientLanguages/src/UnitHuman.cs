using System;
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Base of players and NPCs. Movement and its network sends come from UnitNetwork.
/// </summary>
public class UnitHuman : UnitNetwork
{
    public static UnitPlayer LocalPlayer;

    public virtual State state { get; set; }

    public CharacterLive charLive;
    public CharacterStatsLive liveStats;
    public Team team;
    public int teamID;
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

    #region Setup

    public virtual void init()
    {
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

    #endregion

    #region State

    public virtual void stateChange(State _state)
    {
        _updateState(_state);
    }

    public virtual void stateCycle()
    {
        throw new NotImplementedException();
    }

    protected void _updateState(State _state)
    {
        state = _state;
    }

    public bool isStateIncapacitated()
    {
        return state == State.Grounded || state == State.GettingUp || state == State.Dead;
    }

    protected bool isStateAttack()
    {
        throw new NotImplementedException();
    }

    protected bool isMoving()
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// A unit on the ground or dead is a ragdoll, which the animator does not drive.
    /// </summary>
    protected bool playAnimation()
    {
        return anim && state != State.Grounded && state != State.Dead;
    }

    public virtual void doRagdoll(Vector3 force, int bodyPart, bool isDead = false)
    {
        throw new NotImplementedException();
    }

    public virtual void doGetup()
    {
        throw new NotImplementedException();
    }

    #endregion

    #region Movement

    protected void move(Vector3 _position, Action _onArrive = null)
    {
        throw new NotImplementedException();
    }

    protected void clear()
    {
        throw new NotImplementedException();
    }

    protected virtual bool atEndOfPath()
    {
        throw new NotImplementedException();
    }

    #endregion

    #region Combat

    protected bool isVisible(UnitHuman _target, float _range)
    {
        throw new NotImplementedException();
    }

    protected void server_attack(UnitHuman _target)
    {
        throw new NotImplementedException();
    }

    protected void server_reloadWeapon()
    {
        throw new NotImplementedException();
    }

    public void server_cancelReload()
    {
        reloadTimer = -1;
    }

    protected void server_rotateAndFireGrenade()
    {
        throw new NotImplementedException();
    }

    protected bool isHoldingMeleeWeapon()
    {
        throw new NotImplementedException();
    }

    public virtual void equipWeapon(WeaponLive _weapon)
    {
        currentWeapon = _weapon;
    }

    public virtual void equipGrenade(GrenadeLive _grenade)
    {
        currentGrenade = _grenade;
    }

    public void client_fireWeapon(CustomMessage.ClientFireWeapon _msg)
    {
        throw new NotImplementedException();
    }

    public void client_fireGrenade(CustomMessage.ClientFireGrenade _msg)
    {
        throw new NotImplementedException();
    }

    public void takeDamage(float _damage, CharacterLive _from)
    {
        throw new NotImplementedException();
    }

    public void giveXP(CharacterLive _target, SkillType _skill)
    {
        throw new NotImplementedException();
    }

    public void applyXP(CharacterLive _killed, int _CUID)
    {
        // Only a death pays XP; a player who leaves the match pays none.
        if (!_killed.cont || _killed.cont.state != State.Dead)
        {
            return;
        }
        throw new NotImplementedException();
    }

    #endregion

    #region UI and FX

    public void showText(string _text, float _scale, Color _color)
    {
        throw new NotImplementedException();
    }

    public void showDamageBar(float _perc, Color _color)
    {
        throw new NotImplementedException();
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
        throw new NotImplementedException();
    }

    #endregion

    #region Coroutines

    protected IEnumerator WaitForSeconds(float seconds, Action callback)
    {
        return GameNetworkManager.WaitForSeconds(seconds, callback);
    }

    protected IEnumerator WaitForBusy(Action callback)
    {
        throw new NotImplementedException();
    }

    #endregion
}
