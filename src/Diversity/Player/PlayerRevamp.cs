/*
 * Keeps one player's conditions and the plug-in's flags for that player. ApplyConditions rolls a
 * chance and maps the damage type to a condition, and legs and arms go from fractured to broken.
 * Adding a condition clears updated, so the next Update runs ApplyEffects, which reapplies every
 * listed condition; HUD elements change only on the local player's client. Each frame Update also
 * amplifies insanity gains, flickers the saved helmet light while haunted and can force the camera
 * to look at a point. KidnapSequence moves the player into the Bracken's rooms and later releases
 * its chasers.
 */
using System.Collections;
using System.Collections.Generic;
using Diversity.Misc;
using Diversity.Monsters;
using GameNetcodeStuff;
using UnityEngine;

namespace Diversity.Player
{
    /// <summary>
    /// Added to every <see cref="PlayerControllerB"/>: the player's conditions and the plug-in's state of the player
    /// </summary>
    public class PlayerRevamp : MonoBehaviour
    {
        public enum Condition
        {
            Bleeding,
            FracturedLeg,
            BrokenLeg,
            FracturedArm,
            BrokenArm,
            Concussed
        }

        public bool isHaunted = false;
        public bool inStairs = false;
        public bool dressGirlHaunt = false;
        public bool kidnapped = false;
        /// <summary>
        /// A dirty flag: while false, the next Update runs ApplyEffects. It starts false, so
        /// conditions present at spawn are applied on the first frame.
        /// </summary>
        public bool updated = false;
        public bool sinkingFromWalker = false;
        public bool forceLook = false;

        public Light lastLight;
        public Vector3 forceLookPosition;
        /// <summary>
        /// 1 adds nothing to insanity gains; values above 1 speed them up and values below 1 slow
        /// them down.
        /// </summary>
        public float insaneMultiplier = 1f;

        public List<Condition> conditions = new List<Condition>();
        public List<GameObject> nearbySounds = new List<GameObject>();

        // The chance a hit leaves its condition, raised by the multiplier
        private const float conditionChance = 0.25f;
        private const float fadeTime = 1f;

        private PlayerControllerB player;
        private float lastInsanity;
        /// <summary>
        /// Below 0 means no original light intensity is saved.
        /// </summary>
        private float lightIntensity = -1f;

        private void Awake()
        {
            player = gameObject.GetComponent<PlayerControllerB>();
        }

        private void Update()
        {
            if (!updated)
            {
                ApplyEffects();
                updated = true;
            }

            // Insanity grows faster the more the Walker touched the player
            if (player.insanityLevel > lastInsanity)
            {
                // Only increases are scaled, and the result is capped at maxInsanityLevel.
                // Example: last frame 10, now 12, multiplier 1.5 gives 12 + 2 × 0.5 = 13. Because
                // lastInsanity stores the scaled value, the extra is not counted again on the next
                // frame.
                player.insanityLevel = Mathf.Min(player.maxInsanityLevel, player.insanityLevel + (player.insanityLevel - lastInsanity) * (insaneMultiplier - 1f));
            }
            lastInsanity = player.insanityLevel;

            // The helmet light flickers as a haunted flashlight does
            if (lastLight)
            {
                if (isHaunted)
                {
                    // The original intensity is saved on the first haunted frame. Each frame after
                    // that picks a random value from 0 up to it, and when the haunt ends the saved
                    // value is restored and the marker reset to -1.
                    if (lightIntensity < 0f) lightIntensity = lastLight.intensity;
                    lastLight.intensity = Random.Range(0f, lightIntensity);
                }
                else if (lightIntensity >= 0f)
                {
                    lastLight.intensity = lightIntensity;
                    lightIntensity = -1f;
                }
            }

            if (forceLook)
            {
                // Overrides the camera's rotation every frame while forceLook stays set.
                player.gameplayCamera.transform.LookAt(forceLookPosition);
            }
        }

        /// <summary>
        /// A hit may leave a condition, more likely the larger the multiplier
        /// </summary>
        public void ApplyConditions(DamageType type, float multiplier)
        {
            // A hit leaves a condition with probability 0.25 × multiplier. Multiplier 2 gives
            // about 50%, 4 or more always succeeds, and 0 almost never does.
            if (Random.value > conditionChance * multiplier) return;

            switch (type)
            {
                case DamageType.Mauled:
                    AddCondition(Condition.Bleeding);
                    break;
                case DamageType.Bitten:
                    // Bites work on the legs and burns on the arms, each going first to fractured
                    // and then to broken.
                    Worsen(Condition.FracturedLeg, Condition.BrokenLeg);
                    break;
                case DamageType.Burned:
                    Worsen(Condition.FracturedArm, Condition.BrokenArm);
                    break;
                case DamageType.Concussed:
                    AddCondition(Condition.Concussed);
                    break;
            }
        }

        private void Worsen(Condition fractured, Condition broken)
        {
            // A fractured limb becomes broken. A broken limb is left as it is, and neither a
            // second break nor a return to fractured happens.
            if (conditions.Contains(fractured))
            {
                conditions.Remove(fractured);
                if (player == GameNetworkManager.Instance.localPlayerController)
                {
                    // On the local client the fractured icon fades out, and WaitFade hides it a
                    // second later unless it was shown again.
                    Animator animator = GetHud(fractured).GetComponent<Animator>();
                    animator.SetBool("Visible", false);
                    StartCoroutine(WaitFade(animator));
                }
                AddCondition(broken);
            }
            else if (!conditions.Contains(broken))
            {
                AddCondition(fractured);
            }
        }

        private void AddCondition(Condition condition)
        {
            // Duplicates are ignored without logging and without setting the dirty flag.
            if (conditions.Contains(condition)) return;
            conditions.Add(condition);
            updated = false;
            Diversity.mls.LogInfo($"{player.playerUsername} is now {condition}.");
        }

        private void ApplyEffects()
        {
            // Reapplies all conditions each time, not only the new one, so the settings below are
            // written again for conditions already present.
            foreach (Condition condition in conditions)
            {
                if (player == GameNetworkManager.Instance.localPlayerController)
                {
                    GameObject hud = GetHud(condition);
                    hud.SetActive(true);
                    hud.GetComponent<Animator>().SetBool("Visible", true);
                }

                switch (condition)
                {
                    case Condition.Bleeding:
                        player.bleedingHeavily = true;
                        break;
                    case Condition.FracturedLeg:
                    case Condition.BrokenLeg:
                        bool broken = condition == Condition.BrokenLeg;
                        player.playerBodyAnimator.SetBool("Limp", true);
                        // Worsen removes the fractured leg before adding the broken one, so only
                        // one of the two sets these values: jump force 10 and slowdown 1.25 when
                        // fractured, 7 and 1.5 when broken.
                        player.jumpForce = broken ? 7f : 10f;
                        player.isMovementHindered = 1;
                        player.hinderedMultiplier = broken ? 1.5f : 1.25f;
                        break;
                    case Condition.Concussed:
                        if (player == GameNetworkManager.Instance.localPlayerController)
                        {
                            // A fixed strength, set only on the local client, where
                            // HUDManagerRevamp copies it into the glitch pass.
                            HUDManagerRevamp.Instance.concussedIntensity = 0.5f;
                        }
                        break;
                }
            }
        }

        private static GameObject GetHud(Condition condition)
        {
            HUDManagerRevamp hud = HUDManagerRevamp.Instance;
            switch (condition)
            {
                case Condition.Bleeding: return hud.bleedingHud;
                case Condition.FracturedLeg: return hud.fracturedLegHud;
                case Condition.BrokenLeg: return hud.brokenLegHud;
                case Condition.FracturedArm: return hud.fracturedArmHud;
                case Condition.BrokenArm: return hud.brokenArmHud;
                // The default covers Concussed.
                default: return hud.concussedHud;
            }
        }

        /// <summary>
        /// After the fade-out, the HUD element is hidden
        /// </summary>
        public IEnumerator WaitFade(Animator animator)
        {
            yield return new WaitForSeconds(fadeTime);
            // Checks Visible again, so an element shown again during the fade stays active.
            if (!animator.GetBool("Visible"))
            {
                animator.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Caught by the Bracken: after its kill animation the player is in its rooms, and its chasers set off
        /// </summary>
        public IEnumerator KidnapSequence()
        {
            // Waits 1.5 seconds before moving the player.
            yield return new WaitForSeconds(1.5f);

            StartOfRoundRevamp rooms = StartOfRoundRevamp.Instance;
            player.TeleportPlayer(rooms.roomsStart);
            // Sets the game's flag for the local player's death to true.
            StartOfRound.Instance.allowLocalPlayerDeath = true;
            rooms.ambience.clip = DiversitySoundManager.GetRandomAudioClipByType(DiversitySoundManager.SoundType.Ambience);
            rooms.ambience.enabled = true;
            rooms.ambience.Play();
            Diversity.mls.LogInfo($"{player.playerUsername} is in the Bracken's rooms.");

            // A head start
            yield return new WaitForSeconds(5f);
            // After a 5 second head start, every BrackenV2 found in the scene is set moving, not
            // only one tied to this player.
            foreach (BrackenV2 bracken in FindObjectsOfType<BrackenV2>())
            {
                bracken.move = true;
            }
        }
    }
}
