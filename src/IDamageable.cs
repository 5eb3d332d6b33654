/// <summary>
/// Anything the scope can hit; SniperController finds it on the collider's object.
/// </summary>
public interface IDamageable
{
    void TakeDamage(int damage);
}
