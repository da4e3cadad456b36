public enum BurnType
{
    None
}
