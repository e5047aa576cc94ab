/// <summary>
/// The two fire modes a WeaponData can be given.
/// </summary>
public enum FireMode
{
    FullAuto,
    SemiAuto
}
