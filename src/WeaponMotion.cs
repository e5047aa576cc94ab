/*
 * Animates the owner's weapon view model each frame by writing the local position and rotation of
 * the view-model parent. It listens to WeaponController events for weapon switches, shots, aiming
 * and reload starts. LateUpdate blends movement bob, look sway, recoil and a reload dip, then
 * mixes a hip pose with the weapon's aim pose. Non-owners disable the component at spawn, so only
 * the local player's view model moves.
 */
using Unity.Netcode;
using UnityEngine;

public class WeaponMotion : NetworkBehaviour
{
    [SerializeField] private InputReader inputReader;

    private WeaponManager     weaponManager;
    private WeaponController  weaponController;
    private PlayerController  playerController;
    private Transform         viewModelParent;
    private WeaponData        currentWeapon;

    private float   bobTimer;
    private Vector3 smoothedBobOffset;
    /// <summary>
    /// 1 at hip and 0 fully aimed; it scales bob, sway and recoil and blends between the hip and
    /// aim poses.
    /// </summary>
    private float   adsFactor = 1f;

    private Vector2 currentSway;

    /// <summary>
    /// Shots raise the targets, and the targets decay toward zero. The current values chase the
    /// targets, giving a quick kick and a slower return.
    /// </summary>
    private float recoilPositionTarget;
    private float recoilRotationTarget;
    private float recoilPositionCurrent;
    private float recoilRotationCurrent;

    private bool  isAiming;
    private bool  reloading;
    private float reloadStartTime;
    private float reloadDuration;

    private void Awake()
    {
        weaponManager    = GetComponent<WeaponManager>();
        weaponController = GetComponent<WeaponController>();
        playerController = GetComponent<PlayerController>();
    }

    public override void OnNetworkSpawn()
    {
        if (!IsOwner)
        {
            enabled = false;
            return;
        }

        viewModelParent = weaponManager.ViewModelParent;

        weaponController.OnWeaponChanged  += OnWeaponChanged;
        weaponController.OnFired          += OnFired;
        weaponController.OnADSChanged     += OnADSChanged;
        weaponController.OnReloadStarted  += OnReloadStarted;

        // Takes the weapon already equipped at spawn, so LateUpdate has data before any switch
        // event.
        if (weaponManager.CurrentWeapon != null)
            currentWeapon = weaponManager.CurrentWeapon;
    }

    public override void OnNetworkDespawn()
    {
        if (weaponController != null)
        {
            weaponController.OnWeaponChanged  -= OnWeaponChanged;
            weaponController.OnFired          -= OnFired;
            weaponController.OnADSChanged     -= OnADSChanged;
            weaponController.OnReloadStarted  -= OnReloadStarted;
        }
    }

    private void OnWeaponChanged(WeaponData data)
    {
        currentWeapon = data;
        // Resetting all motion state keeps bob, sway, recoil and a reload dip from carrying over
        // to the new weapon.
        bobTimer = 0f;
        smoothedBobOffset = Vector3.zero;
        recoilPositionTarget = 0f;
        recoilRotationTarget = 0f;
        recoilPositionCurrent = 0f;
        recoilRotationCurrent = 0f;
        currentSway = Vector2.zero;
        reloading = false;
    }

    private void OnFired()
    {
        if (currentWeapon == null) return;
        // Shots stack: two quick shots with recoilKickUp 1.5 raise the rotation target to about 3
        // before decay pulls it down.
        recoilPositionTarget += currentWeapon.recoilKickBack;
        recoilRotationTarget += currentWeapon.recoilKickUp;
    }

    private void OnADSChanged(bool aiming)
    {
        isAiming = aiming;
    }

    private void OnReloadStarted()
    {
        if (currentWeapon == null) return;
        reloading       = true;
        reloadStartTime = Time.time;
        reloadDuration  = currentWeapon.reloadTime;
    }

    private void LateUpdate()
    {
        if (viewModelParent == null || currentWeapon == null) return;

        float dt = Time.deltaTime;

        float targetFactor = isAiming ? 0f : 1f;
        // Easing by 10 * dt moves about a sixth of the remaining way each frame at 60 fps (10 / 60
        // ≈ 0.17).
        adsFactor = Mathf.Lerp(adsFactor, targetFactor, 10f * dt);

        Vector3 bobOffset = Vector3.zero;
        if (playerController.IsMoving)
        {
            // Bob phase advances with input magnitude, so half input gives half bob speed. When
            // not moving, the timer holds and the smoothed offset eases back to zero.
            bobTimer += currentWeapon.bobSpeed * dt * playerController.MoveInputMagnitude;
            bobOffset.y = Mathf.Sin(bobTimer) * currentWeapon.bobAmount;
            // Horizontal bob runs at half the vertical frequency and half the amplitude, tracing a
            // 1:2 Lissajous path.
            bobOffset.x = Mathf.Cos(bobTimer * 0.5f) * currentWeapon.bobAmount * 0.5f;
        }
        smoothedBobOffset = Vector3.Lerp(smoothedBobOffset, bobOffset,
                                         currentWeapon.bobSettleSpeed * dt);
        Vector3 motionOffset = smoothedBobOffset * adsFactor;

        // Sway opposes look input, so looking right gives a negative x sway target.
        Vector2 targetSway = new Vector2(
            -inputReader.LookInput.x * currentWeapon.swayAmount,
            -inputReader.LookInput.y * currentWeapon.swayAmount
        );
        currentSway = Vector2.Lerp(currentSway, targetSway,
                                   currentWeapon.swaySmoothing * dt);

        // Both sway angles are scaled by adsFactor, so sway fades out as aiming completes.
        Quaternion swayRotation = Quaternion.Euler(
            -currentSway.y * adsFactor,
             currentSway.x * adsFactor,
            0f
        );

        // Current values chase the targets at snap speed while the targets decay at return speed.
        // With recoilSnapSpeed 15 at 60 fps, each lerp closes a quarter of the gap per frame.
        recoilPositionCurrent = Mathf.Lerp(recoilPositionCurrent, recoilPositionTarget,
            currentWeapon.recoilSnapSpeed * dt);
        recoilRotationCurrent = Mathf.Lerp(recoilRotationCurrent, recoilRotationTarget,
            currentWeapon.recoilSnapSpeed * dt);

        recoilPositionTarget = Mathf.Lerp(recoilPositionTarget, 0f,
            currentWeapon.recoilReturnSpeed * dt);
        recoilRotationTarget = Mathf.Lerp(recoilRotationTarget, 0f,
            currentWeapon.recoilReturnSpeed * dt);

        // At hip adsFactor 1 gives a scale of 1; fully aimed gives recoilAdsScale, so 0.2 leaves a
        // fifth of the kick.
        float recoilScale = Mathf.Lerp(currentWeapon.recoilAdsScale, 1f, adsFactor);
        // Kick-back moves the view model along negative z, and kick-up pitches it with a negative
        // x rotation.
        Vector3    recoilPosOffset     = new Vector3(0f, 0f, -recoilPositionCurrent * recoilScale);
        Quaternion recoilRotationOffset = Quaternion.Euler(-recoilRotationCurrent * recoilScale, 0f, 0f);

        Vector3    reloadOffset   = Vector3.zero;
        Quaternion reloadRotation = Quaternion.identity;


        if (reloading)
        {
            // progress runs from 0 to 1; a zero reload time ends the animation immediately.
            float progress = reloadDuration > 0f
                ? (Time.time - reloadStartTime) / reloadDuration
                : 1f;

            if (progress >= 1f)
            {
                reloading = false;
            }
            else
            {

                // Sine of pi times progress rises to 1 at the midpoint and back to 0, e.g. 0.5
                // progress gives the full drop.
                float t = Mathf.Sin(Mathf.PI * progress);
                reloadOffset   = currentWeapon.reloadDropOffset * t;
                reloadRotation = Quaternion.Euler(currentWeapon.reloadDropEuler * t);
            }
        }

        Vector3    hipPosition = motionOffset + recoilPosOffset;
        Quaternion hipRotation = swayRotation * recoilRotationOffset;

        // The aim pose drops bob and sway entirely but keeps recoil.
        Vector3    adsPosition = currentWeapon.adsLocalPosition + recoilPosOffset;
        Quaternion adsRotation = Quaternion.Euler(currentWeapon.adsLocalEuler) * recoilRotationOffset;


        // The aim and hip poses are blended by adsFactor, then the reload dip is added on top, so
        // it shows in both poses.
        viewModelParent.localPosition = Vector3.Lerp(adsPosition, hipPosition, adsFactor)
                                      + reloadOffset;
        viewModelParent.localRotation = Quaternion.Slerp(adsRotation, hipRotation, adsFactor)
                                      * reloadRotation;
    }
}
