/*
 * A Harmony postfix on HUDManager.Awake attaches one HUDManagerRevamp to the HUD's GameObject,
 * which other code reaches through HUDManagerRevamp.Instance.
 */
using Diversity.Player;
using HarmonyLib;

namespace Diversity.Patches
{
    /// <summary>
    /// Responsible to patch <see cref="HUDManager"/>
    /// </summary>
    [HarmonyPatch(typeof(HUDManager))]
    internal class HUDManagerPatch
    {
        [HarmonyPatch("Awake")]
        [HarmonyPostfix]
        private static void Awake(HUDManager __instance)
        {
            HUDManagerRevamp instance = __instance.gameObject.GetComponent<HUDManagerRevamp>();
            // The check stops a second component from being added when one is already there.
            if (!instance)
            {
                __instance.gameObject.AddComponent<HUDManagerRevamp>();
                Diversity.mls.LogInfo($"Added {nameof(HUDManagerRevamp)} to: {__instance.gameObject.name}");
            }
        }
    }
}
