using UnityEngine;

/// <summary>
/// Persistent singleton showing muzzle flashes on the local view model.
/// </summary>
public class MuzzleFlashManager : MonoBehaviour
{
    public static MuzzleFlashManager Instance { get; private set; }

    private void Awake()
    {
        if (Instance != null) { Destroy(gameObject); return; }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void PlayLocal(GameObject flashPrefab, Transform muzzle, float life)
    {
        GameObject flash = Instantiate(flashPrefab, muzzle);
        Destroy(flash, life);
    }
}
