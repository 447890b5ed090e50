/*
 * Adjusts centipedes through Harmony prefixes on CentipedeAI. Start attaches a CentipedeRevamp
 * once when the centipede revamp setting is on. DamagePlayerOnIntervals runs before the game's
 * damage tick and gives a Mauled condition to the player the centipede is clinging to.
 */
using Diversity.Monsters;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;
using Diversity.Player;

namespace Diversity.Patches
{
    [HarmonyPatch(typeof(CentipedeAI))]
    internal class CentipedeAIPatch
    {
        // --- Patches CentipedeAI to implement centipede revamp --- //
        [HarmonyPatch(typeof(CentipedeAI), nameof(CentipedeAI.Start))]
        [HarmonyPrefix]
        public static void Start(CentipedeAI __instance)
        {
            // If the configuration to change centipedes is on
            if (Configuration.centipedeRevamp.Value)
            {
                // Apply the revamp script if it doesn't exist
                CentipedeRevamp centipede = __instance.gameObject.GetComponent<CentipedeRevamp>();
                if (!centipede)
                {
                    __instance.gameObject.AddComponent<CentipedeRevamp>();
                    Diversity.mls.LogInfo("Added CentipedeRevamp to: " + __instance.gameObject.name);
                }
            }
        }

        [HarmonyPatch(typeof(CentipedeAI), nameof(CentipedeAI.DamagePlayerOnIntervals))]
        [HarmonyPrefix]
        static void DamagePlayerOnIntervals(CentipedeAI __instance)
        {
            // Proceeds only when the damage interval has run out and the centipede is not in its
            // drop-off animation.
            if (__instance.damagePlayerInterval <= 0f && !__instance.inDroppingOffPlayerAnim)
            {
                // Also requires that the centipede is not stunned, and that other players are
                // connected, the target has more than 15 health, or the second chance was already
                // given.
                if (__instance.stunNormalizedTimer <= 0f && (StartOfRound.Instance.connectedPlayersAmount > 0 || __instance.clingingToPlayer.health > 15 || __instance.singlePlayerSecondChanceGiven))
                {
                    if (__instance.clingingToPlayer != null)
                    {
                        var player = __instance.clingingToPlayer.gameObject.GetComponent<PlayerRevamp>();
                        if (!player) return;
                        // Strength rises from 1.0 at full health to 2.0 at zero. For example,
                        // health 20 gives 1 + 0.8 = 1.8.
                        player.ApplyConditions(DamageType.Mauled, 1f + (1f - __instance.clingingToPlayer.health / 100f));
                    }
                }
            }
        }
    }
}
