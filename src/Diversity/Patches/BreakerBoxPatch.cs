/*
 * Links breaker boxes to Bracken anger through Harmony postfixes. Start attaches a
 * BreakerBoxRevamp to each box once. SwitchBreaker runs after a breaker is toggled and takes the
 * box's anger cap from that component. When the brakenAnger and brakenRevamp settings are on and
 * power is on, it walks every FlowermanAI in the scene and finds the player nearest the box. If
 * that player is within 7 units, it raises the Bracken's angerLevel up to the cap, and the box's
 * owner also calls CheckAnger.
 */
using HarmonyLib;
using Diversity.Misc;
using UnityEngine;
using Diversity.Monsters;
using GameNetcodeStuff;
using System.Linq;

namespace Diversity.Patches
{
    [HarmonyPatch(typeof(BreakerBox))]
    internal class BreakerBoxPatch : MonoBehaviour 
    {
        [HarmonyPatch(typeof(BreakerBox), nameof(BreakerBox.Start))]
        [HarmonyPostfix]
        public static void Start(BreakerBox __instance)
        {
            BreakerBoxRevamp target = __instance.gameObject.GetComponent<BreakerBoxRevamp>();
            if (!target)
            {
                __instance.gameObject.AddComponent<BreakerBoxRevamp>();
                Diversity.mls.LogInfo("Added DiversityBehaviour to the RoundManager.");
            }
        }

        [HarmonyPatch(typeof(BreakerBox), nameof(BreakerBox.SwitchBreaker))]
        [HarmonyPostfix]
        public static void SwitchBreaker(BreakerBox __instance)
        {
            // If the box has no BreakerBoxRevamp, the cap stays at 3 and target stays null, and
            // that null is what CheckAnger receives below.
            int angerMax = 3;
            BreakerBoxRevamp target = __instance.gameObject.GetComponent<BreakerBoxRevamp>();
            if (target)
            {
                angerMax = target.anger;
            }
            Diversity.mls.LogInfo("angerMax: " + angerMax);

            if (Configuration.brakenAnger.Value)
            {
                if (__instance.isPowerOn)
                {
                    var targets = FindObjectsOfType<FlowermanAI>();
                    if (Configuration.brakenRevamp.Value)
                    {
                        foreach (FlowermanAI brakenTarget in targets)
                        {
                            var revamp = brakenTarget.gameObject.GetComponent<BrakenRevamp>();
                            // Returning ends the whole method, so Brackens later in the array are
                            // not processed either.
                            if (!revamp) return;

                            var players = __instance.roundManager.playersManager.allPlayerScripts;
                            // The search starts at 100 units, so players that far or farther are
                            // never picked. If nobody is closer, player stays null and closest
                            // stays 100, which fails both 7-unit tests below.
                            var closest = 100f;
                            PlayerControllerB player = null;
                            foreach (var play in players)
                            {
                                if (play != null)
                                {
                                    if (Vector3.Distance(__instance.gameObject.transform.position, play.gameObject.transform.position) < closest)
                                    {
                                        closest = Vector3.Distance(__instance.gameObject.transform.position, play.gameObject.transform.position);
                                        player = play;
                                    }
                                }
                            }
                            if (player != null)
                            {
                                Diversity.mls.LogInfo("Closest player from breaker box is: " + player.gameObject.name);
                            }

                            // For example, with a cap of 3, angerLevel 2 and the nearest player 5
                            // units away, the level becomes 3. Another switch then leaves it at 3.
                            if (revamp.angerLevel < angerMax && closest < 7f)
                            {
                                revamp.angerLevel++;
                            }
                            // Every client raises the level, but only the box's owner runs
                            // CheckAnger.
                            if (__instance.IsOwner && closest < 7f)
                            {
                                revamp.CheckAnger(target, __instance.roundManager, player);
                            }
                        }
                    }
                }
            }
        }
    }
}
