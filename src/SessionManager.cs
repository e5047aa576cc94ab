/*
 * Combines relay and lobby calls into host and join flows and reacts to Netcode disconnects.
 * CreateGame makes a relay allocation, stores its join code in a new lobby, then starts the host.
 * JoinGame reads that code from the lobby, joins the relay, then starts the client. Disconnect
 * shuts Netcode down, leaves the lobby, raises OnDisconnected and loads the main menu.
 */
using System.Linq;
using System.Threading.Tasks;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
public class SessionManager : MonoBehaviour
{
    public static SessionManager Instance { get; private set; }
    public string LobbyCode => LobbyManager.Instance?.CurrentLobby?.LobbyCode;

    public event System.Action OnGameStarted;
    public event System.Action OnDisconnected;

    [SerializeField] private int maxPlayers = 8;

    private void Awake()
    {
        if (Instance != null) { Destroy(gameObject); return; }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void OnEnable()
    {
        // Reads NetworkManager.Singleton without a null check, so a NetworkManager must exist
        // before this object is enabled.
        NetworkManager.Singleton.OnClientDisconnectCallback += OnClientDisconnect;
    }

    private void OnDisable()
    {
        if (NetworkManager.Singleton != null)
            NetworkManager.Singleton.OnClientDisconnectCallback -= OnClientDisconnect;
    }

    public async Task CreateGame()
    {
        string relayCode = await RelayManager.CreateRelay(maxPlayers);
        await LobbyManager.Instance.CreateLobby("Game Lobby", maxPlayers, relayCode);

        // StartHost comes after CreateRelay has set the relay data on the transport, so the host
        // is reached through the relay.
        NetworkManager.Singleton.StartHost();
        Debug.Log("Host started");
    }

    public async Task JoinGame(string lobbyCode)
    {
        string relayCode = await LobbyManager.Instance.JoinLobbyByCode(lobbyCode);
        await RelayManager.JoinRelay(relayCode);

        NetworkManager.Singleton.StartClient();
        Debug.Log("Client started");
    }

    public void StartGame()
    {
        // Non-host callers return without loading the scene or raising OnGameStarted.
        if (!NetworkManager.Singleton.IsHost) return;
        NetworkManager.Singleton.SceneManager.LoadScene("Game", LoadSceneMode.Single);
        OnGameStarted?.Invoke();
    }

    public async void Disconnect()
    {
        NetworkManager.Singleton.Shutdown();

        await LobbyManager.Instance.LeaveLobby();

        OnDisconnected?.Invoke();
        SceneManager.LoadScene("MainMenu");
    }

    private void OnClientDisconnect(ulong clientId)
    {
        // Only the local client's own disconnect raises OnDisconnected; other clients leaving are
        // ignored here.
        if (clientId == NetworkManager.Singleton.LocalClientId)
        {
            Debug.Log("Disconnected from server");
            OnDisconnected?.Invoke();
        }
    }
}
