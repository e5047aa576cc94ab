/// <summary>
/// One hit, as plain values so that it can be passed on to every peer.
/// </summary>
public struct DamageInfo
{
    public int Damage;
    public ulong AttackerClientId;
    public bool IsHeadshot;
}
