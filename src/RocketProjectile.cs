using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

// Each instance picks its own role at runtime:
//  - shooter local copy: real velocity + collider, reports the explosion
//    through its WeaponController and destroys itself on impact.
//  - remote copy: a kinematic clone driven by velocity math computed from
//    the shot's origin + direction + elapsed time, so no per-frame position
//    replication is needed. Its collider is disabled.
[RequireComponent(typeof(Rigidbody))]
public class RocketProjectile : MonoBehaviour
{
    [SerializeField] private Rigidbody rb;
    [SerializeField] private Collider col;

    private bool isOwnerInstance;
    private WeaponController owningController;
    private WeaponData weapon;
    private float despawnAt;
    // Remote clones only: the rigidbody is kinematic, so the arc is
    // advanced by hand.
    private Vector3 remoteVelocity;
    // Shooter-side only: guards against Explode firing from more than one
    // collider contact.
    private bool exploded;
    // All remote projectiles, grouped by who fired them.
    private static readonly Dictionary<ulong, List<RocketProjectile>> remoteRockets = new();
    private ulong shooterClientId;
    private bool registeredRemote;

    private void Reset()
    {
        rb = GetComponent<Rigidbody>();
        col = GetComponent<Collider>();
    }

    private void Awake()
    {
        if (rb == null)
        {
            rb = GetComponent<Rigidbody>();
        }

        if (col == null)
        {
            col = GetComponent<Collider>();
        }
    }

    public void InitOwner(WeaponController controller, WeaponData data, Vector3 origin, Vector3 direction)
    {
        isOwnerInstance = true;
        owningController = controller;
        weapon = data;
        despawnAt = Time.time + data.projectileLifetime;

        transform.SetPositionAndRotation(origin, Quaternion.LookRotation(direction));
        rb.isKinematic = false;
        rb.useGravity = false;
        rb.linearVelocity = direction * data.projectileSpeed;

        if (col != null)
        {
            // The search includes inactive children, so shooter colliders that turn on later are
            // also ignored.
            var shooterColliders = controller.GetComponentsInChildren<Collider>(true);
            foreach (var shooterCollider in shooterColliders)
            {
                if (shooterCollider != null)
                {
                    Physics.IgnoreCollision(col, shooterCollider, true);
                }
            }
        }
    }

    // Builds a local remote copy from the weapon's projectile prefab,
    // advanced by the time already elapsed since the shot.
    public static RocketProjectile SpawnRemote(WeaponData data, Vector3 origin, Vector3 direction, ulong shooterClientId, double elapsedSeconds)
    {
        if (data.projectilePrefab == null)
        {
            return null;
        }

        // Negative elapsed time is clamped to zero so the clone never starts behind the muzzle.
        // For example, speed 40 and elapsed 0.25 place it 10 units along the direction.
        float elapsed = Mathf.Max(0f, (float)elapsedSeconds);
        Vector3 position = origin + direction * data.projectileSpeed * elapsed;
        if (data.projectileGravityScale > 0f)
        {
            // Closed-form ballistic drop is half times g times scale times t squared. With scale 1
            // and t 0.5, the rocket sits about 1.23 units below the straight line.
            position += Physics.gravity * data.projectileGravityScale * 0.5f * elapsed * elapsed;
        }

        Vector3 velocity = direction * data.projectileSpeed;
        if (data.projectileGravityScale > 0f)
        {
            velocity += Physics.gravity * data.projectileGravityScale * elapsed;
        }

        // LookRotation needs a non-zero vector, so a near-zero velocity falls back to the firing
        // direction.
        Quaternion rotation = velocity.sqrMagnitude > 0.0001f
            ? Quaternion.LookRotation(velocity)
            : Quaternion.LookRotation(direction);

        var projectileObject = Instantiate(data.projectilePrefab, position, rotation);
        var projectile = projectileObject.GetComponent<RocketProjectile>();
        if (projectile != null)
        {
            projectile.InitRemote(data, velocity, shooterClientId, elapsed);
            if (!remoteRockets.TryGetValue(shooterClientId, out var list))
            {
                list = new List<RocketProjectile>();
                remoteRockets[shooterClientId] = list;
            }

            list.Add(projectile);
            projectile.registeredRemote = true;
        }
        return projectile;
    }

    private void InitRemote(WeaponData data, Vector3 spawnVelocity, ulong shooterClientId, float elapsed)
    {
        isOwnerInstance = false;
        weapon = data;
        // Only the remaining lifetime is granted, with a floor of 0.05 s so a late spawn still
        // shows briefly. Lifetime 3 and elapsed 3.2 give 0.05.
        despawnAt = Time.time + Mathf.Max(0.05f, data.projectileLifetime - elapsed);
        remoteVelocity = spawnVelocity;
        this.shooterClientId = shooterClientId;

        if (rb != null)
        {
            rb.isKinematic = true;
        }

        if (col != null)
        {
            col.enabled = false;
        }
    }

    public static void DespawnOldestRemoteFor(ulong shooterClientId)
    {
        if (!remoteRockets.TryGetValue(shooterClientId, out var list))
        {
            return;
        }

        // Entries that Unity already destroyed are dropped, and the loop continues until one live
        // rocket is destroyed. At most one rocket is destroyed per call.
        while (list.Count > 0)
        {
            var oldest = list[0];
            list.RemoveAt(0);
            if (oldest != null)
            {
                oldest.registeredRemote = false;
                Destroy(oldest.gameObject);
                return;
            }
        }
    }

    private void OnDestroy()
    {
        // Only clones added by SpawnRemote are in the dictionary.
        if (!registeredRemote)
        {
            return;
        }
        if (remoteRockets.TryGetValue(shooterClientId, out var list))
        {
            list.Remove(this);
        }
    }

    private void Update()
    {
        if (!isOwnerInstance)
        {
            // Position moves before velocity is updated. The frame-stepped arc therefore drifts
            // slightly from the closed-form spawn position.
            transform.position += remoteVelocity * Time.deltaTime;
            if (weapon != null && weapon.projectileGravityScale > 0f)
            {
                remoteVelocity += Physics.gravity * weapon.projectileGravityScale * Time.deltaTime;
                transform.rotation = Quaternion.LookRotation(remoteVelocity);
            }
        }
        else if (weapon != null && weapon.projectileGravityScale > 0f && rb != null && !rb.isKinematic)
        {
            // Built-in gravity is off, so scaled gravity is applied here, by the frame's time as the
            // remote copy does. A scale of 0 flies straight.
            rb.linearVelocity += Physics.gravity * weapon.projectileGravityScale * Time.deltaTime;
            if (rb.linearVelocity.sqrMagnitude > 0.01f)
            {
                transform.rotation = Quaternion.LookRotation(rb.linearVelocity);
            }
        }

        if (Time.time >= despawnAt)
        {
            Destroy(gameObject);
        }
    }

    // Shooter-side strike detection only.
    private void OnCollisionEnter(Collision collision)
    {
        if (!isOwnerInstance || exploded)
        {
            return;
        }

        var hitNetObject = collision.collider.GetComponentInParent<NetworkObject>();
        if (hitNetObject != null && owningController != null && hitNetObject == owningController.NetworkObject)
        {
            // Shouldn't normally happen (colliders are ignored above);
            // contacts with the shooter are ignored.
            return;
        }

        // This is set before reporting, so a second contact in the same step cannot raise another
        // explosion.
        exploded = true;

        // A hit counts as a player hit only when it has a NetworkObject and the collider's layer
        // is in TargetLayer. Otherwise the id sent is 0.
        bool hitPlayer = hitNetObject != null
                         && ((1 << collision.collider.gameObject.layer) & owningController.TargetLayer.value) != 0;
        ulong hitNetId = hitPlayer ? hitNetObject.NetworkObjectId : 0UL;

        // With no contact points, the reverse of the flight direction serves as the normal.
        Vector3 normal = collision.contactCount > 0
            ? collision.GetContact(0).normal
            : -transform.forward;

        owningController.RaiseExplosion(transform.position, normal, hitNetId, hitPlayer, weapon.weaponId);
        Destroy(gameObject);
    }
}
