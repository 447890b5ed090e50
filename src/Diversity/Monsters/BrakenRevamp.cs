/*
 * Attaches to an object that has a FlowermanAI and applies proximity effects every frame while
 * that enemy is alive. Each frame it flickers lights listed in StartOfRoundRevamp.brackenLights,
 * turns off radar boosters, and sets haunted flags on players and their flashlights, all within
 * Configuration.brakenRange. affectedLights, also on StartOfRoundRevamp, is shared by every
 * instance, so one light runs only one flicker sequence at a time. CheckAnger compares angerLevel
 * with a maximum and escalates through server-to-client RPC pairs, either to a global flicker or
 * to a scream with a permanent blackout. Separately, a 200 second timer may trip the breaker.
 */
using BepInEx;
using BepInEx.Configuration;
using GameNetcodeStuff;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using System.Linq;
using Diversity.Misc;
using Diversity.Items;
using Diversity.Player;

namespace Diversity.Monsters;
public class BrakenRevamp : NetworkBehaviour
{
    /// <summary>
    /// Read by CheckAnger and DelayVoice: values from 1 to angerMax - 1 cause a flicker, and
    /// exactly angerMax causes the max-anger sequence.
    /// </summary>
    public       int angerLevel = 0;
    public       bool kidnapped = false;
    /// <summary>
    /// Set by MaxAngerClientRpc and cleared at the end of MaxAnger, so CheckAnger won't start a
    /// second max-anger sequence while one is pending on this client.
    /// </summary>
    private      bool isAngered = false;

    /// <summary>
    /// Seconds accumulated by Update; reset to 0 each time it reaches 200.
    /// </summary>
    public float interval = 0;

    public RoundManager roundM;
    public FlowermanAI braken;
    private void Start()
    {
        braken = gameObject.GetComponent<FlowermanAI>();
        roundM = RoundManager.Instance;
    }

    public void CheckLights()
    {
        // ToList iterates a copy, so adding to affectedLights below and removing in FlickerLight
        // can't break this enumeration.
        foreach (GameObject light in StartOfRoundRevamp.Instance.brackenLights.ToList())
        {
            if (light == null) { continue; }
            if (light.transform == null) { continue; }

            float distance = Vector3.Distance(light.transform.position, transform.position);
            bool affected = false;
            // A light found here already has a FlickerLight coroutine running and is skipped.
            foreach (GameObject affectedLight in StartOfRoundRevamp.Instance.affectedLights.ToList())
            {
                if (affectedLight == null) { continue; }
                if (affectedLight == light)
                {
                    affected = true;
                }
            }

            // Example: with brakenRange 10, a light 8 units away that isn't in affectedLights is
            // considered.
            if (distance <= Configuration.brakenRange.Value && !affected)
            {
                // The light's on/off state is the "on" bool of the Animator on its parent; lights
                // already off are left alone.
                Animator lightAnimator = light.transform.parent.GetComponent<Animator>();
                bool isLightOn = lightAnimator.GetBool("on");
                if (isLightOn)
                {
                    // Registered before the coroutine starts, so the next frame's scan sees it as
                    // affected and doesn't start a second sequence.
                    StartOfRoundRevamp.Instance.affectedLights.Add(light);
                    StartCoroutine(FlickerLight(light, lightAnimator));
                }
            }
        }
    }
    /// <summary>
    /// Covers every booster in the shared list, including ones not held by a player; boosters out
    /// of range are not turned back on.
    /// </summary>
    public void CheckRadars()
    {
        foreach (RadarBoosterItem booster in StartOfRoundRevamp.Instance.radarBoosters.ToList())
        {
            float distance = Vector3.Distance(booster.transform.position, transform.position);
            if (distance <= Configuration.brakenRange.Value)
            {
                if (booster.radarEnabled)
                {
                    booster.EnableRadarBooster(false);
                }
            }
        }
    }

    /// <summary>
    /// Recomputed every frame, so walking out of range clears isHaunted and the flashlight haunted
    /// flags again.
    /// </summary>
    public void CheckPlayers()
    {
        foreach (PlayerControllerB player in StartOfRound.Instance.allPlayerScripts.ToList())
        {
            if (player == null) { return; }
            // Dead or uncontrolled players are skipped, so their flags keep whatever value they
            // last had.
            if (player.isPlayerDead || !player.isPlayerControlled) { continue; }
            float distance = Vector3.Distance(player.transform.position, transform.position);
            PlayerRevamp playerRevamp = player.gameObject.GetComponent<PlayerRevamp>();
            if (distance <= Configuration.brakenRange.Value)
            {
                if (playerRevamp)
                {
                    playerRevamp.isHaunted = true;
                }
                if (player.helmetLight)
                    playerRevamp.lastLight = player.helmetLight;

                // Held radar boosters are switched off while their holder is in range.
                foreach (GrabbableObject item in player.ItemSlots)
                {
                    if (item != null)
                    {
                        FlashlightRevamp flashlight = item.GetComponent<FlashlightRevamp>();
                        if (flashlight)
                        {
                            flashlight.haunted = true;
                        }

                        RadarBoosterItem booster = item.GetComponent<RadarBoosterItem>();
                        if (!booster) { continue; }
                        if (booster.radarEnabled)
                        {
                            booster.EnableRadarBooster(false);
                        }
                    }
                }
            }
            else
            {
                if (playerRevamp)
                {
                    playerRevamp.isHaunted = false;
                }
                if (player.helmetLight)
                playerRevamp.lastLight = player.helmetLight;
                // Only flashlights are reset out of range; held boosters stay off.
                foreach (GrabbableObject item in player.ItemSlots)
                {
                    if (item != null)
                    {
                        FlashlightRevamp flashlight = item.GetComponent<FlashlightRevamp>();
                        if (flashlight)
                        {
                            flashlight.haunted = false;
                        }
                    }
                }
            }
        }
    }

    public void ResetAnimation(FlowermanAI bracken)
    {
        StartCoroutine(ResetAnimationCoroutine(bracken));
    }
    /// <summary>
    /// Waits 1.5 seconds before ending the enemy's kill animation with FinishKillAnimation(false).
    /// </summary>
    public IEnumerator ResetAnimationCoroutine(FlowermanAI bracken)
    {
        yield return new WaitForSeconds(1.5f);
        bracken.FinishKillAnimation(false);
    }

    public void CheckInterval()
    {
        BreakerBox breaker = FindObjectOfType<BreakerBox>();
        float randomChance = UnityEngine.Random.value; 
        // breakerChance is a percentage: 25 becomes 0.25, and Random.value is below that on about
        // a quarter of calls, which Update makes once every 200 seconds.
        if (breaker && randomChance < Configuration.breakerChance.Value / 100.0f)
        {
            breaker.SetSwitchesOff();
            breaker.SwitchBreaker(false);
            breaker.roundManager.SwitchPower(false);
        }
    }
    /// <summary>
    /// angerMax defaults to 3 unless a BreakerBoxRevamp is given. With 3: levels 1 and 2 flicker
    /// lights, level 3 starts max anger once, and levels 0 or above 3 do nothing.
    /// </summary>
    public void CheckAnger(BreakerBoxRevamp breakerBox, RoundManager roundManager, PlayerControllerB player)
    {
        var angerMax = 3;
        if (breakerBox)
        {
            angerMax = breakerBox.anger;
        }
        Diversity.mls.LogInfo($"angerMax: {angerMax}");
        if (angerLevel < angerMax && angerLevel > 0)
        {
            FlickerLightsServerRpc();
        }
        else if (angerLevel == angerMax && !isAngered)
        {
            // Sent before the braken check, so the scream and blackout happen even when no
            // FlowermanAI is attached.
            MaxAngerServerRpc();
            if (!braken) { return; }
            // With chaseTriggerer on, the enemy targets the player who caused the anger. Ownership
            // moves to that player's client unless a kill animation is running or the target is
            // the local player.
            if (Configuration.chaseTriggerer.Value && player != null)
            {
                braken.SetMovingTowardsTargetPlayer(player); 
                if (!braken.inKillAnimation && braken.targetPlayer != GameNetworkManager.Instance.localPlayerController)
                {
                    braken.ChangeOwnershipOfEnemy(player.actualClientId);
                }
            }
            // Both RPCs receive the configured anger duration.
            braken.EnterAngerModeClientRpc(Configuration.brakenAngerTime.Value);
            braken.EnterAngerModeServerRpc(Configuration.brakenAngerTime.Value);
        }

    }

    public void TransmitWalkie(AudioClip clip)
    {
        WalkieTalkie[] walkies = FindObjectsOfType<WalkieTalkie>();
        StartCoroutine(DelayVoice(walkies, clip));
    }
    /// <summary>
    /// Checks angerLevel again for each walkie. The 2 second waits run one after another, so the
    /// k-th walkie in use plays the clip about 2k seconds after the start.
    /// </summary>
    public IEnumerator DelayVoice(WalkieTalkie[] walkies, AudioClip clip)
    {
        var angerMax = 3;
        BreakerBoxRevamp breakerBox = FindObjectOfType<BreakerBoxRevamp>();
        if (breakerBox)
        {
            angerMax = breakerBox.anger;
        }
        foreach (WalkieTalkie walkie in walkies)
        {
            if (angerLevel == angerMax)
            {
                if (walkie.isBeingUsed)
                {
                    yield return new WaitForSeconds(2f);
                    walkie.target.PlayOneShot(clip);
                    Diversity.mls.LogInfo("Transmiting audio.");
                }
            }
        }
    }

    /// <summary>
    /// Enables the given AudioSource for 7 seconds and then disables it.
    /// </summary>
    public IEnumerator PlayScream(AudioSource audio)
    {
        audio.enabled = true;
        yield return new WaitForSeconds(7);
        audio.enabled = false;
    }

    /// <summary>
    /// RequireOwnership = false lets any client request it; the server forwards it to every client.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void MaxAngerServerRpc()
    {
        MaxAngerClientRpc();
    }
    [ClientRpc]
    public void MaxAngerClientRpc()
    {
        isAngered = true;
        StartCoroutine(MaxAnger());
    }

    /// <summary>
    /// Each client rolls its own 0.5–2 s delay. powerOffPermanently is set before the power goes
    /// off, so pending FlickerLight coroutines won't turn lights back on.
    /// </summary>
    public IEnumerator MaxAnger()
    {
        yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 2f));
        DiversitySoundManager.PlaySound(DiversitySoundManager.SoundType.BrackenScream, true);
        RoundManager.Instance.powerOffPermanently = true;
        RoundManager.Instance.SwitchPower(false);
        PlayerControllerB[] players = FindObjectsOfType<PlayerControllerB>();
        foreach (PlayerControllerB player in players)
        {
            // Every PlayerControllerB found is raised to fear level 1, and each FlashlightRevamp
            // in that player's slots flickers.
            player.JumpToFearLevel(1, true);
            GrabbableObject[] items = player.ItemSlots;
            foreach (GrabbableObject item in items)
            {
                if (item != null)
                {
                    FlashlightRevamp flashlight = item.gameObject.GetComponent<FlashlightRevamp>();
                    if (flashlight) 
                    {
                        StartCoroutine(flashlight.Flicker());
                    }
                }
            }
        }
        HUDManager.Instance.ShakeCamera(ScreenShakeType.Long);
        isAngered = false;
    }

    [ServerRpc(RequireOwnership = false)]
    public void FlickerLightsServerRpc()
    {
        FlickerLightsClientRpc();
    }
    [ClientRpc]
    public void FlickerLightsClientRpc()
    {
        StartCoroutine(FlickerAllLights());
    }

    public IEnumerator FlickerAllLights()
    {
        yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 2f));
        RoundManager.Instance.FlickerLights(false, false);
    }
    /// <summary>
    /// If roundM is missing or power is already permanently off, this ends without touching the
    /// animator. Otherwise it toggles the light seven times, 0.01–0.2 s apart, and ends with it
    /// off.
    /// </summary>
    public IEnumerator FlickerLight(GameObject light, Animator animator)
    {
        yield return new WaitForSeconds(UnityEngine.Random.Range(0.01f, 0.2f));
        if (roundM)
        {
            if (!roundM.powerOffPermanently)
            {
                animator.SetBool("on", false);
                yield return new WaitForSeconds(UnityEngine.Random.Range(0.01f, 0.2f));
                animator.SetBool("on", true);
                yield return new WaitForSeconds(UnityEngine.Random.Range(0.01f, 0.2f));
                animator.SetBool("on", false);
                yield return new WaitForSeconds(UnityEngine.Random.Range(0.01f, 0.2f));
                animator.SetBool("on", true);
                yield return new WaitForSeconds(UnityEngine.Random.Range(0.01f, 0.2f));
                animator.SetBool("on", false);
                yield return new WaitForSeconds(UnityEngine.Random.Range(0.01f, 0.2f));
                animator.SetBool("on", true);
                yield return new WaitForSeconds(UnityEngine.Random.Range(0.01f, 0.2f));
                animator.SetBool("on", false);
                // The light stays dark for 60–120 seconds before it can be restored.
                yield return new WaitForSeconds(UnityEngine.Random.Range(60f, 120f));
                // Removing it first lets CheckLights flicker it again on a later frame if the
                // enemy is still near.
                StartOfRoundRevamp.Instance.affectedLights.Remove(light);
                if (!roundM.powerOffPermanently)
                    animator.SetBool("on", true);
            }
        }
    }

    /// <summary>
    /// The breaker timer runs even when braken is missing or dead; only the proximity checks depend
    /// on it.
    /// </summary>
    private void Update()
    {
        interval += Time.deltaTime;
        if (interval >= 200f)
        {
            interval = 0;
            CheckInterval();
        }
        if (!braken) { return; }
        if (!braken.isEnemyDead)
        {
            CheckLights();
            CheckPlayers();
            CheckRadars();
        }
    }
}
