using Diversity.Misc;
using HarmonyLib;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Diversity.Patches
{
    [HarmonyPatch(typeof(GrabbableObject))]
    internal class GrabbableObjectPatch
    {
        // --- Patches GrabbableObject to improve Blob interactions --- //
        // Each object keeps its own time since its last check
        static ConditionalWeakTable<GrabbableObject, StrongBox<float>> interval = new ConditionalWeakTable<GrabbableObject, StrongBox<float>>();

        // Used to remove a prop if it gets picked up
        [HarmonyPatch(typeof(GrabbableObject), nameof(GrabbableObject.Update))]
        [HarmonyPrefix]
        static void Update(GrabbableObject __instance)
        {
            // Entries go away when their object is garbage collected, so the table does not keep
            // items alive.
            StrongBox<float> elapsed = interval.GetOrCreateValue(__instance);
            elapsed.Value += Time.deltaTime;
            // Checked every 0.25 s per object; at 60 fps that is about once every 15 frames.
            if (elapsed.Value >= 0.25f)
            {
                // When things are being grabbed
                foreach (PullObjects blob in StartOfRoundRevamp.Instance.currentBlobs.ToList())
                {
                    // Make sure nothing is null
                    if (blob == null) continue;
                    if (blob.gameObject == null) continue;
                    // Measured to the blob's origin; a prop within 1 unit stays listed as being
                    // pulled in.
                    var distance = Vector3.Distance(__instance.transform.position, blob.transform.position);

                    // When it grabs a prop, but its not pulling it in
                    if (blob.props.Contains(__instance.gameObject) && distance > 1f)
                    {
                        // Remove it
                        blob.props.Remove(__instance.gameObject);
                    }
                }
                // Reset to zero after a check, so time past 0.25 s is not carried over.
                elapsed.Value = 0f;
            }
        }
    }
}
