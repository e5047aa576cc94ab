/*
 * Tracks the one lobby the local player is in, creating or joining it through the Lobby service
 * and passing the relay join code through lobby data. While a lobby is held, Update counts down
 * two timers each frame. The host sends a heartbeat every 15 seconds, and every member polls the
 * lobby every 2 seconds, with each poll refreshing CurrentLobby and raising OnLobbyUpdated.
 * LeaveLobby deletes the lobby when the host calls it and otherwise removes only the local player.
 * It then clears CurrentLobby, which stops both timers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using UnityEngine;

public class LobbyManager : MonoBehaviour
{
    public static LobbyManager Instance { get; private set; }
    public  Lobby CurrentLobby { get; private set; }
    /// <summary>
    /// False when no lobby is held; otherwise true only when the lobby's host id matches the local
    /// player id.
    /// </summary>
    public  bool  IsHost => CurrentLobby != null &&
                            CurrentLobby.HostId == AuthenticationService.Instance.PlayerId;

    private float heartbeatTimer;
    private float pollTimer;

    private const float HeartbeatInterval = 15f;
    private const float PollInterval      = 2f;

    public event Action<Lobby> OnLobbyUpdated;

    private void Awake()
    {
        if (Instance != null) { Destroy(gameObject); return; }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void Update()
    {
        if (CurrentLobby == null) return;

        if (IsHost)
        {
            // Timers reset to the full interval rather than carrying the overshoot, so a 15 s
            // heartbeat fires after at least 15 s of frames.
            heartbeatTimer -= Time.deltaTime;
            if (heartbeatTimer <= 0)
            {
                heartbeatTimer = HeartbeatInterval;
                // SendHeartbeat and PollLobby are async void and not awaited, so Update keeps
                // running while their requests are out.
                SendHeartbeat();
            }
        }

        pollTimer -= Time.deltaTime;
        if (pollTimer <= 0)
        {
            pollTimer = PollInterval;
            PollLobby();
        }
    }

    public async Task<Lobby> CreateLobby(string lobbyName, int maxPlayers, string relayJoinCode)
    {
        // The relay join code is stored with member visibility, so players who join can read it
        // from the lobby data.
        CreateLobbyOptions options = new CreateLobbyOptions
        {
            IsPrivate = true,
            Data      = new Dictionary<string, DataObject>
            {
                { "RelayJoinCode", new DataObject(DataObject.VisibilityOptions.Member, relayJoinCode) }
            }
        };

        CurrentLobby = await LobbyService.Instance.CreateLobbyAsync(lobbyName, maxPlayers, options);
        // Timers start full, so the first heartbeat and poll come one interval after creation
        // rather than on the next frame.
        heartbeatTimer = HeartbeatInterval;
        pollTimer      = PollInterval;

        Debug.Log($"Lobby created: {CurrentLobby.Name} | Code: {CurrentLobby.LobbyCode}");
        return CurrentLobby;
    }

    public async Task<string> JoinLobbyByCode(string lobbyCode)
    {
        CurrentLobby = await LobbyService.Instance.JoinLobbyByCodeAsync(lobbyCode);
        pollTimer    = PollInterval;

        // Reads the code that CreateLobby stored under the same key; the dictionary indexer throws
        // if the key is absent.
        string relayCode = CurrentLobby.Data["RelayJoinCode"].Value;

        Debug.Log($"Joined lobby: {CurrentLobby.Name}");
        return relayCode;
    }

    public async Task LeaveLobby()
    {
        if (CurrentLobby == null) return;

        try
        {
            string playerId = AuthenticationService.Instance.PlayerId;
            if (IsHost)
            {
                await LobbyService.Instance.DeleteLobbyAsync(CurrentLobby.Id);
            }
            else
            {
                await LobbyService.Instance.RemovePlayerAsync(CurrentLobby.Id, playerId);
            }
        }
        catch (LobbyServiceException e)
        {
            Debug.LogWarning($"Error leaving lobby: {e.Message}");
        }

        // Cleared even when the service call threw, so Update stops heartbeats and polls either
        // way.
        CurrentLobby = null;
    }

    private async void SendHeartbeat()
    {
        if (CurrentLobby == null) return;
        try
        {
            await LobbyService.Instance.SendHeartbeatPingAsync(CurrentLobby.Id);
        }
        catch (LobbyServiceException e)
        {
            Debug.LogWarning($"Heartbeat failed: {e.Message}");
        }
    }

    private async void PollLobby()
    {
        if (CurrentLobby == null) return;
        try
        {
            // Replaces the stored snapshot with the service's latest copy before listeners see it,
            // unless the player left that lobby while the request was out.
            Lobby latest = await LobbyService.Instance.GetLobbyAsync(CurrentLobby.Id);
            if (CurrentLobby == null || CurrentLobby.Id != latest.Id) return;
            CurrentLobby = latest;
            OnLobbyUpdated?.Invoke(CurrentLobby);
        }
        catch (LobbyServiceException e)
        {
            Debug.LogWarning($"Poll failed: {e.Message}");
        }
    }
}
