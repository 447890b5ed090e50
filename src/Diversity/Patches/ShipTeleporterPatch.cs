/*
 * Attaches a ShipTeleporterRevamp component to each ship teleporter before the game's Awake runs.
 * It is added only when the object has none, so repeated Awake calls never stack copies.
 */
using Diversity.Misc;
using HarmonyLib;
using UnityEngine;

namespace Diversity.Patches
{
    [HarmonyPatch(typeof(ShipTeleporter))]
    internal class ShipTeleporterPatch
    {
        [HarmonyPatch(typeof(ShipTeleporter), "Awake")]
        [HarmonyPrefix]
        private static void Awake(ShipTeleporter __instance)
        {
            ShipTeleporterRevamp shipTeleporterRevamp = __instance.gameObject.GetComponent<ShipTeleporterRevamp>();

            if (!shipTeleporterRevamp)
            {
                __instance.gameObject.AddComponent<ShipTeleporterRevamp>();
            }
        }
    }
}
