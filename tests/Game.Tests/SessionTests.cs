/*
 * Tests the path from the start menu through sign-in, creating or joining a lobby with its relay
 * code, polling, heartbeats, leaving and disconnects, up to starting the match. The service stubs
 * keep everything in this process, so OtherPlayersLobby can make a lobby as another player for the
 * game to join. The tests check UI texts, buttons found by name, NetworkManager state, lobby
 * snapshots and the captured console log.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Authentication;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using Unity.Services.Relay;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class SessionTests : GameTest
{
    /// <summary>Another player hosts: its relay and lobby, then this player signs in anew.</summary>
    private static string OtherPlayersLobby()
    {
        // Signing in here gives the other player's relay and lobby an id unlike the game's, so the
        // host the game later sees is not the local player.
        AuthenticationService.Instance.SignInAnonymouslyAsync().Wait();
        var allocation = RelayService.Instance.CreateAllocationAsync(8).Result;
        string relayCode = RelayService.Instance.GetJoinCodeAsync(allocation.AllocationId).Result;
        // RelayJoinCode is the key under which the game's own lobbies keep their relay code, as
        // CreateHostsAPrivateLobbyHoldingTheRelayCode reads it.
        var options = new CreateLobbyOptions
        {
            Data = new Dictionary<string, DataObject> { { "RelayJoinCode", new DataObject(DataObject.VisibilityOptions.Member, relayCode) } }
        };
        string code = LobbyService.Instance.CreateLobbyAsync("Other", 8, options).Result.LobbyCode;
        // LobbyService reads the current PlayerId on each call, so the game joins under this fresh
        // id and the lobby holds two different players.
        AuthenticationService.Instance.SignInAnonymouslyAsync().Wait();
        return code;
    }

    [Fact]
    public void SignsInAtStart()
    {
        Assert.True(GameManager.Instance.IsSignedIn);
        Assert.Contains("Signed in as " + AuthenticationService.Instance.PlayerId, Log.ToString());
    }

    [Fact]
    public void CreateHostsAPrivateLobbyHoldingTheRelayCode()
    {
        Run("click Create");

        Lobby lobby = LobbyManager.Instance.CurrentLobby;
        Assert.Equal("Code: " + lobby.LobbyCode, Text("LobbyCode"));
        Assert.True(lobby.IsPrivate);
        // The stub maps the join code back to its allocation id, so matching ids show the
        // transport was set up from the relay whose code the lobby holds.
        var relay = RelayService.Instance.JoinAllocationAsync(lobby.Data["RelayJoinCode"].Value).Result;
        Assert.Equal(relay.ToRelayServerData("dtls").AllocationId, NetworkManager.Singleton.GetComponent<UnityTransport>().RelayData.AllocationId);
        Assert.True(NetworkManager.Singleton.IsHost);
        Assert.Single(Object.FindObjectsByType<Health>());
        Assert.NotNull(Find<Button>("Start"));
        Assert.Null(Find<Button>("Create"));
    }

    [Fact]
    public void FailedCreateShowsTheErrorAndFreesTheButtons()
    {
        Object.Destroy(NetworkManager.Singleton.GetComponent<UnityTransport>());
        Run("wait 0", "click Create");

        Assert.StartsWith("Failed: ", Text("Status"));
        Assert.True(Find<Button>("Create").interactable);
        Assert.True(Find<Button>("Join").interactable);
    }

    [Fact]
    public void JoinByCodeJoinsLobbyAndRelayAndStartsTheClient()
    {
        string code = OtherPlayersLobby();
        // The code is typed with spaces around it, so a successful join means the input is
        // trimmed.
        Run($"type JoinCode  {code} ", "click Join");

        Assert.Equal("Code: " + code, Text("LobbyCode"));
        Assert.True(NetworkManager.Singleton.IsClient);
        Assert.False(NetworkManager.Singleton.IsHost);
        Assert.Null(Find<Button>("Start"));
        // The other player's first id and this player's new one.
        Assert.Equal(2, LobbyManager.Instance.CurrentLobby.Players.Count);
    }

    [Fact]
    public void JoinWithABlankOrUnknownCodeSendsNothingOrFails()
    {
        // A code of only spaces counts as blank: the status asks for a code and no lobby is
        // joined.
        Run("type JoinCode    ", "click Join");
        Assert.Equal("Enter a lobby code", Text("Status"));
        Assert.Null(LobbyManager.Instance.CurrentLobby);

        Run("type JoinCode NOSUCH", "click Join");
        Assert.Equal("Failed: Lobby not found", Text("Status"));
        Assert.True(Find<Button>("Join").interactable);
        Assert.False(NetworkManager.Singleton.IsClient);
    }

    [Fact]
    public void LobbyIsPolledEveryTwoSecondsAndTheHostSendsHeartbeats()
    {
        Run("click Create");
        Lobby lobby = LobbyManager.Instance.CurrentLobby;
        // The list stays empty until the first poll, which the test expects after two seconds.
        Assert.Equal("", Text("PlayerList"));

        Run("wait 2");
        Assert.Equal("Player 1 (Host)\n", Text("PlayerList"));
        // lobby is a snapshot taken at creation, so comparing it with a fresh fetch shows no
        // heartbeat has moved LastUpdated in the first two seconds; by fifteen seconds one has.
        Assert.Equal(lobby.LastUpdated, LobbyService.Instance.GetLobbyAsync(lobby.Id).Result.LastUpdated);

        Run("wait 13");
        Assert.True(LobbyService.Instance.GetLobbyAsync(lobby.Id).Result.LastUpdated > lobby.LastUpdated);
    }

    [Fact]
    public void JoinedPlayerSeesTheWholeList()
    {
        Run("type JoinCode " + OtherPlayersLobby(), "click Join", "wait 2");

        Assert.Equal("Player 1 (Host)\nPlayer 2\n", Text("PlayerList"));
    }

    [Fact]
    public void CopyPutsTheLobbyCodeOnTheClipboard()
    {
        Run("click Create", "click Copy");

        Assert.Equal(LobbyManager.Instance.CurrentLobby.LobbyCode, GUIUtility.systemCopyBuffer);
    }

    [Fact]
    public void HostStartsTheMatchAndTheHudBindsToTheLocalPlayer()
    {
        StartMatch();

        Assert.Equal("100", Text("Health"));
        Assert.Equal("30 / 30", Text("Ammo"));
        Assert.Equal("Rifle", Text("Weapon"));
        Assert.Equal("0 ms", Text("Ping"));
    }

    [Fact]
    public void HudShowsShotsFiredBeforeItBound()
    {
        // The shot is fired in the lobby before the HUD exists, so 29 / 30 shows the HUD reads the
        // ammo as it stands when it binds.
        Run("click Create", "press LeftButton");
        StartMatch();

        Assert.Equal("29 / 30", Text("Ammo"));
    }

    [Fact]
    public void ClientsStartDoesNothing()
    {
        Run("type JoinCode " + OtherPlayersLobby(), "click Join");
        // A client has no Start button, so StartGame is called directly; the client must stay in
        // the lobby view.
        SessionManager.Instance.StartGame();
        Run("wait 0.1");

        Assert.Null(Find<HudUI>("HUD"));
        Assert.NotNull(Find<Button>("Leave"));
    }

    [Fact]
    public void HostLeavingTheLobbyDeletesItAndShowsTheMenu()
    {
        Run("click Create");
        string lobbyId = LobbyManager.Instance.CurrentLobby.Id;
        Run("click Leave");

        Assert.NotNull(Find<Button>("Create"));
        Assert.False(NetworkManager.Singleton.IsClient);
        Assert.Empty(Object.FindObjectsByType<Health>());
        // ThrowsAsync returns a task, so Wait is needed for a missing exception to fail the test.
        Assert.ThrowsAsync<LobbyServiceException>(() => LobbyService.Instance.GetLobbyAsync(lobbyId)).Wait();
    }

    [Fact]
    public void VanishedLobbyIsWarnedOfAndLeavingStillWorks()
    {
        Run("click Create");
        // The lobby is deleted behind the game's back; the poll two seconds later and the leave
        // both get "Lobby not found" and log it as warnings.
        LobbyService.Instance.DeleteLobbyAsync(LobbyManager.Instance.CurrentLobby.Id).Wait();
        Run("wait 2", "click Leave");

        Assert.Contains("Warning: Poll failed: Lobby not found", Log.ToString());
        Assert.Contains("Warning: Error leaving lobby: Lobby not found", Log.ToString());
        Assert.Null(LobbyManager.Instance.CurrentLobby);
        Assert.NotNull(Find<Button>("Create"));
    }

    [Fact]
    public void MemberLeavingRemovesOnlyItself()
    {
        Run("type JoinCode " + OtherPlayersLobby(), "click Join");
        string lobbyId = LobbyManager.Instance.CurrentLobby.Id;
        Run("click Leave");

        Assert.Single(LobbyService.Instance.GetLobbyAsync(lobbyId).Result.Players);
    }

    [Fact]
    public void LeavingFromThePauseMenuReturnsToTheMenuWithAFreeCursor()
    {
        StartMatch();
        Run("press Escape", "click Leave", "wait 0.1");

        Assert.NotNull(Find<Button>("Create"));
        Assert.Null(Find<HudUI>("HUD"));
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
    }

    [Fact]
    public void OnlyTheLocalClientsDropIsReported()
    {
        Run("click Create");
        int drops = 0;
        SessionManager.Instance.OnDisconnected += () => drops++;
        // The remote client's id comes from the object returned for the new connection.
        ulong remote = NetworkManager.Singleton.ConnectClient(Vector3.zero).OwnerClientId;

        // Dropping a remote client raises nothing; only the local client's own disconnect counts.
        NetworkManager.Singleton.DisconnectClient(remote);
        Assert.Equal(0, drops);
        NetworkManager.Singleton.DisconnectClient(NetworkManager.Singleton.LocalClientId);
        Assert.Equal(1, drops);
    }

    [Fact]
    public void QuitEndsTheProgram()
    {
        Run("click Quit");

        Assert.True(Application.HasQuit);
    }
}
