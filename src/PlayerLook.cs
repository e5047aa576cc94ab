using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Turns the owner's player with the mouse (yaw on the body, pitch on the camera pivot) and moves
/// both cameras' fields of view while aiming.
/// </summary>
public class PlayerLook : NetworkBehaviour
{
    [SerializeField] private InputReader inputReader;
    [SerializeField] private Transform cameraPivot;
    [SerializeField] private Camera worldCamera;
    [SerializeField] private Camera viewmodelCamera;
    [SerializeField] private float maxPitch = 89f;

    private float yaw;
    private float pitch;
    private float defaultFOV;
    private float defaultViewmodelFOV;
    private float targetFOV;
    private float targetViewmodelFOV;
    private float fovSpeed = 8f;
    private float sensitivityMultiplier = 1f;

    private void Awake()
    {
        defaultFOV = targetFOV = worldCamera.fieldOfView;
        defaultViewmodelFOV = targetViewmodelFOV = viewmodelCamera.fieldOfView;
    }

    public override void OnNetworkSpawn()
    {
        if (IsOwner) return;

        // A remote copy must not render over the local player's view.
        worldCamera.enabled = false;
        viewmodelCamera.enabled = false;
        enabled = false;
    }

    private void Update()
    {
        Vector2 look = inputReader.LookInput * (Settings.MouseSensitivity * sensitivityMultiplier);
        yaw += look.x;
        pitch = Mathf.Clamp(pitch - look.y, -maxPitch, maxPitch);
        transform.localRotation = Quaternion.Euler(0f, yaw, 0f);
        cameraPivot.localRotation = Quaternion.Euler(pitch, 0f, 0f);

        worldCamera.fieldOfView = Mathf.Lerp(worldCamera.fieldOfView, targetFOV, fovSpeed * Time.deltaTime);
        viewmodelCamera.fieldOfView = Mathf.Lerp(viewmodelCamera.fieldOfView, targetViewmodelFOV, fovSpeed * Time.deltaTime);
    }

    /// <summary>
    /// Leaving aim returns both cameras to their starting fields of view and the look to full
    /// sensitivity; the FOV and multiplier arguments are then not used.
    /// </summary>
    public void SetADS(bool aiming, float zoomFOV, float viewmodelFOV, float speed, float sensitivityMultiplier)
    {
        targetFOV = aiming ? zoomFOV : defaultFOV;
        targetViewmodelFOV = aiming ? viewmodelFOV : defaultViewmodelFOV;
        fovSpeed = speed;
        this.sensitivityMultiplier = aiming ? sensitivityMultiplier : 1f;
    }
}
