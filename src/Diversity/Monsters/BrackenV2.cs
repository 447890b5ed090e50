/*
 * Trigger-driven mover: while move is set it travels along its own forward axis at 8 units per
 * second, frame-rate independent through Time.deltaTime. When it touches a player's physics box it
 * kills that player and disables the StartOfRoundRevamp ambience, and when it touches a room
 * collider it switches off that room's lights Animator bool.
 */
using Diversity.Misc;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace Diversity.Monsters
{
    public class BrackenV2 : MonoBehaviour
    {
        public bool move = false;

        private void OnTriggerEnter(Collider col)
        {
            Diversity.mls.LogInfo("BrakenV2 collided with: " + col.gameObject.name);
            if (col.gameObject.name == "PlayerPhysicsBox") {
                PlayerControllerB player = col.transform.parent.GetComponent<PlayerControllerB>();
                Diversity.mls.LogInfo("BrakenV2 collided with a player!");
                player.KillPlayer(Vector3.back * 4f, false, CauseOfDeath.Unknown);

                // Ambience is switched off only when the round object carries the
                // StartOfRoundRevamp companion.
                StartOfRoundRevamp instance = StartOfRound.Instance.gameObject.GetComponent<StartOfRoundRevamp>();
                if (!instance) return;

                instance.ambience.enabled = false;
            }
            else if (col.gameObject.name == "RoomCollider")
            {
                Animator roomAnimator = col.gameObject.transform.parent.GetComponent<Animator>();
                if (!roomAnimator) return;

                roomAnimator.SetBool("lights", false);
            }
        }

        private void Update() {
            if (move) {
                transform.Translate(Vector3.forward * 8f * Time.deltaTime);
            }
        }
    }
} 
