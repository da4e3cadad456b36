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
        throw new NotImplementedException();
    }

    public void setCUID(int _CUID)
    {
        throw new NotImplementedException();
    }

    public void setCharacter(int _dbID, int _appearanceID, int _bColorID)
    {
        throw new NotImplementedException();
    }

    #endregion

    #region State

    public virtual void stateChange(State _state)
    {
        throw new NotImplementedException();
    }

    public virtual void stateCycle()
    {
        throw new NotImplementedException();
    }

    protected void _updateState(State _state)
    {
        throw new NotImplementedException();
    }

    public bool isStateIncapacitated()
    {
        throw new NotImplementedException();
    }

    protected bool isStateAttack()
    {
        throw new NotImplementedException();
    }

    protected bool isMoving()
    {
        throw new NotImplementedException();
    }

    protected bool playAnimation()
    {
        throw new NotImplementedException();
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
        throw new NotImplementedException();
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
        throw new NotImplementedException();
    }

    public virtual void equipGrenade(GrenadeLive _grenade)
    {
        throw new NotImplementedException();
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
        throw new NotImplementedException();
    }

    public void destroyIndicatorIcon()
    {
        throw new NotImplementedException();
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
