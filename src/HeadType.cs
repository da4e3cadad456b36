public enum HeadType
{
    Damage = 0,
    Health = 2,
    Text = 5
}
