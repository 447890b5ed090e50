/*
 * Changes Blob behavior through Harmony prefixes on BlobAI. When the hydrogene revamp setting is
 * on, Start gives the blob one PullObjects component and gives a BlobRevamp to each direct child
 * of "Armature" that has a BoxCollider. Each new BlobRevamp points at that same PullObjects, which
 * is also recorded in StartOfRoundRevamp's currentBlobs list. OnCollideWithPlayer runs before the
 * game's own collision handling and gives the touched player a Burned condition that grows
 * stronger as their health drops.
 */
using Diversity.Misc;
using Diversity.Monsters;
using Diversity.Player;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace Diversity.Patches
{
    [HarmonyPatch(typeof(BlobAI))]
    class BlobAIPatch
    {
        // --- Patches BlobAI to change its functionality --- //
        [HarmonyPatch(typeof(BlobAI), nameof(BlobAI.Start))]
        [HarmonyPrefix]
        static void Start(BlobAI __instance)
        {
            // If the configuration to change Blobs is on
            if (Configuration.hydrogeneRevamp.Value)
            {
                // Add the PullObjects script to every Blob spawned in
                PullObjects pull = __instance.gameObject.GetComponent<PullObjects>();
                // Looking the component up before adding it means a repeated Start reuses the
                // existing PullObjects instead of stacking a second one.
                if (!pull)
                {
                    pull = __instance.gameObject.AddComponent<PullObjects>();
                    Diversity.mls.LogInfo("Adding PullObjects to blob!");
                }
                
                // Loop through the blob's limbs or cursors
                foreach (Transform child in __instance.transform.Find("Armature"))
                {
                    // Add the blob revamp script to it
                    BlobRevamp revamp = child.gameObject.GetComponent<BlobRevamp>();
                    // Parts without a BoxCollider are skipped. Parts that already have a
                    // BlobRevamp are also skipped, so their pull link is not reassigned.
                    if (!revamp && child.gameObject.GetComponent<BoxCollider>())
                    {
                        revamp = child.gameObject.AddComponent<BlobRevamp>();
                        revamp.pull = pull;
                        Diversity.mls.LogInfo("Adding revamp to blob part!");
                    }
                }

                // Add blob to list of current blobs in level
                if (!StartOfRoundRevamp.Instance.currentBlobs.Contains(pull))
                {
                    // The Contains check keeps each blob in the list only once.
                    // StartOfRoundRevamp.Instance must already exist when a blob starts.
                    StartOfRoundRevamp.Instance.currentBlobs.Add(pull);
                }
            }
        }

        [HarmonyPatch(typeof(BlobAI), nameof(BlobAI.OnCollideWithPlayer))]
        [HarmonyPrefix]
        static void OnCollideWithPlayer(BlobAI __instance, Collider other)
        {
            // No condition is applied within 0.25 seconds of the last hit, or while the blob is
            // tamed and its anger timer has run out.
            if (__instance.timeSinceHittingLocalPlayer < 0.25f || (__instance.tamedTimer > 0f && __instance.angeredTimer < 0f))
            {
                return;
            }
            PlayerControllerB playerControllerB = __instance.MeetsStandardPlayerCollisionConditions(other, false, false);
            if (playerControllerB != null)
            {
                var player = playerControllerB.gameObject.GetComponent<PlayerRevamp>();
                if (!player) return;
                // Dividing by 100f makes this float math. At health 40 the strength is 1 + 0.6 =
                // 1.6, at full health 100 it is 1.0, and at 0 it reaches 2.0.
                player.ApplyConditions(DamageType.Burned, 1f + (1f - playerControllerB.health / 100f));
            }
        }
    }
}
