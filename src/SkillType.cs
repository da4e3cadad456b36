/// <summary>
/// Skills that hits earn XP in; bare hands count as Melee.
/// </summary>
public enum SkillType
{
    Neutral,
    Melee,
    Firearms,
    Explosives
}
