/*
 * Sets up Relay for both sides of a session. The host creates an allocation for maxPlayers and
 * returns its join code, while a client joins an allocation by that code. Both then pass the
 * allocation's server data, built for the dtls connection type, to the NetworkManager's
 * UnityTransport, so Netcode can connect through the relay once it starts.
 */
using System;
using System.Threading.Tasks;
using Unity.Networking.Transport.Relay;
using Unity.Netcode;
using Unity.Services.Relay;
using Unity.Services.Relay.Models;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
public static class RelayManager
{
    public static async Task<string> CreateRelay(int maxPlayers)
    {
        Allocation allocation = await RelayService.Instance.CreateAllocationAsync(maxPlayers);
        string joinCode = await RelayService.Instance.GetJoinCodeAsync(allocation.AllocationId);

        RelayServerData relayData = allocation.ToRelayServerData("dtls");
        NetworkManager.Singleton.GetComponent<UnityTransport>().SetRelayServerData(relayData);

        Debug.Log($"Relay created with join code: {joinCode}");
        return joinCode;
    }

    public static async Task JoinRelay(string joinCode)
    {
        JoinAllocation joinAllocation = await RelayService.Instance.JoinAllocationAsync(joinCode);
        RelayServerData relayData = joinAllocation.ToRelayServerData("dtls");
        NetworkManager.Singleton.GetComponent<UnityTransport>().SetRelayServerData(relayData);

        Debug.Log($"Joined relay with code: {joinCode}");
    }
}
