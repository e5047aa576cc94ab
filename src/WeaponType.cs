/// <summary>
/// Hitscan for the rifle and sniper, Projectile for the rocket launcher.
/// </summary>
public enum WeaponType
{
    Hitscan,
    Projectile
}
