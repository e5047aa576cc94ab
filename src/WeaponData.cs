/*
 * Holds one weapon's tunable settings as an asset created from the Weapons menu. The weapon and
 * view-model scripts read these settings. The fields cover damage and fire mode, aiming,
 * projectiles and explosions, audio and effects, and view-model bob, sway, recoil and the reload
 * dip.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewWeapon", menuName = "Weapons/Weapon Data")]
public class WeaponData : ScriptableObject
{
    public string      weaponName;
    public int         weaponId;
    public int         damage;
    public WeaponType  weaponType;
    public FireMode    fireMode;
    public bool        disableADS;

    public Sprite      scopeOverlay;

    public Vector3     adsLocalPosition;
    public Vector3     adsLocalEuler;
    public float       viewmodelAdsFOV;

    public GameObject  projectilePrefab;
    public float       projectileGravityScale;
    public GameObject  explosionVfxPrefab;
    public AudioCue    explosionSound;

    public GameObject  viewModelPrefab;
    public AudioCue    fireSound;
    public AudioCue    reloadSound;
    public GameObject  muzzleFlashPrefab;
    /// <summary>
    /// Converts shots per second to seconds between shots: the default 8 gives 1 / 8 = 0.125 s.
    /// </summary>
    public float FireInterval => 1f / fireRate;
    public float headshotMultiplier = 2f;
    public float fireRate = 8f;
    public float range = 200f;
    public float baseSpread = 3f;
    public float adsSpread = 0.5f;
    public float recoilVertical = 1f;
    public float recoilHorizontal = 0.5f;
    public float recoilRecoverySpeed = 5f;
    public int magSize = 30;
    public float reloadTime = 1.5f;
    public float adsZoomFOV = 60f;
    public float adsSpeed = 8f;
    [Range(0.1f, 1f)] public float adsSensitivityMultiplier = 0.5f;
    public float projectileSpeed    = 50f;
    public float projectileLifetime = 4f;
    public float explosionRadius = 5f;
    public int splashDamage  = 80;
    /// <summary>
    /// The default curve maps 0 to 1 and 1 to 0 linearly, so an input of 0.5 yields 0.5.
    /// </summary>
    public AnimationCurve splashFalloff = AnimationCurve.Linear(0f, 1f, 1f, 0f);
    public float knockbackForce = 18f;
    public float selfKnockbackMultiplier = 1f;
    public float bobAmount = 0.05f;
    public float bobSpeed = 10f;
    public float bobSettleSpeed = 8f;
    public float swayAmount = 2f;
    public float swaySmoothing = 8f;
    public float recoilKickBack = 0.05f;
    public float recoilKickUp = 1.5f;
    public float recoilSnapSpeed = 15f;
    public float recoilReturnSpeed = 8f;
    /// <summary>
    /// WeaponMotion uses this as the recoil scale when fully aimed, blending to 1 at hip, so 0.2
    /// keeps a fifth of the kick while aiming.
    /// </summary>
    [Range(0f, 1f)] public float recoilAdsScale = 0.2f;
    /// <summary>
    /// WeaponMotion scales both reload values by a sine of reload progress, so they apply in full
    /// only at the midpoint of the reload.
    /// </summary>
    public Vector3 reloadDropOffset = new Vector3(0f, -0.15f, 0f);
    public Vector3 reloadDropEuler = new Vector3(20f, 0f, 0f);
    public float muzzleFlashDuration = 0.3f;
}
