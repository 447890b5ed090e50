using System.Collections.Generic;
using Diversity.Monsters;
using Diversity.Player;
using HarmonyLib;
using UnityEngine;
using Unity.Netcode;

namespace Diversity.Patches
{
    [HarmonyPatch(typeof(GameNetworkManager))]
    internal class GameNetworkManagerPatch
    {
        /// <summary>
        /// This list is read only in Start below, so prefabs must be registered before
        /// GameNetworkManager.Start runs. Later entries are never added to the network.
        /// </summary>
        private static readonly List<GameObject> prefabs = new List<GameObject>();

        // Applies a prefab into the list
        public static void RegisterPrefab(GameObject prefab)
        {
            prefabs.Add(prefab);
        }

        // --- Patches GameNetworkManager to register walker --- //
        [HarmonyPatch(typeof(GameNetworkManager), nameof(GameNetworkManager.Start))]
        [HarmonyPostfix]
        static void Start()
        {
            // if the configuration to change or introduce walker is on
            if (Configuration.walker.Value)
            {
                // Loop through all the registered creatures
                foreach (GameObject prefab in prefabs)
                {
                    // Register it to the game
                    NetworkManager.Singleton.AddNetworkPrefab(prefab);
                    Diversity.mls.LogInfo(prefab.name + " Has been registered!");
                }
            }

            // if the configuration to change or introduce braken is on
            if (Configuration.brakenRevamp.Value)
            {
                // loop through all the registered creatures
                foreach (var target in NetworkManager.Singleton.NetworkConfig.Prefabs.m_Prefabs)
                {
                    // adds the braken revamp script to it
                    if (target.Prefab.name == "Flowerman")
                    {
                        // The component is added to the prefab itself, so every spawned Flowerman
                        // carries it. The FlowermanAI Start patch then finds it and does not add
                        // another.
                        target.Prefab.AddComponent<BrakenRevamp>();
                    }
                }
            }
        }
    }
}
