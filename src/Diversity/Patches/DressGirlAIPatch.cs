/*
 * Changes the Ghost Girl through Harmony patches on DressGirlAI. Start attaches a DressGirlRevamp.
 * The Update postfix advances that component's timer by each frame's time and asks it each frame
 * whether to play a walkie-talkie line to the haunted player. When both the revamp and isolation
 * settings are on, BeginChasing and StopChasing set and clear the dressGirlHaunt flag on the
 * haunted player's PlayerRevamp. StopChasing also stops the bypass sound and stops and deletes
 * every audio listed in DiversitySoundManager.currentGirlAudios.
 */
using Diversity.Misc;
using Diversity.Monsters;
using Diversity.Player;
using HarmonyLib;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Diversity.Patches
{
    [HarmonyPatch(typeof(DressGirlAI))]
    internal class DressGirlAIPatch
    {
        // --- Patches DressGirlAI to change the Ghost Girl's functionality --- //
        [HarmonyPatch(typeof(DressGirlAI), nameof(DressGirlAI.Start))]
        [HarmonyPrefix]
        static void Start(DressGirlAI __instance)
        {
            // If the configuration to change the Ghost Girl is on
            if (Configuration.dressGirlRevamp.Value)
            {
                // Add the revamp to the girl
                DressGirlRevamp girl = __instance.gameObject.GetComponent<DressGirlRevamp>();
                if (!girl)
                {
                    __instance.gameObject.AddComponent<DressGirlRevamp>();
                    Diversity.mls.LogInfo("Added DressGirlRevamp to: " + __instance.gameObject.name);
                }
            }
        }

        // Keeps track of when to transmit the girl's "walkie talkie" lines
        [HarmonyPatch(typeof(DressGirlAI), nameof(DressGirlAI.Update))]
        [HarmonyPostfix]
        static void Update(DressGirlAI __instance)
        {
            if (Configuration.dressGirlRevamp.Value)
            {
                DressGirlRevamp girl = __instance.gameObject.GetComponent<DressGirlRevamp>();
                if (girl)
                {
                    // Only the timer is advanced here; TryWalkieTalkie uses it to decide when a
                    // line plays, and it may receive a null hauntingPlayer.
                    girl.timeElapsed += Time.deltaTime;
                    girl.TryWalkieTalkie(__instance.hauntingPlayer);
                }
            }
        }

        [HarmonyPatch(typeof(DressGirlAI), nameof(DressGirlAI.BeginChasing))]
        [HarmonyPostfix]
        static void BeginChasing(DressGirlAI __instance)
        {
            if (Configuration.dressGirlRevamp.Value && Configuration.dressGirlIsolation.Value)
            {
                // hauntingPlayer is null when no one is being haunted, and returning avoids
                // calling GetComponent on null.
                if (__instance.hauntingPlayer == null) return;

                var player = __instance.hauntingPlayer.GetComponent<PlayerRevamp>();
                if (!player) return;
                player.dressGirlHaunt = true;
            }
        }

        [HarmonyPatch(typeof(DressGirlAI), nameof(DressGirlAI.StopChasing))]
        [HarmonyPostfix]
        static void StopChasing(DressGirlAI __instance)
        {
            if (Configuration.dressGirlRevamp.Value && Configuration.dressGirlIsolation.Value)
            {
                if (__instance.hauntingPlayer == null) return;

                var player = __instance.hauntingPlayer.GetComponent<PlayerRevamp>();
                if (!player) return;
                player.dressGirlHaunt = false;
                DiversitySoundManager.StopSoundBypass();

                if (DiversitySoundManager.Instance.currentGirlAudios.Count > 0)
                {
                    // ToList iterates over a copy, so removing items from the real list inside the
                    // loop does not throw an InvalidOperationException.
                    foreach (var aud in DiversitySoundManager.Instance.currentGirlAudios.ToList())
                    {
                        // Each clip's playback is stopped, then the clip goes to DeleteAudio, then
                        // it is dropped from the list.
                        aud.GetComponent<AudioSource>().Stop();
                        DiversitySoundManager.DeleteAudio(aud);
                        DiversitySoundManager.Instance.currentGirlAudios.Remove(aud);
                    }
                }
            }
        }
    }
}
