public enum ElementType
{
}
