/*
 * Postfixes on MouthDogAI.Start and RadarBoosterItem.Start add each instance to the matching list
 * on StartOfRoundRevamp.Instance.
 */
using Diversity.Misc;
using HarmonyLib;

namespace Diversity.Patches
{
    /// <summary>
    /// Keeps the round's dogs and radar boosters in <see cref="StartOfRoundRevamp"/>
    /// </summary>
    [HarmonyPatch]
    internal class RoundObjectsPatch
    {
        [HarmonyPatch(typeof(MouthDogAI), nameof(MouthDogAI.Start))]
        [HarmonyPostfix]
        private static void DogStart(MouthDogAI __instance)
        {
            // StartOfRoundRevamp.Instance must exist before any dog or radar booster starts. This
            // code only ever adds entries.
            StartOfRoundRevamp.Instance.currentDogs.Add(__instance);
        }

        [HarmonyPatch(typeof(RadarBoosterItem), nameof(RadarBoosterItem.Start))]
        [HarmonyPostfix]
        private static void RadarBoosterStart(RadarBoosterItem __instance)
        {
            StartOfRoundRevamp.Instance.radarBoosters.Add(__instance);
        }
    }
}
