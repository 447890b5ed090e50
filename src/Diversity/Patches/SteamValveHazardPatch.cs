/*
 * Attaches a SteamLeakRevamp companion to each steam valve hazard and uses it to blind the local
 * player near a burst valve. The Start prefix adds the companion before the game's Start runs. The
 * Update prefix looks the companion up each frame and does nothing if it is absent.
 */
using Diversity.Misc;
using HarmonyLib;
using UnityEngine;

namespace Diversity.Patches
{
    /// <summary>
    /// Responsible to patch <see cref="SteamValveHazard"/>
    /// </summary>
    [HarmonyPatch(typeof(SteamValveHazard))]
    internal class SteamValveHazardPatch
    {
        /// <summary>
        /// Handle <see cref="SteamValveHazard"/> Start
        /// </summary>
        [HarmonyPatch("Start")]
        [HarmonyPrefix]
        private static void Start(SteamValveHazard __instance)
        {
            SteamLeakRevamp instance = __instance.gameObject.GetComponent<SteamLeakRevamp>();
            if (!instance)
            {
                __instance.gameObject.AddComponent<SteamLeakRevamp>();

                Diversity.mls.LogInfo($"Added {nameof(SteamLeakRevamp)} to: {__instance.gameObject.name}");
            }
        }

        /// <summary>
        /// Handle <see cref="SteamValveHazard"/> Update
        /// </summary>
        [HarmonyPatch("Update")]
        [HarmonyPrefix]
        private static void Update(SteamValveHazard __instance)
        {
            // Runs every frame for each valve on each client and only for the local player.
            if (__instance.valveHasBurst)
            {
                // A burst valve that is still interactable calls TriggerBlind on consecutive
                // frames while the player stays closer than 10 units: at 9.5 units it fires, at
                // exactly 10 it does not.
                if (Vector3.Distance(
                        GameNetworkManager.Instance.localPlayerController.transform.position,
                        __instance.valveAudio.transform.position) < 10f)
                {
                    SteamLeakRevamp instance = __instance.gameObject.GetComponent<SteamLeakRevamp>();

                    if (!instance) return;

                    if (__instance.triggerScript.interactable)
                    {
                        instance.TriggerBlind(GameNetworkManager.Instance.localPlayerController);
                    }
                }
            }
        }
    }
}
