/*
 * Changes crawler behavior through Harmony prefixes on CrawlerAI. Start attaches a CrawlerRevamp
 * when the crawler revamp setting is on. HitEnemy marks that component as hit and records the
 * agent's movement values before the game handles the hit. OnCollideWithPlayer gives the touched
 * player a Bitten condition. The static crawler field is shared by every crawler and only holds
 * the component from the most recent lookup.
 */
using Diversity.Monsters;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;
using Diversity.Player;

namespace Diversity.Patches
{
    [HarmonyPatch(typeof(CrawlerAI))]
    internal class CrawlerAIPatch
    {
        // --- Patches CrawlerAI to implement the revamp --- //
        static CrawlerRevamp crawler;

        // Add slow down configuration
        [HarmonyPatch(typeof(CrawlerAI), nameof(CrawlerAI.HitEnemy))]
        [HarmonyPrefix]
        public static void Slow(CrawlerAI __instance)
        {   
            // If crawler is revamped
            if (Configuration.crawlerRevamp.Value)
            {
                // Get the revamp script and use it to slow it down when it gets hit
                crawler = __instance.GetComponent<CrawlerRevamp>();
                // Crawlers spawned while the setting was off have no CrawlerRevamp, so their hits
                // change nothing here.
                if (crawler)
                {
                    // The cooldown flag is set on the first hit. While it stays true, later hits
                    // leave the stored values untouched.
                    if (!crawler.onCooldown)
                    {
                        crawler.hasBeenhit = true;
                        crawler.onCooldown = true;
                        // Both the previous and current pairs start from the agent's speed and
                        // acceleration before HitEnemy runs, because this is a prefix.
                        crawler.previousAgentSpeed = __instance.agent.speed;
                        crawler.previousAgentAcceleration = __instance.agent.acceleration;
                        crawler.currentAgentSpeed = __instance.agent.speed;
                        crawler.currentAgentAcceleration = __instance.agent.acceleration;
                        Diversity.mls.LogInfo("Crawler hit!");
                    }
                }
            }
        }

        [HarmonyPatch(typeof(CrawlerAI), nameof(CrawlerAI.Start))]
        [HarmonyPrefix]
        public static void Start(CrawlerAI __instance)
        {
            if (Configuration.crawlerRevamp.Value)
            {
                crawler = __instance.gameObject.GetComponent<CrawlerRevamp>();
                if (!crawler)
                {
                    __instance.gameObject.AddComponent<CrawlerRevamp>();
                    Diversity.mls.LogInfo("Added CrawlerRevamp to: " + __instance.gameObject.name);
                }
            }
        }

        [HarmonyPatch(typeof(CrawlerAI), nameof(CrawlerAI.OnCollideWithPlayer))]
        [HarmonyPrefix]
        static void OnCollideWithPlayer(CrawlerAI __instance, Collider other)
        {
            // No condition is applied within 0.65 seconds of the crawler's last hit on a player.
            if (__instance.timeSinceHittingPlayer < 0.65f)
            {
                return;
            }
            PlayerControllerB playerControllerB = __instance.MeetsStandardPlayerCollisionConditions(other, false, false);
            if (playerControllerB != null)
            {
                var player = playerControllerB.gameObject.GetComponent<PlayerRevamp>();
                if (!player) return;
                // For example, health 50 gives a strength of 1 + 0.5 = 1.5, while full health
                // gives 1.0.
                player.ApplyConditions(DamageType.Bitten, 1f + (1f - playerControllerB.health / 100f));
            }
        }
    }
}
