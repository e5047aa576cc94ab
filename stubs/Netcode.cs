// Stand-in for Netcode for GameObjects and its transport (Unity.Netcode, Unity.Netcode.Transports.UTP,
// Unity.Networking.Transport.Relay). There is no other process and no network: the host's and the
// remote clients' players are spawned here, and an Rpc runs in place on the calling peer.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Unity.Netcode
{
    public enum SendTo { Server, Owner, NotMe, Everyone }

    public enum NetworkVariableReadPermission { Everyone }

    public enum NetworkVariableWritePermission { Server, Owner }

    [AttributeUsage(AttributeTargets.Method)]
    public class RpcAttribute : Attribute
    {
        /// <summary>
        /// The target is ignored. A method marked with this attribute runs in place on the calling
        /// peer, unlike Netcode for GameObjects, which sends the call to the peers the target
        /// names.
        /// </summary>
        public RpcAttribute(SendTo target) { }
    }

    public class NetworkVariable<T>
    {
        private T current;

        public Action<T, T> OnValueChanged;

        /// <summary>
        /// Both permission arguments are ignored, so any peer may set Value here, whereas Netcode
        /// checks the write permission.
        /// </summary>
        public NetworkVariable(T value = default,
            NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
        {
            current = value;
        }

        public T Value
        {
            get => current;
            set
            {
                if (EqualityComparer<T>.Default.Equals(current, value)) return;
                T previous = current;
                current = value;
                OnValueChanged?.Invoke(previous, value);
            }
        }
    }

    public class NetworkObject : MonoBehaviour
    {
        public ulong NetworkObjectId { get; internal set; }
        public ulong OwnerClientId { get; internal set; }
        public bool IsOwner => NetworkManager.Singleton != null && OwnerClientId == NetworkManager.Singleton.LocalClientId;

        private void OnDestroy()
        {
            if (NetworkManager.Singleton != null) NetworkManager.Singleton.Despawn(this);
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkObject NetworkObject => GetComponentInParent<NetworkObject>();
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public bool IsOwner => NetworkObject.IsOwner;
        public bool IsServer => NetworkManager != null && NetworkManager.IsServer;
        public ulong OwnerClientId => NetworkObject.OwnerClientId;

        public virtual void OnNetworkSpawn() { }
        public virtual void OnNetworkDespawn() { }
        public virtual void OnDestroy() { }
    }

    public class NetworkTransport : MonoBehaviour { }

    public class NetworkConfig
    {
        public GameObject PlayerPrefab;
        public NetworkTransport NetworkTransport;
    }

    public struct NetworkTime
    {
        /// <summary>
        /// Gives the local Time.time, not Netcode's estimate of the server's clock.
        /// </summary>
        public double Time => UnityEngine.Time.time;
    }

    public class NetworkSpawnManager
    {
        public Dictionary<ulong, NetworkObject> SpawnedObjects { get; } = new Dictionary<ulong, NetworkObject>();
    }

    public class NetworkSceneManager
    {
        /// <summary>
        /// The load mode is ignored and the scene always loads in single mode, unlike Netcode,
        /// which honours additive loads.
        /// </summary>
        public void LoadScene(string sceneName, LoadSceneMode loadSceneMode) => UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
    }

    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;

        private ulong nextClientId = 1;
        private ulong nextObjectId = 1;

        public static NetworkManager Singleton { get; private set; }

        public NetworkConfig NetworkConfig { get; } = new NetworkConfig();
        public NetworkSceneManager SceneManager { get; } = new NetworkSceneManager();
        public NetworkSpawnManager SpawnManager { get; } = new NetworkSpawnManager();
        public NetworkTime ServerTime => new NetworkTime();
        public bool IsServer { get; private set; }
        public bool IsHost { get; private set; }
        public bool IsClient { get; private set; }
        public ulong LocalClientId { get; private set; }

        public event Action<ulong> OnClientDisconnectCallback;

        private void Awake()
        {
            if (Singleton != null) { Destroy(gameObject); return; }
            Singleton = this;
            DontDestroyOnLoad(gameObject);
        }

        public bool StartHost()
        {
            // Always succeeds here; in Netcode, StartHost and StartClient return false when they
            // cannot start.
            IsServer = IsHost = IsClient = true;
            LocalClientId = ServerClientId;
            Spawn(LocalClientId, Vector3.zero);
            return true;
        }

        public bool StartClient()
        {
            IsClient = true;
            LocalClientId = nextClientId++;
            Spawn(LocalClientId, Vector3.zero);
            return true;
        }

        /// <summary>The stand-in's own: a remote client connects, its player spawned at the position.</summary>
        public NetworkObject ConnectClient(Vector3 position) => Spawn(nextClientId++, position);

        public void DisconnectClient(ulong clientId)
        {
            foreach (NetworkObject netObj in SpawnManager.SpawnedObjects.Values.Where(o => o.OwnerClientId == clientId).ToArray())
            {
                Despawn(netObj);
                Destroy(netObj.gameObject);
            }
            OnClientDisconnectCallback?.Invoke(clientId);
        }

        public void Shutdown()
        {
            foreach (NetworkObject netObj in SpawnManager.SpawnedObjects.Values.ToArray())
            {
                Despawn(netObj);
                Destroy(netObj.gameObject);
            }
            IsServer = IsHost = IsClient = false;
        }

        private NetworkObject Spawn(ulong ownerClientId, Vector3 position)
        {
            GameObject player = Instantiate(NetworkConfig.PlayerPrefab, position, Quaternion.identity);
            NetworkObject netObj = player.GetComponent<NetworkObject>();
            netObj.NetworkObjectId = nextObjectId++;
            netObj.OwnerClientId = ownerClientId;
            SpawnManager.SpawnedObjects[netObj.NetworkObjectId] = netObj;
            DontDestroyOnLoad(player);
            foreach (NetworkBehaviour b in player.GetComponentsInChildren<NetworkBehaviour>(true)) b.OnNetworkSpawn();
            return netObj;
        }

        internal void Despawn(NetworkObject netObj)
        {
            if (!SpawnManager.SpawnedObjects.Remove(netObj.NetworkObjectId)) return;
            foreach (NetworkBehaviour b in netObj.GetComponentsInChildren<NetworkBehaviour>(true)) b.OnNetworkDespawn();
        }
    }
}

namespace Unity.Networking.Transport.Relay
{
    public struct RelayServerData
    {
        public RelayServerData(Guid allocationId, string connectionType)
        {
            AllocationId = allocationId;
        }

        public Guid AllocationId { get; }
    }
}

namespace Unity.Netcode.Transports.UTP
{
    using Unity.Networking.Transport.Relay;

    public class UnityTransport : NetworkTransport
    {
        private int packetDelay;

        public RelayServerData RelayData { get; private set; }

        public void SetRelayServerData(RelayServerData relayServerData) => RelayData = relayServerData;

        /// <summary>
        /// Only the delay is kept. Jitter and drop rate are ignored, unlike the transport's
        /// simulator, which applies all three.
        /// </summary>
        public void SetDebugSimulatorParameters(int packetDelay, int packetJitter, int dropRate) => this.packetDelay = packetDelay;

        /// <summary>Round-trip time in ms: twice the simulated packet delay.</summary>
        public ulong GetCurrentRtt(ulong clientId) => (ulong)(2 * packetDelay);
    }
}
