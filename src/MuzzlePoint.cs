using UnityEngine;

/// <summary>
/// Marks the muzzle of a view model; WeaponManager fires from it when the model is equipped.
/// </summary>
public class MuzzlePoint : MonoBehaviour
{
}
