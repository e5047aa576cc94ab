/*
 * Owns a player's weapon loadout and keeps the equipped view model in step with a networked weapon
 * index that only the owner writes. Every instance listens for index changes and saves the
 * outgoing weapon's ammo in a per-slot array. It then replaces the view model and passes the
 * weapon data, muzzle transform and saved ammo to WeaponController. The owner also cycles weapons
 * on the input reader's next action and hides the view model while aiming with a scoped weapon.
 */
using Unity.Netcode;
using UnityEngine;

public class WeaponManager : NetworkBehaviour
{
    [SerializeField] private InputReader  inputReader;
    [SerializeField] private WeaponData[] weaponLoadout;
    [SerializeField] private Transform    viewModelParent;

    /// <summary>
    /// Owner write permission means only the owning client changes the index; the change replicates
    /// and fires OnValueChanged on every peer.
    /// </summary>
    public NetworkVariable<int> CurrentWeaponIndex = new NetworkVariable<int>(
        0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner
    );

    /// <summary>
    /// Returns null rather than throwing when the loadout is missing or the index is out of range.
    /// </summary>
    public WeaponData CurrentWeapon =>
        weaponLoadout == null || CurrentWeaponIndex.Value < 0 || CurrentWeaponIndex.Value >= weaponLoadout.Length
            ? null
            : weaponLoadout[CurrentWeaponIndex.Value];

    public WeaponData[] Loadout => weaponLoadout;
    public Transform    ViewModelParent => viewModelParent;

    private WeaponController weaponController;
    private GameObject currentViewModel;
    private int currentEquippedIndex = -1;
    private int[] ammoPerSlot;


    public override void OnNetworkSpawn()
    {
        weaponController = GetComponent<WeaponController>();
        if (weaponLoadout != null)
        {
            ammoPerSlot = new int[weaponLoadout.Length];
            for (int i = 0; i < ammoPerSlot.Length; i++)
            {
                // -1 marks a slot with no saved ammo yet; EquipWeapon passes that value to the
                // controller unchanged.
                ammoPerSlot[i] = -1;
            }
        }
        CurrentWeaponIndex.OnValueChanged += OnWeaponIndexChanged;
        // Equips the spawn-time index directly, since OnValueChanged reports only later changes.
        EquipWeapon(CurrentWeaponIndex.Value);

        if (!IsOwner) return;

        weaponController.OnADSChanged += OnADSChanged;
        inputReader.OnNextPressed += OnNextPressed;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        CurrentWeaponIndex.OnValueChanged -= OnWeaponIndexChanged;
        if (weaponController != null)
            weaponController.OnADSChanged -= OnADSChanged;
        if (inputReader != null)
            inputReader.OnNextPressed -= OnNextPressed;
    }

    public override void OnNetworkDespawn()
    {
        CurrentWeaponIndex.OnValueChanged -= OnWeaponIndexChanged;

        if (weaponController != null)
            weaponController.OnADSChanged -= OnADSChanged;

        inputReader.OnNextPressed -= OnNextPressed;
    }

    private void OnNextPressed()
    {
        SwitchNext();
    }

    public void SwitchNext()
    {
        // Wraps around: with three weapons, index 2 becomes (2 + 1) % 3 = 0.
        CurrentWeaponIndex.Value = (CurrentWeaponIndex.Value + 1) % weaponLoadout.Length;
    }

    private void OnWeaponIndexChanged(int oldVal, int newVal)
    {
        // Saves the outgoing slot's ammo before the controller gets the new weapon, so switching
        // back can restore it.
        if (ammoPerSlot != null && currentEquippedIndex >= 0 && currentEquippedIndex < ammoPerSlot.Length && weaponController != null)
        {
            ammoPerSlot[currentEquippedIndex] = weaponController.CurrentAmmo;
        }
        EquipWeapon(newVal);
    }

    private void OnADSChanged(bool aiming)
    {
        WeaponData weapon = CurrentWeapon;
        if (currentViewModel != null && weapon != null && weapon.scopeOverlay != null)
        {
            // Only weapons with a scope overlay hide the view model, and it shows again when
            // aiming ends.
            currentViewModel.SetActive(!aiming);
        }
    }

    private void EquipWeapon(int index)
    {
        // The old view model is destroyed even when the new index is invalid, which leaves no view
        // model shown.
        if (currentViewModel != null)
        {
            Destroy(currentViewModel);
        }

        if (weaponLoadout == null || index < 0 || index >= weaponLoadout.Length)
        {
            return;
        }

        WeaponData data = weaponLoadout[index];
        Transform resolvedMuzzle = null;

        if (data.viewModelPrefab != null && viewModelParent != null)
        {
            currentViewModel = Instantiate(data.viewModelPrefab, viewModelParent);
            MuzzlePoint muzzleComp = currentViewModel.GetComponentInChildren<MuzzlePoint>(true);
            if (muzzleComp != null)
                resolvedMuzzle = muzzleComp.transform;

            if (IsOwner)
            {
                // Only the owner's copy moves to the Viewmodel layer; if that layer is undefined,
                // NameToLayer returns -1 and layers stay unchanged.
                int viewmodelLayer = LayerMask.NameToLayer("Viewmodel");
                if (viewmodelLayer >= 0)
                    SetLayerRecursive(currentViewModel.transform, viewmodelLayer);
            }
        }


        // A missing slot array also yields -1.
        int slotAmmo = (ammoPerSlot != null && index < ammoPerSlot.Length) ? ammoPerSlot[index] : -1;

        if (weaponController != null)
            weaponController.OnWeaponEquipped(data, resolvedMuzzle, slotAmmo);

        // Recorded last so the next index change knows which slot's ammo to save.
        currentEquippedIndex = index;
    }

    private static void SetLayerRecursive(Transform root, int layer)
    {
        root.gameObject.layer = layer;
        for (int i = 0; i < root.childCount; i++)
            SetLayerRecursive(root.GetChild(i), layer);
    }
}
