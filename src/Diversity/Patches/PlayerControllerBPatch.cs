/*
 * Two Harmony postfixes on PlayerControllerB. After Awake, each player's GameObject gets one
 * PlayerRevamp. After the use-item handler, every centipede clinging to that player has the click
 * count on its CentipedeRevamp raised by one.
 */
using Diversity.Monsters;
using Diversity.Player;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace Diversity.Patches
{
    /// <summary>
    /// Responsible to patch <see cref="PlayerControllerB"/>
    /// </summary>
    [HarmonyPatch(typeof(PlayerControllerB))]
    internal class PlayerControllerBPatch
    {
        [HarmonyPatch("Awake")]
        [HarmonyPostfix]
        private static void Awake(PlayerControllerB __instance)
        {
            PlayerRevamp instance = __instance.gameObject.GetComponent<PlayerRevamp>();
            if (!instance)
            {
                __instance.gameObject.AddComponent<PlayerRevamp>();
                Diversity.mls.LogInfo($"Added {nameof(PlayerRevamp)} to: {__instance.gameObject.name}");
            }
        }

        // Each use-item click counts toward shaking off the centipede clinging to the player
        [HarmonyPatch(nameof(PlayerControllerB.ActivateItem_performed))]
        [HarmonyPostfix]
        private static void ActivateItem_performed(PlayerControllerB __instance)
        {
            // Every active CentipedeAI is scanned on each click; centipedes without a
            // CentipedeRevamp are skipped.
            foreach (CentipedeAI centipede in Object.FindObjectsOfType<CentipedeAI>())
            {
                if (centipede.clingingToPlayer != __instance) continue;
                CentipedeRevamp revamp = centipede.gameObject.GetComponent<CentipedeRevamp>();
                if (revamp)
                {
                    revamp.clicks++;
                }
            }
        }
    }
}
