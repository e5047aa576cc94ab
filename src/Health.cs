using System;
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// A player's health, written by the server; every peer hears of damage and death.
/// </summary>
public class Health : NetworkBehaviour
{
    [SerializeField] private int maxHealth = 100;

    public NetworkVariable<int> CurrentHealth = new NetworkVariable<int>();

    public event Action<DamageInfo> OnDamaged;
    public event Action OnDied;
    public static event Action<ulong, ulong, bool> OnAnyPlayerKilled;

    public override void OnNetworkSpawn()
    {
        if (IsServer)
        {
            CurrentHealth.Value = maxHealth;
        }
    }

    /// <summary>
    /// Server only. Health stops at 0, and a dead player takes no more damage.
    /// </summary>
    public void TakeDamage(DamageInfo info)
    {
        if (!IsServer || CurrentHealth.Value <= 0) return;

        CurrentHealth.Value = Mathf.Max(0, CurrentHealth.Value - info.Damage);
        DamagedRpc(info.Damage, info.AttackerClientId, info.IsHeadshot);

        if (CurrentHealth.Value == 0)
        {
            DiedRpc(info.AttackerClientId, info.IsHeadshot);
        }
    }

    [Rpc(SendTo.Everyone)]
    private void DamagedRpc(int damage, ulong attackerClientId, bool isHeadshot)
    {
        OnDamaged?.Invoke(new DamageInfo { Damage = damage, AttackerClientId = attackerClientId, IsHeadshot = isHeadshot });
    }

    [Rpc(SendTo.Everyone)]
    private void DiedRpc(ulong killerClientId, bool isHeadshot)
    {
        OnDied?.Invoke();
        OnAnyPlayerKilled?.Invoke(killerClientId, OwnerClientId, isHeadshot);
    }
}
