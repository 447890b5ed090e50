/*
 * Lets a Bracken's aura control flashlights when the brakenRevamp setting is on. Start attaches a
 * FlashlightRevamp. The Update postfix overwrites the bulb intensity with that component's
 * currentIntensity while its haunted flag is true. wasHaunted and timeElapsed are static, so all
 * flashlights share them.
 */
using Diversity.Items;
using HarmonyLib;
using UnityEngine;

namespace Diversity.Patches
{
    [HarmonyPatch(typeof(FlashlightItem))]
    public class FlashlightPatch : MonoBehaviour
    {
        static bool wasHaunted;
        static float timeElapsed;
        [HarmonyPatch(typeof(FlashlightItem), nameof(FlashlightItem.Update))]
        [HarmonyPostfix]
        static void Update(FlashlightItem __instance)
        {
            // If the flashlight is being regulated by a braken's aura
            if (Configuration.brakenRevamp.Value)
            {
                var target = __instance.gameObject.GetComponent<FlashlightRevamp>();
                if (!target) return;
                if (target.haunted)
                {
                    if (!wasHaunted) wasHaunted = true;
                    // Because this is a postfix, the value set here replaces whatever the game's
                    // Update set this frame.
                    __instance.flashlightBulb.intensity = target.currentIntensity;
                    timeElapsed = 0f;
                }
                else
                {
                    // Every non-haunted flashlight adds its frame time here, and any haunted one
                    // resets the total. With several flashlights, the one-second mark can
                    // therefore come sooner than one real second.
                    timeElapsed += Time.deltaTime;
                    if (timeElapsed >= 1f)
                    {
                        wasHaunted = false;
                    }
                }
            }
        }

        // Add the flashlight revamp component
        [HarmonyPatch(typeof(FlashlightItem), nameof(FlashlightItem.Start))]
        [HarmonyPrefix]
        public static void Start(FlashlightItem __instance)
        {
            if (Configuration.brakenRevamp.Value)
            {
                var flashlight = __instance.gameObject.GetComponent<FlashlightRevamp>();
                if (!flashlight)
                {
                    __instance.gameObject.AddComponent<FlashlightRevamp>();
                    Diversity.mls.LogInfo("Added FlashlightRevamp to: " + __instance.gameObject.name);
                }
            }
        }
    }
}
