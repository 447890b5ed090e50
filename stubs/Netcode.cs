// Stand-in for Netcode for GameObjects (Unity.Netcode): a small working replacement with one host that is
// server, client and owner. A [ServerRpc] or [ClientRpc] method simply runs its body when called.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    public class NetworkBehaviour : MonoBehaviour
    {
        public ulong OwnerClientId;
        /// <summary>
        /// Always true here; in Netcode it is true only on the client that owns the object.
        /// </summary>
        public bool IsOwner => true;
    }

    public class NetworkObject : MonoBehaviour { }

    public struct NetworkObjectReference
    {
        private readonly NetworkObject networkObject;
        public NetworkObjectReference(NetworkObject networkObject) => this.networkObject = networkObject;
        public static implicit operator NetworkObjectReference(NetworkObject networkObject) => new NetworkObjectReference(networkObject);

        public bool TryGet(out NetworkObject found, NetworkManager networkManager = null)
        {
            // Gives the held object while it exists; Netcode looks its id up among spawned
            // objects.
            found = networkObject ? networkObject : null;
            return found != null;
        }
    }

    public class NetworkPrefab
    {
        public GameObject Prefab;
    }

    public class NetworkPrefabs
    {
        public readonly List<NetworkPrefab> m_Prefabs = new List<NetworkPrefab>();
    }

    public class NetworkConfig
    {
        public NetworkPrefabs Prefabs = new NetworkPrefabs();
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }
        public NetworkConfig NetworkConfig = new NetworkConfig();

        private void Awake() => Singleton = this;

        public void AddNetworkPrefab(GameObject prefab) => NetworkConfig.Prefabs.m_Prefabs.Add(new NetworkPrefab { Prefab = prefab });
    }
}
