/*
 * Drives the HUD blindness overlay for a steam valve. TriggerBlind sets HUDManagerRevamp's
 * intensity to full and shows the overlay for the first player it is called with. After half a
 * second without another trigger, Update fades the intensity to zero. It then hides the overlay
 * and hands the rest of the fade to that player's PlayerRevamp.
 */
using Diversity.Player;
using GameNetcodeStuff;
using UnityEngine;

namespace Diversity.Misc
{
    /// <summary>
    /// Added to the <see cref="SteamValveHazard"/>: a burst valve blinds the player near it
    /// </summary>
    public class SteamLeakRevamp : MonoBehaviour
    {
        private PlayerControllerB blinded;
        private float timeSinceBlind;

        public void TriggerBlind(PlayerControllerB player)
        {
            if (!HUDManagerRevamp.Instance) return;

            timeSinceBlind = 0f;
            HUDManagerRevamp.Instance.blindnessIntensity = 1f;
            // While someone is already blinded, a new call only resets the timer and intensity;
            // the first player stays the one tracked.
            if (blinded == null)
            {
                blinded = player;
                HUDManagerRevamp.Instance.blindnessHud.SetActive(true);
                HUDManagerRevamp.Instance.blindnessHud.GetComponent<Animator>().SetBool("Visible", true);
                Diversity.mls.LogInfo($"{player.playerUsername} is blinded by steam.");
            }
        }

        private void Update()
        {
            if (blinded == null) return;

            // Fades once away from the valve
            timeSinceBlind += Time.deltaTime;
            if (timeSinceBlind < 0.5f) return;
            HUDManagerRevamp hud = HUDManagerRevamp.Instance;
            // Moving by deltaTime / 2 takes the intensity from 1 to 0 in two seconds.
            hud.blindnessIntensity = Mathf.MoveTowards(hud.blindnessIntensity, 0f, Time.deltaTime / 2f);
            if (hud.blindnessIntensity <= 0f)
            {
                Animator animator = hud.blindnessHud.GetComponent<Animator>();
                animator.SetBool("Visible", false);
                PlayerRevamp playerRevamp = blinded.gameObject.GetComponent<PlayerRevamp>();
                if (playerRevamp) playerRevamp.StartCoroutine(playerRevamp.WaitFade(animator));
                // Clearing blinded stops Update and lets the next trigger show the overlay again.
                blinded = null;
            }
        }
    }
}
