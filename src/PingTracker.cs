using System;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;

/// <summary>
/// Persistent singleton that reads the round-trip time to the server once a second while the local
/// client runs, and raises OnPingChanged when it changes.
/// </summary>
public class PingTracker : MonoBehaviour
{
    public static PingTracker Instance { get; private set; }
    public int CurrentPing { get; private set; }

    public event Action<int> OnPingChanged;

    [SerializeField] private float interval = 1f;

    private float timer;

    private void Awake()
    {
        if (Instance != null) { Destroy(gameObject); return; }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void Update()
    {
        NetworkManager network = NetworkManager.Singleton;
        if (network == null || !network.IsClient) return;

        timer -= Time.deltaTime;
        if (timer > 0f) return;
        timer = interval;

        int ping = (int)network.GetComponent<UnityTransport>().GetCurrentRtt(NetworkManager.ServerClientId);
        if (ping == CurrentPing) return;
        CurrentPing = ping;
        OnPingChanged?.Invoke(ping);
    }
}
