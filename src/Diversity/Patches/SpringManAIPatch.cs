/*
 * Applies a Concussed condition through PlayerRevamp when the SpringManAI touches a player. The
 * prefix acts only under the state, timer and collision checks below, and it returns void, so the
 * game's own handler runs afterwards.
 */
using Diversity.Player;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace Diversity.Patches
{
    [HarmonyPatch(typeof(SpringManAI))]
    internal class SpringManAIPatch
    {
        [HarmonyPatch(typeof(SpringManAI), "OnCollideWithPlayer")]
        [HarmonyPrefix]
        private static void OnCollideWithPlayer(SpringManAI __instance, Collider other)
        {
            if (!__instance.stoppingMovement && __instance.currentBehaviourStateIndex == 1)
            {
                if (__instance.timeSinceHittingPlayer < 0f)
                {
                    // Players without a PlayerRevamp component are skipped, with no condition
                    // applied.
                    PlayerControllerB playerControllerB = __instance.MeetsStandardPlayerCollisionConditions(other);
                    if (playerControllerB != null)
                    {
                        PlayerRevamp playerRevamp = playerControllerB.gameObject.GetComponent<PlayerRevamp>();
                        if (!playerRevamp)
                        {
                            return;
                        }
                        // Same severity rule as the spider's Mauled condition: 1 at 100 health,
                        // 1.5 at 50 health, and 2 at 0.
                        playerRevamp.ApplyConditions(DamageType.Concussed, 1f + (1f - (playerControllerB.health / 100f)));
                    }
                }
            }
        }
    }
}
