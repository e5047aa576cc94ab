// Stand-in for Unity Gaming Services (Unity.Services.Core, .Authentication, .Relay, .Lobbies), kept in
// memory in this process and answering with completed tasks. No account, no server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Networking.Transport.Relay;

namespace Unity.Services.Core
{
    public static class UnityServices
    {
        /// <summary>
        /// Completes at once and sets nothing up, unlike Unity's call, which initializes the
        /// services.
        /// </summary>
        public static Task InitializeAsync() => Task.CompletedTask;
    }

    internal static class Codes
    {
        private static readonly Random source = new Random();

        internal static string Next() => new string(Enumerable.Range(0, 6).Select(_ => "ABCDEFGHJKLMNPQRSTUVWXYZ23456789"[source.Next(32)]).ToArray());
    }
}

namespace Unity.Services.Authentication
{
    public class AuthenticationService
    {
        public static AuthenticationService Instance { get; } = new AuthenticationService();

        public string PlayerId { get; private set; }

        public Task SignInAnonymouslyAsync()
        {
            PlayerId = Guid.NewGuid().ToString("N");
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Relay.Models
{
    public class Allocation
    {
        public Guid AllocationId { get; } = Guid.NewGuid();

        public RelayServerData ToRelayServerData(string connectionType) => new RelayServerData(AllocationId, connectionType);
    }

    public class JoinAllocation
    {
        internal Guid allocationId;

        public RelayServerData ToRelayServerData(string connectionType) => new RelayServerData(allocationId, connectionType);
    }
}

namespace Unity.Services.Relay
{
    using Unity.Services.Core;
    using Unity.Services.Relay.Models;

    public class RelayServiceException : Exception
    {
        public RelayServiceException(string message) : base(message) { }
    }

    public class RelayService
    {
        private readonly Dictionary<string, Guid> joinCodes = new Dictionary<string, Guid>();

        public static RelayService Instance { get; } = new RelayService();

        /// <summary>
        /// maxConnections is ignored here; the real Relay service caps the allocation at that many
        /// peers.
        /// </summary>
        public Task<Allocation> CreateAllocationAsync(int maxConnections) => Task.FromResult(new Allocation());

        public Task<string> GetJoinCodeAsync(Guid allocationId)
        {
            string code = Codes.Next();
            joinCodes[code] = allocationId;
            return Task.FromResult(code);
        }

        public Task<JoinAllocation> JoinAllocationAsync(string joinCode)
        {
            if (!joinCodes.TryGetValue(joinCode, out Guid id)) throw new RelayServiceException("Join code not found");
            return Task.FromResult(new JoinAllocation { allocationId = id });
        }
    }
}

namespace Unity.Services.Lobbies.Models
{
    public class Player
    {
        public string Id { get; set; }
    }

    public class DataObject
    {
        public enum VisibilityOptions { Member }

        /// <summary>
        /// The visibility is dropped; the real DataObject keeps it in a Visibility property.
        /// </summary>
        public DataObject(VisibilityOptions visibility, string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    public class Lobby
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string LobbyCode { get; set; }
        public string HostId { get; set; }
        public int MaxPlayers { get; set; }
        public bool IsPrivate { get; set; }
        public List<Player> Players { get; set; }
        public Dictionary<string, DataObject> Data { get; set; }
        public DateTime LastUpdated { get; set; }

        internal Lobby Snapshot()
        {
            Lobby copy = (Lobby)MemberwiseClone();
            copy.Players = Players.ToList();
            copy.Data = new Dictionary<string, DataObject>(Data);
            return copy;
        }
    }
}

namespace Unity.Services.Lobbies
{
    using Unity.Services.Authentication;
    using Unity.Services.Core;
    using Unity.Services.Lobbies.Models;

    public class LobbyServiceException : Exception
    {
        public LobbyServiceException(string message) : base(message) { }
    }

    public class CreateLobbyOptions
    {
        public bool IsPrivate { get; set; }
        public Dictionary<string, DataObject> Data { get; set; }
    }

    public class LobbyService
    {
        private readonly List<Lobby> lobbies = new List<Lobby>();

        public static LobbyService Instance { get; } = new LobbyService();

        private static string Me => AuthenticationService.Instance.PlayerId;

        private Lobby Find(string lobbyId) => lobbies.FirstOrDefault(l => l.Id == lobbyId) ?? throw new LobbyServiceException("Lobby not found");

        public Task<Lobby> CreateLobbyAsync(string lobbyName, int maxPlayers, CreateLobbyOptions options)
        {
            Lobby lobby = new Lobby
            {
                Id = Guid.NewGuid().ToString("N"),
                Name = lobbyName,
                LobbyCode = Codes.Next(),
                HostId = Me,
                MaxPlayers = maxPlayers,
                IsPrivate = options.IsPrivate,
                Players = new List<Player> { new Player { Id = Me } },
                Data = options.Data ?? new Dictionary<string, DataObject>(),
                LastUpdated = DateTime.UtcNow
            };
            lobbies.Add(lobby);
            return Task.FromResult(lobby.Snapshot());
        }

        public Task<Lobby> JoinLobbyByCodeAsync(string lobbyCode)
        {
            Lobby lobby = lobbies.FirstOrDefault(l => l.LobbyCode == lobbyCode) ?? throw new LobbyServiceException("Lobby not found");
            if (lobby.Players.Count >= lobby.MaxPlayers) throw new LobbyServiceException("Lobby is full");
            lobby.Players.Add(new Player { Id = Me });
            return Task.FromResult(lobby.Snapshot());
        }

        public Task<Lobby> GetLobbyAsync(string lobbyId) => Task.FromResult(Find(lobbyId).Snapshot());

        /// <summary>
        /// Deletes for any caller; the real Lobby service lets only the host delete.
        /// </summary>
        public Task DeleteLobbyAsync(string lobbyId)
        {
            lobbies.Remove(Find(lobbyId));
            return Task.CompletedTask;
        }

        public Task RemovePlayerAsync(string lobbyId, string playerId)
        {
            // Removes whichever player matches, with no check on who asks; the real service allows
            // only the host or that player.
            Find(lobbyId).Players.RemoveAll(p => p.Id == playerId);
            return Task.CompletedTask;
        }

        public Task SendHeartbeatPingAsync(string lobbyId)
        {
            // Only the timestamp moves; nothing here ages out a lobby that stops getting
            // heartbeats, while the real service marks it inactive.
            Find(lobbyId).LastUpdated = DateTime.UtcNow;
            return Task.CompletedTask;
        }
    }
}
