/*
 * Plays a ship speaker line whenever a new profit quota is synced, with the first sync after
 * TimeOfDay wakes using the quota clip and later ones the repeat clip.
 */
using Diversity.Misc;
using HarmonyLib;

namespace Diversity.Patches
{
    /// <summary>
    /// Responsible to patch <see cref="TimeOfDay"/>
    /// </summary>
    [HarmonyPatch(typeof(TimeOfDay))]
    internal class TimeOfDayPatch
    {
        /// <summary>
        /// Shared static flag that selects which speaker clip the next quota sync uses.
        /// </summary>
        private static bool firstQuota = true;

        // Each new game starts before its first quota
        [HarmonyPatch(typeof(TimeOfDay), "Awake")]
        [HarmonyPostfix]
        private static void Awake() {
            firstQuota = true;
        }

        [HarmonyPatch(typeof(TimeOfDay), "SyncNewProfitQuotaClientRpc")]
        [HarmonyPostfix]
        private static void SyncNewProfitQuotaClientRpc() {
            if (Configuration.speaker.Value) {
                if (firstQuota) {
                    // Cleared even when the clip is skipped because the speaker is busy, so that
                    // first quota line is not retried.
                    firstQuota = false;
                    if (!StartOfRound.Instance.speakerAudioSource.isPlaying)StartOfRound.Instance.speakerAudioSource.PlayOneShot(DiversitySoundManager.GetRandomAudioClipByType(DiversitySoundManager.SoundType.SpeakerQuota));
                    return;
                }

                // Later syncs play the repeat clip, also only when the speaker is idle.
                if (!StartOfRound.Instance.speakerAudioSource.isPlaying) StartOfRound.Instance.speakerAudioSource.PlayOneShot(DiversitySoundManager.GetRandomAudioClipByType(DiversitySoundManager.SoundType.SpeakerQuotaAgain));
            }
        }
    }
}
