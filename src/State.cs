/// <summary>
/// Unit states; Grounded, GettingUp and Dead count as incapacitated.
/// </summary>
public enum State
{
    Idle,
    Paused,
    Walking,
    AttackMove,
    Attack,
    Grounded,
    GettingUp,
    Dead
}
