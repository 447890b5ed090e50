using GameNetcodeStuff;
using UnityEngine;

namespace Diversity.Misc
{
    /// <summary>
    /// A scare on the stairs: shows the walker figure once, when the local player walks into it
    /// </summary>
    public class StairJumpscare : MonoBehaviour
    {
        public bool triggered = false;
        public GameObject walker;

        private void OnTriggerEnter(Collider other)
        {
            if (triggered) return;
            PlayerControllerB player = other.gameObject.GetComponent<PlayerControllerB>();
            if (player == null || player != StartOfRound.Instance.localPlayerController) return;

            triggered = true;
            walker.SetActive(true);
            AudioSource scare = gameObject.GetComponent<AudioSource>();
            if (scare) scare.Play();
            Diversity.mls.LogInfo($"Jumpscare {gameObject.name} triggered.");
        }
    }
}
