/*
 * A Harmony prefix on HoarderBugAI.OnCollideWithPlayer gives the touched player a Mauled
 * condition. It acts only while the bug is chasing and at least 0.5 seconds after its last hit.
 */
using Diversity.Monsters;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;
using Diversity.Player;

namespace Diversity.Patches
{
    [HarmonyPatch(typeof(HoarderBugAI))]
    internal class HoarderBugAIPatch
    {
        [HarmonyPatch(typeof(HoarderBugAI), nameof(HoarderBugAI.OnCollideWithPlayer))]
        [HarmonyPrefix]
        static void OnCollideWithPlayer(HoarderBugAI __instance, Collider other)
        {
            if (!__instance.inChase)
            {
                return;
            }
            if (__instance.timeSinceHittingPlayer < 0.5f)
            {
                return;
            }
            PlayerControllerB playerControllerB = __instance.MeetsStandardPlayerCollisionConditions(other, false, false);
            if (playerControllerB != null)
            {
                var player = playerControllerB.gameObject.GetComponent<PlayerRevamp>();
                if (!player) return;
                // Strength grows as health falls: health 75 gives 1.25, and 0 gives 2.0.
                player.ApplyConditions(DamageType.Mauled, 1f + (1f - playerControllerB.health / 100f));
            }
        }
    }
}
