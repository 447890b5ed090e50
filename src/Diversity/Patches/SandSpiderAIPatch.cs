/*
 * Extends the sand spider with a SpiderRevamp component and a player condition. The Start prefix
 * attaches SpiderRevamp when the spiderRevamp setting is on. The HitEnemy prefix then records a
 * hit on that component and snapshots the spider's speeds. The OnCollideWithPlayer prefix applies
 * a Mauled condition to the touched player through PlayerRevamp. All three are void prefixes, so
 * the game's own method always runs after them.
 */
using Diversity.Misc;
using Diversity.Monsters;
using Diversity.Player;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace Diversity.Patches
{
    [HarmonyPatch(typeof(SandSpiderAI))]
    internal class SandSpiderAIPatch
    {
        /// <summary>
        /// Shared by all spiders: each call overwrites it with the component of whichever spider is
        /// being handled, so it keeps no per-spider state between calls.
        /// </summary>
        static SpiderRevamp spider;

        [HarmonyPatch(typeof(SandSpiderAI), "HitEnemy")]
        [HarmonyPrefix]

        public static void Slow(SandSpiderAI __instance) {
            spider = __instance.GetComponent<SpiderRevamp>();

            if (spider)
            {
                // While onCooldown is set, further hits are ignored, so the saved speeds stay
                // those recorded on the first hit.
                if (!spider.onCooldown)
                {
                    spider.hasBeenhit = true;
                    spider.onCooldown = true;
                    // Previous and current values start out equal, both copied from the agent
                    // speed and the spider speed at the moment of the hit.
                    spider.previousAgentSpeed = __instance.agent.speed;
                    spider.previousSpiderSpeed = __instance.spiderSpeed;
                    spider.currentAgentSpeed = __instance.agent.speed;
                    spider.currentSpiderSpeed = __instance.spiderSpeed;
                    Diversity.mls.LogInfo("Spider hit!");
                }
            }
        }

        [HarmonyPatch(typeof(SandSpiderAI), "Start")]
        [HarmonyPrefix]

        public static void Start(SandSpiderAI __instance)
        {
            // With the setting off no component is added, so the HitEnemy prefix finds none and
            // does nothing.
            if (Configuration.spiderRevamp.Value)
            {
                spider = __instance.gameObject.GetComponent<SpiderRevamp>();
                if (!spider)
                {
                    __instance.gameObject.AddComponent<SpiderRevamp>();
                    Diversity.mls.LogInfo("Added SpiderRevamp to: " + __instance.gameObject.name);
                }
            }
        }

        [HarmonyPatch(typeof(SandSpiderAI), "OnCollideWithPlayer")]
        [HarmonyPrefix]
        static void OnCollideWithPlayer(SandSpiderAI __instance, Collider other)
        {
            // Dead spiders and spiders on a wall never apply the condition.
            if (__instance.isEnemyDead)
            {
                return;
            }
            if (__instance.onWall)
            {
                return;
            }
            PlayerControllerB playerControllerB = __instance.MeetsStandardPlayerCollisionConditions(other, __instance.spoolingPlayerBody);
            // Besides the standard collision check, at least one second must have passed since the
            // spider last hit a player.
            if (playerControllerB != null && __instance.timeSinceHittingPlayer > 1f)
            {
                PlayerRevamp playerRevamp = playerControllerB.gameObject.GetComponent<PlayerRevamp>();
                if (!playerRevamp)
                {
                    return;
                }
                // Severity grows as health drops: at 100 health it is 1, at 40 health it is 1 +
                // 0.6 = 1.6, and at 0 health it is 2.
                playerRevamp.ApplyConditions(DamageType.Mauled, 1f + (1f - (playerControllerB.health / 100f)));
            }
        }
    }
}
