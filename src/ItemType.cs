/// <summary>
/// Item kinds, numbered 0, 1 and 2 in declaration order.
/// </summary>
public enum ItemType
{
    Cash,
    Health,
    Consumable
}
