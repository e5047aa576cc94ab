/*
 * Runs the main menu's two views: a main view for creating or joining a game by code, and a lobby
 * view that shows the code, the player list and host-only controls. Button handlers call
 * SessionManager, and the player list is redrawn whenever LobbyManager raises OnLobbyUpdated.
 */
using Unity.Services.Lobbies.Models;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MainMenuUI : MonoBehaviour
{
    [Header("Main View")]
    [SerializeField] private GameObject mainView;
    [SerializeField] private Button createGameButton;
    [SerializeField] private Button joinGameButton;
    [SerializeField] private TMP_InputField joinCodeInput;

    [Header("Lobby View")]
    [SerializeField] private GameObject lobbyView;
    [SerializeField] private TextMeshProUGUI lobbyCodeText;
    [SerializeField] private Button copyCodeButton;
    [SerializeField] private TextMeshProUGUI playerListText;
    [SerializeField] private Button startGameButton;
    [SerializeField] private Button leaveLobbyButton;

    [SerializeField] private TextMeshProUGUI statusText;

    private void Start()
    {
        SetStatus("");
        ShowMainView();

        createGameButton.onClick.AddListener(OnCreateGame);
        joinGameButton.onClick.AddListener(OnJoinGame);
        startGameButton.onClick.AddListener(OnStartGame);
        leaveLobbyButton.onClick.AddListener(OnLeaveLobby);
        copyCodeButton.onClick.AddListener(OnCopyCode);

        // The player list text is filled only by this event, so it stays empty until the lobby
        // reports an update.
        LobbyManager.Instance.OnLobbyUpdated += UpdatePlayerList;
    }

    private void OnDestroy()
    {
        if (LobbyManager.Instance != null)
        {
            LobbyManager.Instance.OnLobbyUpdated -= UpdatePlayerList;
        }
    }

    private void ShowMainView()
    {
        mainView.SetActive(true);
        lobbyView.SetActive(false);
    }

    private void ShowLobbyView()
    {
        mainView.SetActive(false);
        lobbyView.SetActive(true);
    }

    private async void OnCreateGame()
    {
        SetStatus("Creating game...");
        // Both buttons stay disabled while the request is pending, so a second create or join
        // cannot start. On success they stay disabled behind the hidden main view until
        // OnLeaveLobby re-enables them. A failure re-enables them here.
        createGameButton.interactable = false;
        joinGameButton.interactable = false;
        try
        {
            await SessionManager.Instance.CreateGame();
            lobbyCodeText.text = "Code: " + SessionManager.Instance.LobbyCode;
            // Only the creator of the game sees the start button. The join path hides it.
            startGameButton.gameObject.SetActive(true);
            SetStatus("");
            ShowLobbyView();
        }
        catch (System.Exception e)
        {
            SetStatus("Failed: " + e.Message);
            createGameButton.interactable = true;
            joinGameButton.interactable = true;
        }
    }

    private async void OnJoinGame()
    {
        // The code is trimmed, and empty input returns before any button is disabled or any
        // request is made.
        string code = joinCodeInput.text.Trim();
        if (string.IsNullOrEmpty(code))
        {
            SetStatus("Enter a lobby code");
            return;
        }
        SetStatus("Joining...");
        createGameButton.interactable = false;
        joinGameButton.interactable = false;
        try
        {
            await SessionManager.Instance.JoinGame(code);
            // The lobby view shows the code as the player typed it (trimmed), rather than asking
            // the session for it.
            lobbyCodeText.text = "Code: " + code;
            startGameButton.gameObject.SetActive(false);
            SetStatus("");
            ShowLobbyView();
        }
        catch (System.Exception e)
        {
            SetStatus("Failed: " + e.Message);
            createGameButton.interactable = true;
            joinGameButton.interactable = true;
        }
    }

    private void OnStartGame()
    {
        SessionManager.Instance.StartGame();
    }

    private void OnLeaveLobby()
    {
        // Leaving resets the menu to its starting state: main view shown, both buttons usable and
        // the status cleared.
        SessionManager.Instance.Disconnect();
        ShowMainView();
        createGameButton.interactable = true;
        joinGameButton.interactable = true;
        SetStatus("");
    }

    private void UpdatePlayerList(Lobby lobby)
    {
        if (lobby == null) return;

        string text = "";
        // Players are numbered by list position, and the host is tagged by matching Id to HostId.
        // For example, three players with the host second gives "Player 1", "Player 2 (Host)",
        // "Player 3", one per line.
        for (int i = 0; i < lobby.Players.Count; i++)
        {
            string tag = lobby.Players[i].Id == lobby.HostId ? " (Host)" : "";
            text += $"Player {i + 1}{tag}\n";
        }
        playerListText.text = text;
    }

    private void SetStatus(string message)
    {
        if (statusText != null)
        {
            statusText.text = message;
        }
    }

    private void OnCopyCode()
    {
        // Copying is skipped while there is no lobby code, so the clipboard is left unchanged.
        if (!string.IsNullOrEmpty(SessionManager.Instance.LobbyCode))
        {
            GUIUtility.systemCopyBuffer = SessionManager.Instance.LobbyCode;
        }
    }
}
