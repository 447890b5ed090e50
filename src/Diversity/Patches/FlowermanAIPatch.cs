/*
 * Changes the Bracken through Harmony patches on FlowermanAI. Start attaches a BrakenRevamp and a
 * child "CreatureSpeech" object holding a non-looping 2D AudioSource with a bundled clip.
 * killAnimation hands that clip to BrakenRevamp.TransmitWalkie. When the brakenSpace setting is
 * on, OnCollideWithPlayer starts a kidnap, either at once or through WaitForBrackenToKill in
 * snatch-compatibility mode. Both paths run the same steps: mark the Bracken as kidnapped, start
 * the player's KidnapSequence, have the owner send KidnapServerRpc, stop local death, hide the map
 * dot and reset the animation.
 */
using Diversity.Monsters;
using HarmonyLib;
using UnityEngine;
using Diversity.Player;
using System.Collections;
using GameNetcodeStuff;
using Diversity.Misc;

namespace Diversity.Patches
{
    [HarmonyPatch(typeof(FlowermanAI))]
    internal class FlowermanAIPatch
    {
        // --- Patches FlowermanAI to change the Braken's functionality --- //

        [HarmonyPatch(typeof(FlowermanAI), nameof(FlowermanAI.Start))]
        [HarmonyPrefix]
        public static void Start(FlowermanAI __instance)
        {
            if (Configuration.brakenRevamp.Value)
            {
                BrakenRevamp bracken = __instance.gameObject.GetComponent<BrakenRevamp>();
                if (!bracken)
                {
                    __instance.gameObject.AddComponent<BrakenRevamp>();
                    Diversity.mls.LogInfo("Added BrakenRevamp to: " + __instance.gameObject.name);
                }
                // killAnimation finds this child by the exact name "CreatureSpeech", so the two
                // names must match.
                GameObject creatureAlert = new GameObject("CreatureSpeech");
                AudioSource creatureSpeech = creatureAlert.AddComponent<AudioSource>();
                creatureSpeech.loop = false;
                creatureSpeech.enabled = true;
                creatureSpeech.playOnAwake = false;
                creatureSpeech.volume = 1f;
                // A spatial blend of 0 makes the sound fully 2D, so it plays at the same volume
                // whatever the distance. With playOnAwake off, it only plays when something
                // triggers it.
                creatureSpeech.spatialBlend = 0f;
                // The path must match the asset's name in the bundle; if nothing is found there,
                // the clip stays null.
                creatureSpeech.clip = Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/bracken/you're next.mp3");
                creatureAlert.transform.SetParent(__instance.gameObject.transform);

                Diversity.mls.LogInfo("Added CreatureSpeech to: " + __instance.gameObject.name);
            }
        }

        [HarmonyPatch(typeof(FlowermanAI), nameof(FlowermanAI.killAnimation))]
        [HarmonyPostfix]
        static void killAnimation(FlowermanAI __instance)
        {
            if (Configuration.brakenRevamp.Value)
            {
                // The clip is only sent while the kill animation has a player target.
                if (__instance.inSpecialAnimationWithPlayer != null)
                {
                    Transform alert = __instance.gameObject.transform.Find("CreatureSpeech");
                    if (!alert) return;

                    AudioSource aud = alert.GetComponent<AudioSource>();
                    BrakenRevamp braken = __instance.gameObject.GetComponent<BrakenRevamp>();
                    if (!braken) return;

                    // Only the clip is passed on; this AudioSource is not played here.
                    braken.TransmitWalkie(aud.clip);
                }
            }
        }

        [HarmonyPatch(typeof(FlowermanAI), nameof(FlowermanAI.OnCollideWithPlayer))]
        [HarmonyPrefix]
        static void OnCollideWithPlayer(FlowermanAI __instance, Collider other)
        {
            if (Configuration.brakenSpace.Value)
            {
                // In snatch-compatibility mode the kidnap waits for the game's kill to progress
                // instead of starting on contact.
                if (Configuration.brakenSnatchCompatibility.Value)
                {
                    __instance.StartCoroutine(WaitForBrackenToKill(__instance, other));
                }
                else
                {
                    BrakenRevamp revamp = __instance.gameObject.GetComponent<BrakenRevamp>();
                    StartOfRoundRevamp sceneRevamp = StartOfRound.Instance.gameObject.GetComponent<StartOfRoundRevamp>();
                    PlayerControllerB playerControllerB = __instance.MeetsStandardPlayerCollisionConditions(other, __instance.inKillAnimation || __instance.startingKillAnimationLocalClient || __instance.carryingPlayerBody, false);
                    if (playerControllerB != null)
                    {
                        if (revamp)
                        {
                            // The kidnapped flag allows one kidnap per Bracken; once it is true,
                            // later collisions skip everything below.
                            if (!revamp.kidnapped)
                            {
                                revamp.kidnapped = true;
                                if (sceneRevamp)
                                {
                                    var pRevamp = playerControllerB.gameObject.GetComponent<PlayerRevamp>();
                                    if (pRevamp != null)
                                    {
                                        // The coroutine runs on the player's component, so its
                                        // lifetime follows the player object rather than the
                                        // Bracken.
                                        pRevamp.StartCoroutine(pRevamp.KidnapSequence());
                                        // Only the owner sends the RPC, so the server gets one
                                        // request per kidnap instead of one from every client.
                                        if (__instance.IsOwner)
                                        {
                                            sceneRevamp.KidnapServerRpc(playerControllerB.playerClientId);
                                        }
                                        // This flag lives on StartOfRound and is cleared on every
                                        // client that runs this code, not only on the caught
                                        // player's client.
                                        StartOfRound.Instance.allowLocalPlayerDeath = false;
                                        // The lookup depends on the player hierarchy having
                                        // Misc/MapDot; if either name is missing, Find returns
                                        // null and this line throws.
                                        playerControllerB.gameObject.transform.Find("Misc").Find("MapDot").gameObject.SetActive(false);
                                        revamp.ResetAnimation(__instance);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Kidnaps only if the Bracken actually kills. First it waits until a body is carried, then
        /// until the neck-crack audio plays or the body is dropped. It continues only if both are
        /// still true, so dropping the body before the crack cancels the kidnap. If the collision
        /// check fails, it ends at once.
        /// </summary>
        public static IEnumerator WaitForBrackenToKill(FlowermanAI __instance, Collider other)
        {
            BrakenRevamp braken = __instance.gameObject.GetComponent<BrakenRevamp>();
            StartOfRoundRevamp revamp = StartOfRound.Instance.gameObject.GetComponent<StartOfRoundRevamp>();

            PlayerControllerB playerControllerB = __instance.MeetsStandardPlayerCollisionConditions(other, __instance.inKillAnimation || __instance.startingKillAnimationLocalClient || __instance.carryingPlayerBody, false);
            if (playerControllerB != null)
            {
                // If the Bracken never carries a body, this wait lasts as long as the Bracken's
                // coroutines keep running.
                yield return new WaitUntil(() => __instance.carryingPlayerBody);
                yield return new WaitUntil(() => __instance.crackNeckAudio.isPlaying || !__instance.carryingPlayerBody);
                if (__instance.crackNeckAudio.isPlaying && __instance.carryingPlayerBody)
                {
                    if (braken)
                    {
                        if (!braken.kidnapped)
                        {
                            braken.kidnapped = true;
                            if (revamp)
                            {
                                var pRevamp = playerControllerB.gameObject.GetComponent<PlayerRevamp>();

                                if (pRevamp != null)
                                {
                                    pRevamp.StartCoroutine(pRevamp.KidnapSequence());
                                    if (__instance.IsOwner)
                                    {
                                        revamp.KidnapServerRpc(playerControllerB.playerClientId);
                                    }
                                    StartOfRound.Instance.allowLocalPlayerDeath = false;
                                    playerControllerB.gameObject.transform.Find("Misc").Find("MapDot").gameObject.SetActive(false);
                                    braken.ResetAnimation(__instance);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
