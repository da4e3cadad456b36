public enum VFXType
{
    None,
    Explosion,
    Dust
}
