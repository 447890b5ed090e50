/*
 * Hooks into the round controller to add the walker enemy to each level that lacks it, attach the
 * StartOfRoundRevamp companion, and swap the ship speaker clips. It also builds a hidden red
 * notice on the map screen, plays a one-off speaker line when a tracked dog comes near the ship,
 * and undoes player and HUD effects at game end. The Awake prefix adds the companion before the
 * game's own Awake runs, and the later patches reach it through StartOfRoundRevamp.Instance or
 * GetComponent. A last prefix adds the walker to the QuickMenuManager debug enemy list.
 */
using Diversity.Misc;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;
using System.Linq;
using Diversity.Player;
using Diversity.Monsters;
using System.Collections.Generic;
using System;
using Random = UnityEngine.Random;

namespace Diversity.Patches
{
    /// <summary>
    /// Responsible to patch <see cref="StartOfRound"/>
    /// </summary>
    [HarmonyPatch(typeof(StartOfRound))]
    internal class StartOfRoundPatch
    {
        private static bool disabled;
        /// <summary>
        /// Seconds of frame time summed by the Update prefix; nothing here resets it, so once it
        /// reaches 1 the dog check runs every frame.
        /// </summary>
        private static float interval;

        /// <summary>
        /// Handle <see cref="StartOfRound"/> Awake
        /// </summary>
        [HarmonyPatch("Awake")]
        [HarmonyPostfix]
        private static void Awake(StartOfRound __instance)
        {
            if (Configuration.walker.Value)
            {
                foreach (var lvl in __instance.levels)
                {
                    // The try sits inside the loop, so a level that throws is logged and the
                    // remaining levels are still processed.
                    try
                    {

                        // Running this postfix again over the same levels adds no duplicate walker
                        // entry.
                        if (lvl.Enemies.All(x => x.enemyType != Diversity.longBoiType))
                        {
                            // Rarity is the configured chance clamped into 0..100, for example a
                            // setting of 150 becomes 100 and -5 becomes 0; the log line repeats
                            // the same clamp so it reports the stored value.
                            lvl.Enemies.Add(new SpawnableEnemyWithRarity()
                            {
                                enemyType = Diversity.longBoiType,
                                rarity = Mathf.Clamp(Configuration.walkerChance.Value, 0, 100)
                            });
                            Diversity.mls.LogInfo($"Added {Diversity.longBoiType.enemyName} to {lvl.PlanetName} with chance of {Mathf.Clamp(Configuration.walkerChance.Value, 0, 100)} (inside)");
                        }
                    }
                    catch (Exception e)
                    {
                        Diversity.mls.LogError($"Failed to add enemy to {lvl.PlanetName}!\n{e}");
                    }
                }
            }
        }

        /// <summary>
        /// Handle <see cref="StartOfRound"/> Awake
        /// </summary>
        [HarmonyPatch("Awake")]
        [HarmonyPrefix]
        private static void AwakePre(StartOfRound __instance)
        {


            // As a prefix this runs before the game's Awake and the Awake postfix, so the
            // companion already exists for them; looking it up first keeps the object from getting
            // a second copy.
            StartOfRoundRevamp instance = __instance.gameObject.GetComponent<StartOfRoundRevamp>();

            if (!instance)
            {
                __instance.gameObject.AddComponent<StartOfRoundRevamp>();

                Diversity.mls.LogInfo(
                    $"Added {nameof(StartOfRoundRevamp)} to: {__instance.gameObject.name}");
            }

        }

        /// <summary>
        /// Handle <see cref="StartOfRound"/> Start
        /// </summary>
        [HarmonyPatch("Start")]
        [HarmonyPrefix]
        private static void Start(StartOfRound __instance)
        {
            if (Configuration.speaker.Value)
            {
                // Reseeding with the map seed before each pick makes every pick start from the
                // same random state for a given seed, instead of depending on how many draws came
                // before it.
                Random.InitState(__instance.randomMapSeed);
                // The intro speech gets the welcome clip here; the ResetShip prefix swaps in the
                // return clip instead.
                __instance.shipIntroSpeechSFX = DiversitySoundManager.GetRandomAudioClipByType(DiversitySoundManager.SoundType.SpeakerWelcome);
                Random.InitState(__instance.randomMapSeed);
                __instance.zeroDaysLeftAlertSFX = DiversitySoundManager.GetRandomAudioClipByType(DiversitySoundManager.SoundType.SpeakerDays);
                Random.InitState(__instance.randomMapSeed);
                __instance.firedVoiceSFX = DiversitySoundManager.GetRandomAudioClipByType(DiversitySoundManager.SoundType.SpeakerEject);
            }

            if (Configuration.brakenSpace.Value)
            {
                // Takes the parent of the map screen's player-name label, so the notice joins that
                // UI hierarchy and, with a local position of zero, sits at that parent's origin.
                var mapScreen = __instance.mapScreenPlayerName.gameObject.transform.parent.gameObject;
                GameObject errorText = new("ErrorText");
                errorText.layer = 14;
                // RectTransform and CanvasRenderer are added before TextMeshProUGUI, which draws
                // through them as a UI text element.
                errorText.AddComponent<RectTransform>();
                errorText.AddComponent<CanvasRenderer>();

                TMPro.TextMeshProUGUI mesh = errorText.AddComponent<TMPro.TextMeshProUGUI>();
                // Borrows the font of the first HUD control-tip line so the notice matches the
                // HUD's text.
                mesh.font = HUDManager.Instance.controlTipLines[0].font;
                mesh.fontSize = 17;
                mesh.alignment = TMPro.TextAlignmentOptions.Center;
                // Overflow lets the two-line message draw past its rect instead of being clipped.
                mesh.overflowMode = TMPro.TextOverflowModes.Overflow;
                mesh.text = "THEY ARE PAYING\nTHE PRICE";
                mesh.color = Color.red;
                mesh.enabled = true;

                errorText.transform.SetParent(mapScreen.transform);
                errorText.transform.localPosition = Vector3.zero;
                // Scaled 2x on top of font size 17, then created inactive, so it stays hidden
                // until something activates it.
                errorText.transform.localScale = new Vector3(2f, 2f, 2f);
                errorText.transform.localRotation = Quaternion.identity;
                errorText.SetActive(false);
            }
        }

        /// <summary>
        /// Handle <see cref="StartOfRound"/> ResetShip
        /// </summary>
        [HarmonyPatch("ResetShip")]
        [HarmonyPrefix]
        private static void ResetShip(StartOfRound __instance)
        {
            // Same seeded picks as the Start prefix, except the intro speech becomes the return
            // clip, so a reset ship greets with the return line rather than the welcome.
            if (Configuration.speaker.Value)
            {
                Random.InitState(__instance.randomMapSeed);
                __instance.shipIntroSpeechSFX = DiversitySoundManager.GetRandomAudioClipByType(DiversitySoundManager.SoundType.SpeakerReturn);
                Random.InitState(__instance.randomMapSeed);
                __instance.zeroDaysLeftAlertSFX = DiversitySoundManager.GetRandomAudioClipByType(DiversitySoundManager.SoundType.SpeakerDays);
                Random.InitState(__instance.randomMapSeed);
                __instance.firedVoiceSFX = DiversitySoundManager.GetRandomAudioClipByType(DiversitySoundManager.SoundType.SpeakerEject);
            }
        }




        /// <summary>
        /// Handle <see cref="StartOfRound"/> Update
        /// </summary>
        [HarmonyPatch("Update")]
        [HarmonyPrefix]
        private static void Update(StartOfRound __instance)
        {
            interval += Time.deltaTime;
            // Once dogsLinePlayed is true, no further dog checks happen.
            if (interval >= 1f && !StartOfRoundRevamp.Instance.dogsLinePlayed)
            {
                // Distances are measured from the ship animator's object, not from a player;
                // without an animator nothing is checked this frame.
                if (__instance.shipAnimator == null) return;
                Vector3 playerPosition = __instance.shipAnimator.gameObject.transform.position;
                // ToList iterates a copy, so the live dog list can change during the loop without
                // breaking the enumerator; destroyed dogs compare equal to null under Unity's
                // object equality and are skipped.
                foreach(var dog in StartOfRoundRevamp.Instance.currentDogs.ToList()) {
                    if (!dog || dog == null) continue;

                    float distance = Vector3.Distance(playerPosition, dog.transform.position);
                    // For example, a dog 30 units away qualifies and one 40 units away does not.
                    if (distance <= 35f) {
                        // While the speaker is busy or speaker clips are off, the flag stays
                        // false, so a dog in range is checked again on later frames.
                        if (!StartOfRound.Instance.speakerAudioSource.isPlaying && Configuration.speaker.Value) {
                            // Seeded like the other speaker picks; the clip then raises a noise
                            // event at the speaker with range 40 and loudness 0.9, passing whether
                            // the hangar doors are closed.
                            Random.InitState(__instance.randomMapSeed);
                            StartOfRound.Instance.speakerAudioSource.PlayOneShot(DiversitySoundManager.GetRandomAudioClipByType(DiversitySoundManager.SoundType.SpeakerDogs));
                            RoundManager.Instance.PlayAudibleNoise(StartOfRound.Instance.speakerAudioSource.transform.position, 40f, 0.9f, 0, StartOfRound.Instance.hangarDoorsClosed, 0);
                            StartOfRoundRevamp.Instance.dogsLinePlayed = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handle <see cref="StartOfRound"/> EndOfGame
        /// </summary>
        [HarmonyPatch("EndOfGame")]
        [HarmonyPostfix]
        private static void EndOfGame(StartOfRound __instance)
        {
            // Removing effects
            foreach (var player in __instance.allPlayerScripts) {
                if (player != null) {
                    PlayerRevamp comp = player.gameObject.GetComponent<PlayerRevamp>();
                    if (!comp) return;
                    // Clears the player's conditions and marks the component as not updated, then
                    // restores movement: jump force 13, no heavy bleeding, no hindrance and a
                    // hinder multiplier of 1.
                    comp.conditions.Clear();
                    comp.updated = false;
                    player.playerBodyAnimator.SetBool("Limp", false);

                    player.jumpForce = 13f;
                    player.bleedingHeavily = false;
                    player.isMovementHindered = 0;
                    player.hinderedMultiplier = 1f;

                    // These shared sound, light, dog and blob lists are cleared inside the player
                    // loop, so they are cleared once per player; clearing an already empty list
                    // has no further effect.
                    comp.nearbySounds.Clear();
                    DiversitySoundManager.Instance.current3Daudios.Clear();
                    StartOfRoundRevamp.Instance.brackenLights.Clear();
                    StartOfRoundRevamp.Instance.affectedLights.Clear();
                    StartOfRoundRevamp.Instance.steamSounds.Clear();
                    StartOfRoundRevamp.Instance.lightBuzz.Clear();
                    StartOfRoundRevamp.Instance.currentDogs.Clear();
                    StartOfRoundRevamp.Instance.currentBlobs.Clear();

                    HUDManagerRevamp hudInstance = HUDManager.Instance.gameObject.GetComponent<HUDManagerRevamp>();
                    if (!hudInstance) return;

                    hudInstance.blindnessIntensity = 0;
                    Animator anim;
                    anim = HUDManagerRevamp.Instance.blindnessHud.GetComponent<Animator>();
                    // Each status overlay is handled only if its Animator is currently Visible:
                    // the bool is dropped and WaitFade runs as a coroutine on this player's
                    // component, so overlays that are already hidden start no coroutine.
                    if (anim.GetBool("Visible")) {
                        anim.SetBool("Visible", false);
                        comp.StartCoroutine(comp.WaitFade(anim));
                    }

                    anim = HUDManagerRevamp.Instance.bleedingHud.GetComponent<Animator>();
                    if (anim.GetBool("Visible")) {
                        anim.SetBool("Visible", false);
                        comp.StartCoroutine(comp.WaitFade(anim));
                    }

                    anim = HUDManagerRevamp.Instance.brokenArmHud.GetComponent<Animator>();
                    if (anim.GetBool("Visible")) {
                        anim.SetBool("Visible", false);
                        comp.StartCoroutine(comp.WaitFade(anim));
                    }

                    anim = HUDManagerRevamp.Instance.brokenLegHud.GetComponent<Animator>();
                    if (anim.GetBool("Visible")) {
                        anim.SetBool("Visible", false);
                        comp.StartCoroutine(comp.WaitFade(anim));
                    }

                    anim = HUDManagerRevamp.Instance.concussedHud.GetComponent<Animator>();
                    if (anim.GetBool("Visible")) {
                        anim.SetBool("Visible", false);
                        comp.StartCoroutine(comp.WaitFade(anim));
                    }

                    anim = HUDManagerRevamp.Instance.fracturedArmHud.GetComponent<Animator>();
                    if (anim.GetBool("Visible")) {
                        anim.SetBool("Visible", false);
                        comp.StartCoroutine(comp.WaitFade(anim));
                    }

                    anim = HUDManagerRevamp.Instance.fracturedLegHud.GetComponent<Animator>();
                    if (anim.GetBool("Visible")) {
                        anim.SetBool("Visible", false);
                        comp.StartCoroutine(comp.WaitFade(anim));
                    }

                    HUDManagerRevamp hud = HUDManager.Instance.gameObject.GetComponent<HUDManagerRevamp>();
                    if (!hud) return;

                    // Zeroes concussion as well as blindness, then clears the kidnapped and stairs
                    // flags so the next round starts without them.
                    hud.blindnessIntensity = 0;
                    hud.concussedIntensity = 0;
                    comp.kidnapped = false;
                    comp.inStairs = false;
                }
            }

            // After the player loop, the companion on this StartOfRound object is reset if it is
            // present.
            StartOfRoundRevamp ins = __instance.gameObject.GetComponent<StartOfRoundRevamp>();
            if (ins)
            {
                ins.Reset();
            }
        }

        /// <summary>
        /// Handle <see cref="StartOfRound"/> DisableShipSpeakerLocalClient
        /// </summary>
        [HarmonyPatch("DisableShipSpeakerLocalClient")]
        [HarmonyPostfix]
        private static void DisableShipSpeakerLocalClient(StartOfRound __instance)
        {
            // As a postfix this runs after the game has disabled the speaker; the companion
            // receives that same speaker AudioSource.
            StartOfRoundRevamp.Instance.DisableSpeaker(__instance.speakerAudioSource);
        }
        /// <summary>
        /// Handle <see cref="QuickMenuManager"/> Debug_SetEnemyDropdownOptions
        /// </summary>
        [HarmonyPatch(typeof(QuickMenuManager), "Debug_SetEnemyDropdownOptions")]
        [HarmonyPrefix]
        private static void Debug_SetEnemyDropdownOptions(QuickMenuManager __instance)
        {
            // Prefix on QuickMenuManager, so the test level's enemy list already holds the walker
            // when the original method runs.
            SelectableLevel test = __instance.testAllEnemiesLevel;

            // The first enemy supplies the rarity to copy; with an empty list an error is logged
            // and nothing is added.
            SpawnableEnemyWithRarity e = test.Enemies.FirstOrDefault();
            if (e == null) {
                Diversity.mls.LogError("Failed to get first enemy for debug list!");
                return;
            }

            // This is the level's own list, not a copy, so adding to it changes the test level
            // directly.
            List<SpawnableEnemyWithRarity> enemies = test.Enemies;
            // Added only if absent, copying the first enemy's rarity: a first enemy with rarity 50
            // gives the walker 50.
            if (enemies.All(x => x.enemyType != Diversity.longBoiType)) {
                enemies.Add(new SpawnableEnemyWithRarity {
                    enemyType = Diversity.longBoiType,
                    rarity = e.rarity
                });
                Diversity.mls.LogInfo($"Added {Diversity.longBoiType.enemyName} to debug list");
            }
        }
    }
}
