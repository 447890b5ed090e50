using GameNetcodeStuff;
using UnityEngine;

namespace Diversity.Misc
{
    /// <summary>
    /// At each end of the flight of stairs: sends the player back a flight, one floor up or down
    /// </summary>
    public class StairsFloorTrigger : MonoBehaviour
    {
        public StairsManager stairs;
        public bool goingUp = false;
        public Transform destination;

        private void OnTriggerEnter(Collider other)
        {
            PlayerControllerB player = other.gameObject.GetComponent<PlayerControllerB>();
            if (player == null || player != stairs.player || !stairs.started) return;

            player.TeleportPlayer(destination.position);
            stairs.ChangeFloor(goingUp);
        }
    }
}
