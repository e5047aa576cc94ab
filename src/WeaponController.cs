/*
 * Runs the owning client's weapon loop: each frame it reads input, tracks ammo, the fire cooldown
 * and timed reloads, and fires either a hitscan ray or a rocket from the muzzle. Hitscan hits are
 * traced locally and reported to the server, which traces the shot again before applying damage
 * and confirming the hit to the owner. Rocket explosions are reported by the owner and resolved on
 * the server, which checks their reach, applies direct and splash damage with knockback, and
 * broadcasts the effects to everyone. Other clients get fire and reload cues through NotMe RPCs
 * that look the weapon up through WeaponManager. Update does nothing until OnWeaponEquipped has
 * set a weapon.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class WeaponController : NetworkBehaviour
{
    [SerializeField] private InputReader inputReader;
    [SerializeField] private Transform firePoint;
    [SerializeField] private Transform aimSource;
    [SerializeField] private LayerMask targetLayer;
    [SerializeField] private LayerMask environmentLayer;
    [SerializeField] private AudioCue hitSound;
    [SerializeField] private AudioCue headshotSound;

    /// <summary>
    /// Static, so every instance reuses this one buffer; each raycast result is read straight away.
    /// A single trace reports at most 16 hits.
    /// </summary>
    private static readonly RaycastHit[] hitscanBuffer = new RaycastHit[16];

    private int currentAmmo;
    private float nextFireTime;
    private float reloadEndTime;
    private bool isReloading;
    /// <summary>
    /// Set when a shot empties the magazine, so that the reload waits until the last shot's
    /// cooldown has run out.
    /// </summary>
    private bool pendingAutoReload;
    private WeaponData currentWeapon;
    private PlayerLook playerLook;
    /// <summary>
    /// Set by OnWeaponEquipped; Muzzle falls back to firePoint while this is null.
    /// </summary>
    private Transform activeMuzzle;

    public LayerMask TargetLayer => targetLayer;

    public event Action<int, int> OnAmmoChanged;
    public event Action<WeaponData> OnWeaponChanged;
    public event Action OnReloadStarted;
    public event Action<bool> OnADSChanged;
    public event Action<bool> OnHitConfirmed;
    public event Action OnFired;

    public bool IsAiming { get; private set; }

    public int CurrentAmmo => currentAmmo;

    private Transform Muzzle => activeMuzzle != null ? activeMuzzle : firePoint;

    private void Awake()
    {
        playerLook = GetComponent<PlayerLook>();
        GetComponent<Health>().OnDied += OnDied;
    }

    public override void OnNetworkSpawn()
    {
        // Copies owned by other clients never run Update and never subscribe to reload input.
        if (!IsOwner)
        {
            enabled = false;
            return;
        }

        inputReader.OnReloadPressed += OnReloadPressed;
    }

    public override void OnNetworkDespawn()
    {
        inputReader.OnReloadPressed -= OnReloadPressed;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        inputReader.OnReloadPressed -= OnReloadPressed;
    }

    private void Update()
    {
        if (currentWeapon == null) return;

        UpdateADS();

        // Reloading blocks firing and the auto-reload check; the reload completes on the first
        // frame where Time.time reaches reloadEndTime.
        if (isReloading)
        {
            if (Time.time >= reloadEndTime)
                FinishReload();
            return;
        }

        // Example: with a FireInterval of 0.1, a magazine emptied at t=5.0 sets nextFireTime to
        // 5.1, and the reload starts on the first frame at or after 5.1.
        if (pendingAutoReload && Time.time >= nextFireTime)
        {
            pendingAutoReload = false;
            TryReload();
            return;
        }

        // FullAuto fires while the button is held, at a rate limited by nextFireTime in TryFire;
        // SemiAuto needs a fresh press each shot. Any other fire mode fires nothing here.
        if (currentWeapon.fireMode == FireMode.FullAuto && inputReader.AttackPressed)
            TryFire();
        else if (currentWeapon.fireMode == FireMode.SemiAuto && inputReader.AttackPressedThisFrame)
            TryFire();
    }

    private void OnReloadPressed()
    {
        TryReload();
    }

    private void UpdateADS()
    {
        // Reloading forces wantAim to false, so starting a reload drops ADS and aiming resumes
        // once it ends if the button is still held.
        bool wantAim = inputReader.AimPressed && !isReloading && currentWeapon != null && !currentWeapon.disableADS;
        // PlayerLook and listeners are only told about changes, not called every frame.
        if (wantAim == IsAiming) return;

        IsAiming = wantAim;
        OnADSChanged?.Invoke(IsAiming);
        playerLook.SetADS(IsAiming, currentWeapon.adsZoomFOV, currentWeapon.viewmodelAdsFOV, currentWeapon.adsSpeed, currentWeapon.adsSensitivityMultiplier);
    }

    private void ExitADS()
    {
        if (!IsAiming) return;
        IsAiming = false;
        OnADSChanged?.Invoke(false);
        // OnWeaponEquipped calls this before swapping weapons, so the outgoing weapon's adsSpeed
        // is used, or 8 when no weapon was held yet.
        playerLook.SetADS(false, 0f, 0f, currentWeapon?.adsSpeed ?? 8f, 1f);
    }

    public void OnWeaponEquipped(WeaponData data, Transform muzzle, int initialAmmo)
    {
        ExitADS();
        currentWeapon = data;
        activeMuzzle = muzzle;
        // A negative initialAmmo means a full magazine; other values are clamped. With magSize 30:
        // -1 gives 30, 45 gives 30 and 12 gives 12.
        currentAmmo = initialAmmo >= 0 ? Mathf.Clamp(initialAmmo, 0, data.magSize) : data.magSize;
        isReloading = false;
        pendingAutoReload = false;
        // Zeroing the cooldown lets the newly equipped weapon fire at once.
        nextFireTime = 0f;
        OnWeaponChanged?.Invoke(data);
        OnAmmoChanged?.Invoke(currentAmmo, data.magSize);
    }

    private void TryFire()
    {
        if (Time.time < nextFireTime) return;
        // An empty trigger pull starts a reload instead of a shot.
        if (currentAmmo <= 0) { TryReload(); return; }

        nextFireTime = Time.time + currentWeapon.FireInterval;
        currentAmmo--;
        OnAmmoChanged?.Invoke(currentAmmo, currentWeapon.magSize);
        OnFired?.Invoke();

        PlayFireEffectsLocal();

        Transform muzzle = Muzzle;
        Vector3 origin = muzzle.position;
        Vector3 direction = muzzle.forward;
        // Only used as is when the weapon type matches neither case below.
        Vector3 endPoint = origin + direction * currentWeapon.range;

        bool explodedAtMuzzle = false;
        switch (currentWeapon.weaponType)
        {
            case WeaponType.Hitscan:
                endPoint = FireHitscan();
                break;

            case WeaponType.Projectile:
                explodedAtMuzzle = FireProjectile(origin, direction);
                // For rockets the end point is one unit along the aim; PlayFireRemoteRpc only uses
                // it to rebuild the direction.
                endPoint = origin + direction;
                break;
        }

        // A rocket that exploded at the muzzle sends no remote fire cue, so other clients spawn no
        // rocket visual for it; the explosion RPC supplies its effects.
        if (!explodedAtMuzzle)
            PlayFireRemoteRpc(origin, endPoint, NetworkManager.ServerTime.Time);

        // The reload itself starts in Update once the cooldown has ended.
        if (currentAmmo == 0)
            pendingAutoReload = true;
    }

    /// <summary>
    /// Traces from the aim origin to the muzzle. If something blocks that path, the explosion is raised
    /// there at once and true is returned; otherwise the local rocket visual is spawned.
    /// </summary>
    private bool FireProjectile(Vector3 origin, Vector3 direction)
    {
        Transform aimOrigin = aimSource != null ? aimSource : Muzzle;
        Vector3 offset = origin - aimOrigin.position;
        float traceLength = offset.magnitude;
        int mask = targetLayer | environmentLayer;
        NetworkObject ownNetObj = NetworkObject;

        // When the aim origin and muzzle coincide, the blocking check is skipped and the rocket
        // spawns straight away.
        if (traceLength > 0.001f)
        {
            int hitCount = Physics.RaycastNonAlloc(aimOrigin.position, offset / traceLength, hitscanBuffer, traceLength, mask, QueryTriggerInteraction.Ignore);
            int bestIndex = -1;
            float bestDistance = float.MaxValue;
            for (int i = 0; i < hitCount; i++)
            {
                RaycastHit h = hitscanBuffer[i];
                // Hits come back unordered, so the loop keeps the nearest one that isn't on the
                // shooter's own networked object.
                if (h.distance >= bestDistance) continue;
                NetworkObject targetNetObj = h.collider.GetComponentInParent<NetworkObject>();
                if (targetNetObj != null && targetNetObj == ownNetObj) continue; // skip networked self
                bestIndex = i;
                bestDistance = h.distance;
            }

            if (bestIndex >= 0)
            {
                RaycastHit hit = hitscanBuffer[bestIndex];
                NetworkObject hitNetObj = hit.collider.GetComponentInParent<NetworkObject>();
                // A hit counts as direct only if the collider is under a NetworkObject and on the
                // target layer; otherwise the id sent is 0 and hasDirectHit is false.
                bool isPlayerHit = hitNetObj != null && ((1 << hit.collider.gameObject.layer) & targetLayer) != 0;
                ulong directId = isPlayerHit ? hitNetObj.NetworkObjectId : 0UL;
                RaiseExplosion(hit.point, hit.normal, directId, isPlayerHit, currentWeapon.weaponId);
                return true;
            }
        }

        if (currentWeapon.projectilePrefab == null) return false;

        // The rocket is a plain local instance, not a network-spawned object.
        GameObject rocketObj = Instantiate(currentWeapon.projectilePrefab, origin, Quaternion.LookRotation(direction));
        if (rocketObj.TryGetComponent<RocketProjectile>(out RocketProjectile rocket))
            rocket.InitOwner(this, currentWeapon, origin, direction);
        return false;
    }

    /// <summary>
    /// Asks the server to resolve an explosion: damage, knockback and the VFX/SFX broadcast.
    /// </summary>
    public void RaiseExplosion(Vector3 point, Vector3 normal, ulong directHitNetId, bool hasDirectHit, int weaponId)
    {
        ApplyExplosionRpc(point, normal, directHitNetId, hasDirectHit, weaponId);
    }

    /// <summary>
    /// The loadout's weapon with that id: an explosion belongs to the weapon that fired the rocket,
    /// whatever is held when it lands.
    /// </summary>
    private WeaponData LoadoutWeapon(int weaponId) => Array.Find(GetComponent<WeaponManager>().Loadout, w => w.weaponId == weaponId);

    [Rpc(SendTo.Server)]
    private void ApplyExplosionRpc(Vector3 point, Vector3 normal, ulong directHitNetId, bool hasDirectHit, int weaponId)
    {
        // The weapon comes from the loadout by id rather than the held weapon, and only projectile
        // weapons may explode.
        WeaponData weapon = LoadoutWeapon(weaponId);
        if (weapon == null || weapon.weaponType != WeaponType.Projectile) return;

        // The point must lie within a rocket's flight from the muzzle in its lifetime, gravity drop
        // included, and a direct hit within the blast.
        float lifetime = weapon.projectileLifetime;
        // Example: lifetime 3, speed 20, gravity 9.81 and gravity scale 1 give 3 × (20 + 14.715) ≈
        // 104.1; with scale 0 the reach is 60.
        float reach = lifetime * (weapon.projectileSpeed + 0.5f * Physics.gravity.magnitude * weapon.projectileGravityScale * lifetime);
        // Distance is measured from the muzzle as the server sees it; explosions further away are
        // dropped without any effect.
        if ((point - Muzzle.position).magnitude > reach) return;

        // The sets stop one object with several colliders from taking damage or knockback more
        // than once, and keep a direct-hit target from also taking splash.
        HashSet<Health> damagedTargets = new HashSet<Health>();
        HashSet<PlayerController> knockedTargets = new HashSet<PlayerController>();

        // Direct hit applies full damage (no falloff at center)
        if (hasDirectHit && NetworkManager.SpawnManager.SpawnedObjects.TryGetValue(directHitNetId, out NetworkObject directNetObj)
            && (directNetObj.transform.position - point).magnitude <= weapon.explosionRadius
            && directNetObj.TryGetComponent<Health>(out Health directHealth))
        {
            // A direct hit on the shooter's own object deals no damage but still marks it, so
            // splash skips it as well.
            if (directNetObj.OwnerClientId != OwnerClientId)
            {
                directHealth.TakeDamage(new DamageInfo
                {
                    Damage = weapon.damage,
                    AttackerClientId = OwnerClientId,
                    IsHeadshot = false
                });
            }
            damagedTargets.Add(directHealth);
        }

        // Only colliders on the target layer take splash damage or knockback.
        Collider[] hits = Physics.OverlapSphere(point, weapon.explosionRadius, targetLayer);
        foreach (Collider col in hits)
        {
            NetworkObject netObj = col.GetComponentInParent<NetworkObject>();
            if (netObj == null) continue;
            if (!netObj.TryGetComponent<Health>(out Health health)) continue;

            bool isSelf = netObj.OwnerClientId == OwnerClientId;
            Vector3 offset = netObj.transform.position - point;
            float dist = offset.magnitude;
            // Example: radius 5 and distance 2.5 give 0.5 on the falloff curve; a zero radius
            // reads the curve at 0.
            float normalized = weapon.explosionRadius > 0f ? Mathf.Clamp01(dist / weapon.explosionRadius) : 0f;
            float falloff = Mathf.Clamp01(weapon.splashFalloff.Evaluate(normalized));

            if (!damagedTargets.Contains(health) && !isSelf)
            {
                // Example: splashDamage 80 at falloff 0.5 deals 40. A result that rounds to 0
                // deals nothing, yet the target is still marked as handled.
                int dmg = Mathf.RoundToInt(weapon.splashDamage * falloff);
                if (dmg > 0)
                {
                    health.TakeDamage(new DamageInfo
                    {
                        Damage = dmg,
                        AttackerClientId = OwnerClientId,
                        IsHeadshot = false
                    });
                }
                damagedTargets.Add(health);
            }

            // Knockback goes once to each player in range, the direct-hit target and the shooter
            // included, with the shooter's push scaled by selfKnockbackMultiplier.
            if (netObj.TryGetComponent<PlayerController>(out PlayerController pc) && knockedTargets.Add(pc))
            {
                // A target almost at the blast point is pushed straight up, since its offset has
                // no usable direction.
                Vector3 kbDir = dist > 0.01f ? offset / dist : Vector3.up;
                float kbMult = isSelf ? weapon.selfKnockbackMultiplier : 1f;
                Vector3 impulse = kbDir * weapon.knockbackForce * falloff * kbMult;
                // Impulses under 0.01 in length are not sent.
                if (impulse.sqrMagnitude > 0.0001f)
                    pc.ApplyKnockbackRpc(impulse);
            }
        }

        // The effects are broadcast even when nobody was damaged.
        PlayExplosionRpc(point, normal, weaponId);
    }

    [Rpc(SendTo.Everyone)]
    private void PlayExplosionRpc(Vector3 point, Vector3 normal, int weaponId)
    {
        WeaponData weapon = LoadoutWeapon(weaponId);
        if (weapon == null) return;

        RocketProjectile.DespawnOldestRemoteFor(OwnerClientId);

        if (weapon.explosionVfxPrefab != null)
        {
            // Turns the effect's up axis to the surface normal.
            Quaternion rot = Quaternion.FromToRotation(Vector3.up, normal);
            Instantiate(weapon.explosionVfxPrefab, point, rot);
        }

        AudioManager.Instance.PlayWorld3D(weapon.explosionSound, point, SoundCategory.SFX, 1f);
    }

    private Vector3 FireHitscan()
    {
        Transform aimOrigin = aimSource != null ? aimSource : Muzzle;
        Vector3 rayStart = aimOrigin.position;
        Vector3 muzzlePos = Muzzle.position;

        // Aiming down sights uses the weapon's ADS spread instead of its base spread.
        float spread = IsAiming ? currentWeapon.adsSpread : currentWeapon.baseSpread;
        Vector3 direction = ApplySpread(aimOrigin.forward, spread);
        int mask = environmentLayer | targetLayer;

        // The ray leaves the aim origin, while the tracer is drawn from the muzzle.
        int hitCount = Physics.RaycastNonAlloc(rayStart, direction, hitscanBuffer, currentWeapon.range, mask);
        NetworkObject ownNetObj = NetworkObject;

        int bestIndex = -1;
        float bestDistance = float.MaxValue;
        for (int i = 0; i < hitCount; i++)
        {
            RaycastHit h = hitscanBuffer[i];
            if (h.distance >= bestDistance) continue;

            NetworkObject targetNetObj = h.collider.GetComponentInParent<NetworkObject>();
            // The shooter's own colliders are skipped, so the shot cannot hit its own body.
            if (targetNetObj != null && targetNetObj == ownNetObj) continue;
            bestIndex = i;
            bestDistance = h.distance;
        }

        if (bestIndex < 0)
        {
            // A miss ends at full range along the spread direction, measured from the aim origin.
            Vector3 miss = rayStart + direction * currentWeapon.range;
            SpawnLocalTracer(muzzlePos, miss);
            return miss;
        }

        RaycastHit hit = hitscanBuffer[bestIndex];
        Vector3 endPoint = hit.point;
        SpawnLocalTracer(muzzlePos, endPoint);

        // A collider on an environment layer gets a decal and sends no hit to the server, even if
        // it is also on the target layer.
        if (((1 << hit.collider.gameObject.layer) & environmentLayer) != 0)
        {
            if (BulletDecalManager.Instance != null)
                BulletDecalManager.Instance.SpawnDecal(hit.point, hit.normal);
            return endPoint;
        }

        NetworkObject hitNetObj = hit.collider.GetComponentInParent<NetworkObject>();
        // A target-layer collider with no NetworkObject above it ends the shot with no damage.
        if (hitNetObj == null) return endPoint;
        bool headshot = hit.collider.CompareTag("Head");
        // Only the target id, the headshot claim and the point are sent; the server decides
        // whether the hit stands and how much damage it deals.
        ApplyHitRpc(hitNetObj.NetworkObjectId, headshot, hit.point);
        return endPoint;
    }

    private void SpawnLocalTracer(Vector3 start, Vector3 end)
    {
        if (TracerManager.Instance == null) return;
        TracerManager.Instance.SpawnTracer(start, end);
    }

    [Rpc(SendTo.Server)]
    private void ApplyHitRpc(ulong targetNetworkObjectId, bool isHeadshot, Vector3 hitPoint)
    {
        // The server checks against the weapon it believes is held, so the hit is dropped if that
        // weapon is not hitscan.
        WeaponData weapon = GetComponent<WeaponManager>().CurrentWeapon;
        if (weapon == null || weapon.weaponType != WeaponType.Hitscan) return;

        if (!NetworkManager.SpawnManager.SpawnedObjects.TryGetValue(targetNetworkObjectId, out NetworkObject targetNetObj))
            return;

        if (!targetNetObj.TryGetComponent<Health>(out Health health)) return;

        // The server traces the shot again from the shooter's eye through the reported point: the
        // first thing hit within range must be the target, and its head when a headshot is claimed.
        Transform aimOrigin = aimSource != null ? aimSource : Muzzle;
        int hitCount = Physics.RaycastNonAlloc(aimOrigin.position, hitPoint - aimOrigin.position, hitscanBuffer, weapon.range, environmentLayer | targetLayer);
        Collider firstHit = null;
        float firstDistance = float.MaxValue;
        for (int i = 0; i < hitCount; i++)
        {
            RaycastHit h = hitscanBuffer[i];
            // Nearest-hit search again, skipping the shooter's own colliders.
            if (h.distance >= firstDistance || h.collider.GetComponentInParent<NetworkObject>() == NetworkObject) continue;
            firstHit = h.collider;
            firstDistance = h.distance;
        }
        // A rejected hit returns silently: no damage and no confirmation reaches the owner.
        if (firstHit == null || firstHit.GetComponentInParent<NetworkObject>() != targetNetObj || firstHit.CompareTag("Head") != isHeadshot)
            return;

        // Example: damage 25 with a headshot multiplier of 1.5 gives 37.5, which rounds to 38.
        int damage = isHeadshot ? Mathf.RoundToInt(weapon.damage * weapon.headshotMultiplier) : weapon.damage;

        health.TakeDamage(new DamageInfo
        {
            Damage = damage,
            AttackerClientId = OwnerClientId,
            IsHeadshot = isHeadshot
        });

        ConfirmHitRpc(isHeadshot);
    }

    [Rpc(SendTo.Owner)]
    private void ConfirmHitRpc(bool isHeadshot)
    {
        // Falls back to the normal hit sound when the headshot cue is not valid.
        AudioCue cue = isHeadshot && headshotSound.IsValid ? headshotSound : hitSound;
        AudioManager.Instance.PlayLocal2D(cue, SoundCategory.SFX, 1f);
        OnHitConfirmed?.Invoke(isHeadshot);
    }

    [Rpc(SendTo.NotMe)]
    private void PlayFireRemoteRpc(Vector3 origin, Vector3 endPoint, double sentServerTime)
    {
        WeaponData weapon = GetComponent<WeaponManager>().CurrentWeapon;
        if (weapon == null) return;

        AudioManager.Instance.PlayWorld3D(weapon.fireSound, origin, SoundCategory.SFX, 1f);

        switch (weapon.weaponType)
        {
            case WeaponType.Hitscan:
                if (TracerManager.Instance != null)
                    TracerManager.Instance.SpawnTracer(origin, endPoint);
                break;

            case WeaponType.Projectile:
                // A zero-length segment falls back to world forward as the rocket's direction.
                Vector3 dir = (endPoint - origin).sqrMagnitude > 0.0001f ? (endPoint - origin).normalized : Vector3.forward;
                // The server time that has passed since the owner fired, given to SpawnRemote with
                // the rocket's data.
                double latency = NetworkManager.ServerTime.Time - sentServerTime;
                RocketProjectile.SpawnRemote(weapon, origin, dir, OwnerClientId, latency);
                break;
        }
    }

    public void TryReload()
    {
        // Reload requests while already reloading, with no weapon, or with a full magazine do
        // nothing.
        if (isReloading || currentWeapon == null) return;
        if (currentAmmo >= currentWeapon.magSize) return;

        isReloading = true;
        reloadEndTime = Time.time + currentWeapon.reloadTime;
        OnReloadStarted?.Invoke();
        PlayReloadEffectsLocal();
        PlayReloadRemoteRpc();
    }

    private void PlayReloadEffectsLocal()
    {
        AudioManager.Instance.PlayLocal2D(currentWeapon.reloadSound, SoundCategory.SFX, 1f);
    }

    [Rpc(SendTo.NotMe)]
    private void PlayReloadRemoteRpc()
    {
        WeaponData weapon = GetComponent<WeaponManager>().CurrentWeapon;
        if (weapon == null) return;
        AudioManager.Instance.PlayWorld3D(weapon.reloadSound, transform.position, SoundCategory.SFX, 1f);
    }

    private void FinishReload()
    {
        isReloading = false;
        // The magazine is always refilled completely; no reserve ammo is tracked or spent.
        currentAmmo = currentWeapon.magSize;
        OnAmmoChanged?.Invoke(currentAmmo, currentWeapon.magSize);
    }

    private Vector3 ApplySpread(Vector3 forward, float spreadAngle)
    {
        if (spreadAngle <= 0f) return forward;
        // Scaling the unit disc by the tangent and placing it one unit ahead keeps the deviation
        // within spreadAngle. Example: 2° gives a disc of radius about 0.035.
        Vector2 circle = UnityEngine.Random.insideUnitCircle * Mathf.Tan(spreadAngle * Mathf.Deg2Rad);
        return (Quaternion.LookRotation(forward) * new Vector3(circle.x, circle.y, 1f)).normalized;
    }

    private void PlayFireEffectsLocal()
    {
        AudioManager.Instance.PlayLocal2D(currentWeapon.fireSound, SoundCategory.SFX, 1f);
        SpawnMuzzleFlashLocal();
    }

    private void SpawnMuzzleFlashLocal()
    {
        Transform muzzle = Muzzle;
        if (currentWeapon.muzzleFlashPrefab == null || muzzle == null) return;

        // Keeps the flash alive for at least 0.01 seconds even when its configured duration is
        // zero or negative.
        float life = Mathf.Max(currentWeapon.muzzleFlashDuration, 0.01f);
        MuzzleFlashManager.Instance.PlayLocal(currentWeapon.muzzleFlashPrefab, muzzle, life);
    }

    /// <summary>
    /// Subscribed in Awake on every copy. Death drops ADS and cancels any reload or pending
    /// auto-reload without refilling, so the ammo count stays as it was.
    /// </summary>
    private void OnDied()
    {
        ExitADS();
        isReloading = false;
        pendingAutoReload = false;
    }
}
