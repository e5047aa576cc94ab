/*
 * Keeps one manager alive across scene loads, then initializes Unity Services and signs the player
 * in anonymously. IsSignedIn is set only after both awaits finish.
 */
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Core;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public static GameManager Instance { get; private set; }
    public bool IsSignedIn { get; private set; }

    private void Awake()
    {
        // A later copy destroys its own object, so the first instance stays.
        if (Instance != null) { Destroy(gameObject); return; }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private async void Start()
    {
        await InitializeServices();
    }

    private async Task InitializeServices()
    {
        await UnityServices.InitializeAsync();
        await AuthenticationService.Instance.SignInAnonymouslyAsync();
        IsSignedIn = true;
        Debug.Log($"Signed in as {AuthenticationService.Instance.PlayerId}");
    }
}
