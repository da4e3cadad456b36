public enum CharacterType
{
    Male,
    Female,
    Zombie,
    Turret
}
