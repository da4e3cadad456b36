public interface IDamageable
{
}
