/*
 * An enemy AI that picks a player inside the facility, stays hidden while lurking (state 1), then
 * teleports to a spot no nearby player can see and chases in state 2 or, after three touches, in
 * the faster state 3. Most state changes, targets and counters go through ServerRpc-to-ClientRpc
 * pairs so every client applies the same change. Update runs on every client: only the owner
 * retargets, detects getting stuck and keeps the NavMeshAgent enabled, while every client drives
 * mesh visibility, the fullscreen glitch shader and the looping glitch audio from its own local
 * player's distance and view. A touch in state 2 makes players blink, counts a contact and adds
 * insanity. A touch in state 3 runs a nine-second sinking sequence on that player, teleports them
 * to the stairs and then disables the enemy for good. Collisions with steel doors turn the door
 * into a physics body that is pushed away and kills players standing within 3 units.
 */
using BepInEx;
using UnityEngine.AI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Diversity.Misc;
using Diversity.Monsters;
using GameNetcodeStuff;
using HarmonyLib;
using Unity.Netcode;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using Diversity.Player;

namespace Diversity.Monsters;

public class LongBoiAI : EnemyAI
{
    /// <summary>
    /// True only on the client whose local player is the current target; set in
    /// SetTargetPlayerClientRpc. It decides who gets fear, the stronger glitch and distance-limited
    /// footsteps.
    /// </summary>
    public bool hauntingLocalPlayer = false;
    /// <summary>
    /// Only cleared in this class, by setSwitchingHauntingPlayer.
    /// </summary>
    public bool reachedApparatus = false;
    public PlayerControllerB hauntingPlayer;
    /// <summary>
    /// Seconds spent lurking, added in AIIntervalTime steps by DoAIInterval and reset to zero after
    /// each teleport attempt.
    /// </summary>
    private float lurkingTime = 0f;
    public NavMeshPath path = new();
    public AISearchRoutine searchForPlayers;
    /// <summary>
    /// Counts up while movingTowardsTargetPlayer is set and drops to zero as soon as it is cleared.
    /// </summary>
    private float chaseTimer;
    /// <summary>
    /// Seconds spent almost motionless (speed under 0.15) in state 2 or 3. Once it passes 8 the
    /// owner may end the chase.
    /// </summary>
    private float stuckTimer;
    /// <summary>
    /// Filled in Start from every object tagged OutsideAINode.
    /// </summary>
    public GameObject[] outsideNodes;
    public NavMeshHit navHit;
    public MeshRenderer[] enemyMeshes;
    public AudioClip stepSFX;
    /// <summary>
    /// Records whether renderers and collider are currently off, so Update only toggles them when
    /// the state actually changes.
    /// </summary>
    private bool meshesHidden = false;
    /// <summary>
    /// While true, Update does not call TargetPlayer. It is set after every targeting attempt and
    /// cleared 30 seconds later.
    /// </summary>
    private bool switchedHauntingPlayer = false;
    /// <summary>
    /// Handle to the running 30-second timer, kept so a new attempt can stop the old timer instead
    /// of stacking a second one.
    /// </summary>
    private Coroutine switchHauntedPlayerCoroutine;
    public Collider collider;
    public Material enemyMaterial;
    public Transform enemyHead;
    public Transform lookposition;
    /// <summary>
    /// Scratch list of Linecast results for one AI node, reused and cleared between nodes in
    /// FindPositionOutOfLOS.
    /// </summary>
    private List<bool> checkIfNotInLOS = new();
    /// <summary>
    /// Number of state-2 touches, kept in step on all clients by RPC. At 3 or more, the next
    /// teleport starts an aggressive chase and resets the count.
    /// </summary>
    private int contactAmount = 0;
    /// <summary>
    /// Set at the end of StartSequence. From then on TargetPlayer and DoAIInterval return early and
    /// Update keeps the enemy hidden and silent.
    /// </summary>
    private bool isDisabled = false;

	/// <summary>
	/// Looping glitch sound routed into the SFX mixer group in Init. Its volume follows the local
	/// intensity in Update.
	/// </summary>
	public AudioSource glitch;

    #region Unity Methods
    /// <summary>
    /// Runs the base setup first, then tunes the agent and audio. The level random generators are
    /// set up here if the round has not done it yet.
    /// </summary>
    public override void Start()
    {
        base.Start();
        Init();

        if (!RoundManager.Instance.hasInitializedLevelRandomSeed)
        {
            RoundManager.Instance.InitializeRandomNumberGenerators();
        }

        outsideNodes = GameObject.FindGameObjectsWithTag("OutsideAINode");
        navHit = new NavMeshHit();
    }

    /// <summary>
    /// The very high angular speed and acceleration let the agent turn and reach its state speed
    /// almost instantly. Indexing [0] requires the diagetic mixer to have at least one group
    /// matching "SFX".
    /// </summary>
    void Init() {
        agent.angularSpeed = 900f;
        agent.acceleration = 800f;

        AudioMixerGroup mixerGroup = SoundManager.Instance.diageticMixer.FindMatchingGroups("SFX")[0];
		glitch.loop = true;
		glitch.outputAudioMixerGroup = mixerGroup;
    }

    /// <summary>
    /// Shuffles the players first so that ties are broken at random, then keeps the living,
    /// controlled player inside the facility with the lowest insanityLevel below 1000. The
    /// comparison is strict, so with insanity values 12, 5 and 5, whichever 5 comes first in the
    /// shuffled order wins.
    /// </summary>
    private void TargetPlayer()
    {
        if (isDisabled) return;
        Diversity.mls.LogInfo("LOOKING FOR PLAYER!!!");
        var insanity = 1000f;
        PlayerControllerB playerToTarget = null;
        List<PlayerControllerB> list = StartOfRound.Instance.allPlayerScripts.OrderBy(x => UnityEngine.Random.value).ToList();
        foreach (var player in list) {
            if (player.insanityLevel < insanity && player.isPlayerControlled && !player.isPlayerDead && player.isInsideFactory)
            {
                insanity = player.insanityLevel;
                playerToTarget = player;
            }
        }

        if (playerToTarget != null) {
            Diversity.mls.LogInfo("PLAYER FOUND!!!");
            // The target is applied on every client through the RPC pair. The 30-second timer is
            // restarted in both branches, so another attempt waits for it to expire.
            SetTargetPlayerServerRpc(playerToTarget.playerClientId);
            if (switchHauntedPlayerCoroutine != null) {
                StopCoroutine(switchHauntedPlayerCoroutine);
            }
            switchHauntedPlayerCoroutine = StartCoroutine(setSwitchingHauntingPlayer());
            // A chase (state 2 or 3) or a running sequence is not interrupted. Otherwise the enemy
            // drops back to lurking. The id passed only feeds the log line in
            // StopChasingPlayerClientRpc.
            if (!inSpecialAnimation && currentBehaviourStateIndex != 3 && currentBehaviourStateIndex != 2) {
                StopChasingPlayerServerRpc(hauntingPlayer.playerClientId, 1);
            }
            switchedHauntingPlayer = true;
        }
        else
        {
            Diversity.mls.LogInfo("PLAYER NOT FOUND!!!");
            if (switchHauntedPlayerCoroutine != null) {
                StopCoroutine(switchHauntedPlayerCoroutine);
            }
            switchHauntedPlayerCoroutine = StartCoroutine(setSwitchingHauntingPlayer());
            // With no eligible player, the enemy still goes back to lurking and waits out the
            // timer before searching again.
            if (!inSpecialAnimation && currentBehaviourStateIndex != 3 && currentBehaviourStateIndex != 2) {
                SwitchToBehaviourServerRpc(1);
            }
            switchedHauntingPlayer = true;
        }
    }

    [ServerRpc(RequireOwnership = false)]
    private void SetTargetPlayerServerRpc(ulong id) {
        SetTargetPlayerClientRpc(id);
    }

    /// <summary>
    /// Looks the player up by using playerClientId as an index into allPlayerScripts. Each client
    /// compares the target with its own local player to set hauntingLocalPlayer.
    /// </summary>
    [ClientRpc]
    private void SetTargetPlayerClientRpc(ulong id) {
        PlayerControllerB player = StartOfRound.Instance.allPlayerScripts[id];
        hauntingPlayer = player;
        Diversity.mls.LogInfo($"Walker: Haunting player with playerClientId: {hauntingPlayer.playerClientId}; actualClientId: {hauntingPlayer.actualClientId} with name: {hauntingPlayer.playerUsername}");
        hauntingLocalPlayer = GameNetworkManager.Instance.localPlayerController == hauntingPlayer;
    }

    /// <summary>
    /// After 30 seconds, lets Update call TargetPlayer again.
    /// </summary>
    private IEnumerator setSwitchingHauntingPlayer() {
        yield return new WaitForSeconds(30);
        switchedHauntingPlayer = false;
        reachedApparatus = false;
    }

    /// <summary>
    /// Only the owner counts lurking time, and only while lurking with a target who is inside the
    /// facility.
    /// </summary>
    public override void DoAIInterval()
    {
        if (isEnemyDead || StartOfRound.Instance.allPlayersDead || isDisabled) { return; }
        base.DoAIInterval();
        if (IsOwner)
        {
            if (hauntingPlayer == null) return;
            if (currentBehaviourStateIndex == 1 && hauntingPlayer.isInsideFactory)
            {
                // The threshold is drawn again on every interval, so a teleport becomes more
                // likely over time. At lurkingTime 90, the chance per interval is (90-60)/120 =
                // 25%. At 180 or more it always fires.
                if (lurkingTime >= UnityEngine.Random.Range(60f, 180f))
                {
                    Vector3 pos = FindPositionOutOfLOS(50);
                    // Vector3.zero is the "no spot found" result of FindPositionOutOfLOS.
                    if (pos != Vector3.zero)
                    {
                        Diversity.mls.LogInfo("Found position! Teleporting!");
                        agent.Warp(pos);
                        StartCoroutine(DelayTeleport(pos));
                    }
                    else
                    {
                        Debug.LogError("COULDN'T FIND A POSITION!");
                    }
                    // Reset even after a failed search, so the next try needs another full lurk.
                    lurkingTime = 0f;
                }
                else
                {
                    lurkingTime += AIIntervalTime;
                }
            }
        }
    }

    /// <summary>
    /// Waits half a second after the warp, then starts the chase. If three or more contacts have
    /// been counted, it resets the count and uses the aggressive state 3. Otherwise it uses state
    /// 2.
    /// </summary>
    private IEnumerator DelayTeleport(Vector3 pos) {
        yield return new WaitForSeconds(0.5f);
        if (contactAmount >= 3) {
            ResetContactAmountServerRpc();
            ChasePlayerServerRpc(hauntingPlayer.playerClientId, 3);
        }
        else
        {
            ChasePlayerServerRpc(hauntingPlayer.playerClientId, 2);
        }
    }

    /// <summary>
    /// When the enemy is dead, every player is dead or it has been disabled, it stops the glitch
    /// sound and hides itself once. Otherwise it runs the logic below on every client.
    /// </summary>
    public override void Update()
    {
        base.Update();
        if (isEnemyDead || StartOfRound.Instance.allPlayersDead || isDisabled) {
            if (glitch.isPlaying) glitch.Stop();
            glitch.volume = 0f;
            if (!meshesHidden) {
                foreach (SkinnedMeshRenderer skinnedMeshRenderer in skinnedMeshRenderers)
                {
                    skinnedMeshRenderer.enabled = false;
                }
                collider.enabled = false;
                meshesHidden = true;
            }
        }
        else {
            if (IsOwner) {
                if (!switchedHauntingPlayer && currentBehaviourStateIndex != 3 && currentBehaviourStateIndex != 2) {
                    TargetPlayer();
                }
                // The owner ends a stalled chase. Chasing a player counts as stuck only when still
                // more than 8 units from them. A plain destination move counts as stuck at any
                // distance.
                if (agent.velocity.magnitude < 0.15f && stuckTimer > 8f)
                {
                    if (IsOwner)
                    {
                        if (movingTowardsTargetPlayer && Vector3.Distance(transform.position, hauntingPlayer.transform.position) > 8f)
                        {
                            Debug.Log("Walker got stucked or can't reached his destination while chasing player!");
                            StopChasingPlayerServerRpc(hauntingPlayer.playerClientId, 1);
                        }
                        else if (moveTowardsDestination)
                        {
                            Debug.Log("Walker got stucked or can't reached his destination!");
                            StopChasingPlayerServerRpc(hauntingPlayer.playerClientId, 1);
                        }
                    }
                }

                // The agent stays enabled only on the owner. Other clients turn theirs off.
                if (!agent.enabled)
                {
                    Debug.Log("Enabling walker agent!");
                    agent.enabled = true;
                }
            }
            else {
                if (agent.enabled)
                {
                    Debug.Log("Disabling walker agent!");
                    agent.enabled = false;
                }
            }

            // Lurking hides the renderers and the collider, so the enemy can neither be seen nor
            // touched. Any other state shows them again.
            if ((currentBehaviourStateIndex == 1 && !meshesHidden) || isDisabled)
            {
                foreach (SkinnedMeshRenderer skinnedMeshRenderer in skinnedMeshRenderers)
                {
                    skinnedMeshRenderer.enabled = false;
                }
                collider.enabled = false;
                meshesHidden = true;
                Debug.Log("Hiding mesh!");
            }
            else if (currentBehaviourStateIndex != 1 && meshesHidden)
            {
                foreach (SkinnedMeshRenderer skinnedMeshRenderer in skinnedMeshRenderers)
                {
                    skinnedMeshRenderer.enabled = true;
                }
                collider.enabled = true;
                meshesHidden = false;
                Debug.Log("Revealing mesh!");
            }

            // Distance to this client's own player, which drives every local effect below.
            var distance = Vector3.Distance(transform.position, StartOfRound.Instance.localPlayerController.transform.position);
            var intensity = 1f;

            if (hauntingLocalPlayer) {
                // Only the target's client fades with distance: (7 - d) / 3 clamped to 0..1, so d
                // = 4 gives 1, d = 5.5 gives 0.5, and 7 or more gives 0. On other clients
                // intensity stays at 1.
                intensity = Mathf.Clamp01((-1 * distance + 7) / 3);
            }

            if (movingTowardsTargetPlayer) {
                chaseTimer += Time.deltaTime;
            }
            else
            {
                chaseTimer = 0f;
            }

            if (agent.velocity.magnitude < 0.15f && (currentBehaviourStateIndex == 2 || currentBehaviourStateIndex == 3))
            {
                stuckTimer += Time.deltaTime;
            }
            else
            {
                stuckTimer = 0f;
            }

            // On the target's client, while chasing in view, fear jumps to the intensity and the
            // shader gets twice that value (0.5 gives 1.0). Other players who see a chase get a
            // fixed faint 0.1. Everyone else gets 0.
            if (hauntingLocalPlayer && intensity > 0.1f && (currentBehaviourStateIndex == 2 || currentBehaviourStateIndex == 3) && IsSeenByLocalPlayer() && !hauntingPlayer.isPlayerDead)
            {
                hauntingPlayer.JumpToFearLevel(intensity);
                HUDManagerRevamp.Instance.glitchPass.fullscreenPassMaterial.SetFloat("_intensity", intensity * 2);
            }
            else if (!hauntingLocalPlayer && ((currentBehaviourStateIndex == 2 || currentBehaviourStateIndex == 3)) && IsSeenByLocalPlayer() && !StartOfRound.Instance.localPlayerController.isPlayerDead) {
                HUDManagerRevamp.Instance.glitchPass.fullscreenPassMaterial.SetFloat("_intensity", 0.1f);
            }
            else
            {
                HUDManagerRevamp.Instance.glitchPass.fullscreenPassMaterial.SetFloat("_intensity", 0f);
            }

            // A dead local player always ends with no glitch, whatever the branch above set.
            if (StartOfRound.Instance.localPlayerController.isPlayerDead) {
                HUDManagerRevamp.Instance.glitchPass.fullscreenPassMaterial.SetFloat("_intensity", 0f);
            }

			// The audio uses the same conditions as the shader, but the threshold for the target
			// is above 0 instead of above 0.1. Each start jumps to a random point in the clip.
			// Volume is half the intensity for the target and a fixed 0.05 for other players who
			// see it.
			if (hauntingLocalPlayer && intensity > 0f && (currentBehaviourStateIndex == 2 || currentBehaviourStateIndex == 3) && IsSeenByLocalPlayer() && !hauntingPlayer.isPlayerDead)
            {
				if (!glitch.isPlaying) { 
                    glitch.time = UnityEngine.Random.Range(0f, glitch.clip.length);
                    glitch.Play();
			    }
                glitch.volume = intensity * 0.5f;
			}
			else if (!hauntingLocalPlayer && ((currentBehaviourStateIndex == 2 || currentBehaviourStateIndex == 3)) && IsSeenByLocalPlayer() && !StartOfRound.Instance.localPlayerController.isPlayerDead) {
				if (!glitch.isPlaying) { 
                    glitch.time = UnityEngine.Random.Range(0f, glitch.clip.length);
                    glitch.Play();
			    }
                glitch.volume = 0.05f;
			}
			else {
                if (glitch.isPlaying) glitch.Stop();
                glitch.volume = 0f;
            }

            // States 0 and 1 stand still. State 2 walks at 3.75 with the animation at 1.25x. State
            // 3 walks at 5.25 with the animation at 1.75x.
            switch (currentBehaviourStateIndex)
            {
                case 0:
                    agent.speed = 0;
                    creatureAnimator.speed = 1;
                    creatureAnimator.SetBool("walk", false);
                    break;

                case 1:
                    agent.speed = 0;
                    creatureAnimator.speed = 1;
                    creatureAnimator.SetBool("walk", false);
                    break;

                case 2:
                    agent.speed = 3.75f;
                    creatureAnimator.speed = 1.25f;
                    creatureAnimator.SetBool("walk", true);
                    break;

                case 3:
                    agent.speed = 5.25f;
                    creatureAnimator.speed = 1.75f;
                    creatureAnimator.SetBool("walk", true);
                    break;
            }
            // Requires the first skinned renderer to have at least two materials. Both get the
            // local intensity as _Distance.
            skinnedMeshRenderers[0].materials[0].SetFloat("_Distance", intensity);
            skinnedMeshRenderers[0].materials[1].SetFloat("_Distance", intensity);
        }
    }

    #region Events
    /// <summary>
    /// The NetworkObject is looked for three parents above the trigger. Only the owner sends the
    /// bash, and the RPC requires ownership.
    /// </summary>
    public void OnCollideWithDoor(InteractTrigger trigger) {
        Diversity.mls.LogInfo("Door found!");
        var netObj = trigger.transform.parent.parent.parent.GetComponent<NetworkObject>();
        if (!netObj) {
            Debug.Log("Door not found!!!");
            return;
        }
        if (IsOwner) {
            BashDoorServerRpc(netObj);
        }
    }

    [ServerRpc(RequireOwnership = true)]
    public void BashDoorServerRpc(NetworkObjectReference netObjRef)
    {
        BashDoorClientRpc(netObjRef);
    }

    [ClientRpc]
    public void BashDoorClientRpc(NetworkObjectReference netObjRef) {
        BashDoor(netObjRef);
    }
    
    /// <summary>
    /// Runs on every client. It finds the door mesh under the child whose name contains "SteelDoor"
    /// (the last such child wins), then its "Cube" child.
    /// </summary>
    public void BashDoor(NetworkObjectReference netObjRef) {
        Diversity.mls.LogInfo("Entering door!");
        if (netObjRef.TryGet(out NetworkObject networkObject)) {
            Diversity.mls.LogInfo("NetworkObject found!");
            Transform doorMesh = null;
            foreach (Transform child in networkObject.transform) {
                if (child.gameObject.name.Contains("SteelDoor")) {
                    doorMesh = child.Find("DoorMesh");
                }
            }
            if (!doorMesh) return;
            Diversity.mls.LogInfo("doorMesh found!");
            Transform cube = doorMesh.Find("Cube");
            if (!cube) return;
            Diversity.mls.LogInfo("cube found!");

            BoxCollider collider = cube.gameObject.GetComponent<BoxCollider>();
            InteractTrigger trigger = cube.gameObject.GetComponent<InteractTrigger>();
            Animator animator = doorMesh.gameObject.GetComponent<Animator>();
            GameObject doorFrame = collider.transform.parent.parent.Find("DoorFrame").gameObject;

            // A Rigidbody already on the door means it was bashed before. An open door is also
            // left alone.
            if (collider.transform.parent.GetComponent<Rigidbody>()) return;

            if (animator.GetBool("Open")) return;

            Diversity.mls.LogInfo("Bashing door!!");
            // Makes the door non-interactable and stops its animator, so the door can no longer be
            // used or animated.
            trigger.interactable = false;
            animator.enabled = false;
            BoxCollider[] colliders = collider.gameObject.GetComponents<BoxCollider>();

            // Removing the lock and the NavMeshObstacle stops them from keeping the door shut or
            // blocking navigation.
            DoorLock doorLock = collider.gameObject.GetComponent<DoorLock>();
            if (doorLock)
            {
                Diversity.mls.LogInfo("Destroying door lock!");
                Destroy(doorLock);
            }

            NavMeshObstacle navObstacle = collider.gameObject.GetComponent<NavMeshObstacle>();
            if (navObstacle)
            {
                Diversity.mls.LogInfo("Destroying obstacle!");
                Destroy(navObstacle);
            }

            // Only the solid colliders are resized. Trigger colliders keep their size.
            foreach (var doorCollider in colliders)
            {
                if (!doorCollider.isTrigger) {
                    doorCollider.size = new Vector3(0.45f, 0.9f, 0.97f);
                }
            }
            collider.gameObject.layer = 20;
            DiversitySoundManager.PlaySound(DiversitySoundManager.SoundType.DoorSlam, loop: true, pitch: 1f, pitchRandomness: 1f, startAtRandom: false, position: collider.transform.position, maxDistance: 32f);
            // Add rigidbody
            Rigidbody rb = collider.transform.parent.gameObject.AddComponent<Rigidbody>();
            rb.AddForce(transform.forward * 1000f);   
            StartCoroutine(RemoveCollider(colliders, rb));

            // Every living, controlled player within 3 units of the door is killed by bludgeoning
            // and flung along the enemy's forward direction.
            foreach (var player in StartOfRound.Instance.allPlayerScripts)
            {
                if (!player.isPlayerDead && player.isPlayerControlled)
                {
                    var distance = Vector3.Distance(collider.transform.position, player.transform.position);
                    Debug.Log("Distance: " + distance.ToString());
                    if (distance <= 3f)
                    {
                        player.KillPlayer(transform.forward * 50f, true, CauseOfDeath.Bludgeoning);
                    }
                }
            }
        }
    }

    #region Chasing Events
    [ServerRpc(RequireOwnership = false)]
    public void ChasePlayerServerRpc(ulong id, int state) {
        ChasePlayerClientRpc(id, state);
    }

    /// <summary>
    /// Switches state first, then sets the chase target and both movement flags, so the state and
    /// the chase begin together on every client.
    /// </summary>
    [ClientRpc]
    public void ChasePlayerClientRpc(ulong id, int state) {
        PlayerControllerB player = StartOfRound.Instance.allPlayerScripts[id];
        SwitchToBehaviourState(state);
        SetMovingTowardsTargetPlayer(player);
        moveTowardsDestination = true;
        movingTowardsTargetPlayer = true;
        Diversity.mls.LogInfo($"Walker is chasing {player.playerUsername} with state {state}");
    }

    [ServerRpc(RequireOwnership = false)]
    public void StopChasingPlayerServerRpc(ulong id, int state) {
        StopChasingPlayerClientRpc(id, state);
    }

    /// <summary>
    /// Clears both movement flags before switching state. The id is only used for the log line.
    /// </summary>
    [ClientRpc]
    public void StopChasingPlayerClientRpc(ulong id, int state) {
        PlayerControllerB player = StartOfRound.Instance.allPlayerScripts[id];
        moveTowardsDestination = false;
        movingTowardsTargetPlayer = false;
        SwitchToBehaviourState(state);
        Diversity.mls.LogInfo($"Walker stopped {player.playerUsername} with state {state}");
    }

    /// <summary>
    /// Only the owner reacts, and only to a living, controlled player that has a PlayerRevamp
    /// component. Touches in states 0 and 1 are only logged.
    /// </summary>
    public override void OnCollideWithPlayer(Collider other)
    {
        base.OnCollideWithPlayer(other);
        PlayerControllerB playerControllerB = other.gameObject.GetComponent<PlayerControllerB>();
        if (playerControllerB != null && IsOwner)
        {
            if (playerControllerB.isPlayerDead || !playerControllerB.isPlayerControlled) return;
            PlayerRevamp playerRevamp = playerControllerB.gameObject.GetComponent<PlayerRevamp>();
            if (!playerRevamp) return;

            if (currentBehaviourStateIndex == 0)
            {
                Diversity.mls.LogInfo("Touched a player in idle mode!");
            }
            else if (currentBehaviourStateIndex == 1)
            {
                Diversity.mls.LogInfo("Touched a player in lurking mode!");
            }
            else if (currentBehaviourStateIndex == 2)
            {
                Diversity.mls.LogInfo("Touched a player in haunting mode!");
                // The heartbeat plays only on the target's client, and not while the
                // dressGirlHaunt flag is set on the touched player.
                if (hauntingLocalPlayer && !playerRevamp.dressGirlHaunt)
                {
                    DiversitySoundManager.PlaySoundBypass(DiversitySoundManager.SoundType.HeartBeat, loop: false, pitch: 1f, pitchRandomness: 0f);
                }
                // A state-2 touch makes the target blink even out of sight, sends the enemy back
                // to lurking, counts one contact and adds 0.05 to the target's insanity
                // multiplier.
                BlinkServerRpc(true);
                StopChasingPlayerServerRpc(hauntingPlayer.playerClientId, 1);
                IncreaseContactAmountServerRpc();
                AddInsanityToPlayerServerRpc(hauntingPlayer.playerClientId, 0.05f);
            }
            else if (currentBehaviourStateIndex == 3)
            {
                Diversity.mls.LogInfo("Touched a player in aggressive mode!");
                Diversity.mls.LogInfo("STARTING SEQUENCE!");
                // A state-2 or state-3 touch adds insanity to the current target, not to the
                // player who touched it. In state 3 the enemy switches to idle, runs the sequence
                // on the touched player and marks that player as in a special animation, which
                // keeps TargetPlayer from switching states.
                StopChasingPlayerServerRpc(hauntingPlayer.playerClientId, 0);
                StartSequenceServerRpc(playerControllerB.playerClientId);
                AddInsanityToPlayerServerRpc(hauntingPlayer.playerClientId, 0.1f);
                SetInAnimationServerRpc(playerControllerB.playerClientId);
            }
        }
    }
    #endregion Chasing Events

    #region Special Sequence
    [ServerRpc(RequireOwnership = false)]
    public void SetInAnimationServerRpc(ulong id) {
        SetInAnimationClientRpc(id);
    }

    /// <summary>
    /// Setting inSpecialAnimation makes TargetPlayer leave the state alone until StartSequence
    /// clears it.
    /// </summary>
    [ClientRpc]
    public void SetInAnimationClientRpc(ulong id) {
        PlayerControllerB player = StartOfRound.Instance.allPlayerScripts[id];
        if (player != null) {
            inSpecialAnimationWithPlayer = player;
            inSpecialAnimation = true;
            Diversity.mls.LogInfo("Set in animation!");
        }
        else {
            inSpecialAnimationWithPlayer = null;
            inSpecialAnimation = false;
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void IncreaseContactAmountServerRpc() {
        IncreaseContactAmountClientRpc();
    }

    [ClientRpc]
    public void IncreaseContactAmountClientRpc() {
        IncreaseContactAmount();
    }

    private void IncreaseContactAmount() {
        contactAmount++;
        Diversity.mls.LogInfo("Increasing contact amount!");
    }

    [ServerRpc(RequireOwnership = false)]
    public void ResetContactAmountServerRpc() {
        ResetContactAmountClientRpc();
    }

    [ClientRpc]
    public void ResetContactAmountClientRpc() {
        contactAmount = 0;
        Diversity.mls.LogInfo("Reseting contact amount!");
    }

    [ServerRpc(RequireOwnership = false)]
    public void StartSequenceServerRpc(ulong id)
    {
        StartSequenceClientRpc(id);
    }

    [ClientRpc]
    public void StartSequenceClientRpc(ulong id)
    {
        StartCoroutine(StartSequence(id));
    }

    [ServerRpc(RequireOwnership = false)]
    public void BlinkServerRpc(bool ignore = false) {
        BlinkClientRpc(ignore);
    }

    /// <summary>
    /// ignore only stays true on the target's client. The target blinks whether or not the enemy is
    /// in view, while other players blink only if they can see it. Called without arguments,
    /// everyone who can see it blinks.
    /// </summary>
    [ClientRpc]
    public void BlinkClientRpc(bool ignore = false) {
        // Only the haunted player blinks unseen
        ignore = ignore && hauntingLocalPlayer;
        if (IsSeenByLocalPlayer() && !ignore) {
            StartCoroutine(HUDManagerRevamp.Instance.Blink());
            Diversity.mls.LogInfo("Blinking on local client!");
        }
        else if (ignore) {
            StartCoroutine(HUDManagerRevamp.Instance.Blink());
            Diversity.mls.LogInfo("Blinking on local client!");
        }
    }

    /// <summary>
    /// Places a hole decal under the player, turned 90 degrees on X, then slows and sinks the
    /// player, forces them to look at the head and hinders movement for 9 seconds.
    /// </summary>
    public IEnumerator StartSequence(ulong id) {
        PlayerControllerB player = StartOfRound.Instance.allPlayerScripts[id];
        PlayerRevamp playerRevamp = player.gameObject.GetComponent<PlayerRevamp>();
        GameObject decal = Content.MainAssets.LoadAsset<GameObject>("Assets/custom/diversity/walker/Decal/HoleDecal.prefab");
        Instantiate(decal, player.transform.position, Quaternion.Euler(90, 0, 0));
        player.sourcesCausingSinking++;
        player.sinkingSpeedMultiplier = 0.1f;
        player.inAnimationWithEnemy = this;
        playerRevamp.sinkingFromWalker = true;
        playerRevamp.forceLook = true;
        playerRevamp.forceLookPosition = enemyHead.position;
        player.isMovementHindered++;
        player.hinderedMultiplier = 100f;
        yield return new WaitForSeconds(9);
        // Only the owner asks for the stairs teleport, so it is requested only once.
        if (IsOwner) {
            StartOfRoundRevamp.Instance.TeleportToStairsServerRpc(player.playerClientId);
            Diversity.mls.LogInfo("Teleporting to stairs!");
        }
        // Each counter raised at the start is lowered by one here, and the other fields are put
        // back to their neutral values, so the player is released.
        player.sourcesCausingSinking--;
        player.sinkingSpeedMultiplier = 0f;
        player.inAnimationWithEnemy = null;
        playerRevamp.forceLook = false;
        playerRevamp.forceLookPosition = Vector3.zero;
        inSpecialAnimationWithPlayer = null;
        inSpecialAnimation = false;
        playerRevamp.sinkingFromWalker = false;
        player.isMovementHindered--;
        player.hinderedMultiplier = 1f;
        // The owner makes everyone who can see the enemy blink and sets it back to lurking. The
        // enemy is then disabled on every client.
        if (IsOwner) 
        {
            BlinkServerRpc();
            StopChasingPlayerServerRpc(player.playerClientId, 1);
        }
        isDisabled = true;
    }
    #endregion Special Sequence
    #endregion Events

    /// <summary>
    /// After 3 seconds, freezes the door body and collapses each solid collider and its object to
    /// zero size, so the pieces no longer block anything.
    /// </summary>
    public IEnumerator RemoveCollider(BoxCollider[] colliders, Rigidbody rb) {
        yield return new WaitForSeconds(3);
        rb.isKinematic = true;
        foreach (var collider in colliders)
        {
            if (!collider.isTrigger) {
                collider.gameObject.transform.localScale = new Vector3(0, 0, 0);
                collider.size = new Vector3(0, 0, 0);
                collider.enabled = false;
            }
        }
    }

    /// <summary>
    /// Returns whatever agent.CalculatePath reports for pos and fills the given path.
    /// </summary>
    public bool CanReachDestination(Vector3 pos, NavMeshPath path)
    {
        if (agent.CalculatePath(pos, path))
        {
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Counts as seen if the local player has line of sight to the body, the head or the look
    /// position, each checked with the same 45 and 60 arguments.
    /// </summary>
    private bool IsSeenByLocalPlayer() {
        if (StartOfRound.Instance.localPlayerController.HasLineOfSightToPosition(transform.position, 45, 60) || StartOfRound.Instance.localPlayerController.HasLineOfSightToPosition(enemyHead.position, 45, 60) || StartOfRound.Instance.localPlayerController.HasLineOfSightToPosition(lookposition.position, 45, 60))
            return true;
        return false;
    }

    /// <summary>
    /// Steps are heard only during a chase. The target hears them only while it is in view, and
    /// only within 7 units. Other players hear them up to 32 units away.
    /// </summary>
    public void PlayFootStep() {
        if (currentBehaviourStateIndex == 2 || currentBehaviourStateIndex == 3) {
            if (hauntingLocalPlayer) {
                if (IsSeenByLocalPlayer()) {
                    DiversitySoundManager.PlaySound(DiversitySoundManager.SoundType.WalkerFootStep, true, 1f, 0f, false, transform.position, 7f);
                }
            }
            else {
                DiversitySoundManager.PlaySound(DiversitySoundManager.SoundType.WalkerFootStep, true, 1f, 0f, false, transform.position, 32f);
            }
        }
    }

    #region Hauntings

    [ServerRpc(RequireOwnership = false)]
    public void AddInsanityToPlayerServerRpc(ulong id, float insanity) {
        AddInsanityToPlayerClientRpc(id, insanity);
    }

    /// <summary>
    /// Applies on every client. Players without a PlayerRevamp component are skipped.
    /// </summary>
    [ClientRpc]
    public void AddInsanityToPlayerClientRpc(ulong id, float insanity) {
        PlayerControllerB player = StartOfRound.Instance.allPlayerScripts[id];
        PlayerRevamp playerRevamp = player.gameObject.GetComponent<PlayerRevamp>();
        if (!playerRevamp) return;
        playerRevamp.insaneMultiplier += insanity;
        Diversity.mls.LogInfo($"Adding {insanity} insanity to {player.playerUsername}!");
    }

    /// <summary>
    /// Tries AI nodes in random order. Each player camera within maxDistance of a node is tested
    /// with a Linecast, where true means something blocks the view. A node is accepted only if at
    /// least one camera is near it and every near camera is blocked. With two cameras in range
    /// returning true and true, the node is taken. With true and false, it is rejected and the list
    /// is cleared.
    /// </summary>
    private Vector3 FindPositionOutOfLOS(float maxDistance = 50f)
    {
        Vector3 forward = transform.right;
        checkIfNotInLOS.Clear();
        var distance = Vector3.Distance(transform.position, hauntingPlayer.transform.position);
        List<GameObject> list = allAINodes.OrderBy(x => UnityEngine.Random.value).ToList();
        for (int i = 0; i < list.Count; i++)
        {
            for (int j = 0; j < StartOfRound.Instance.allPlayerScripts.Length; j++) {
                if (Vector3.Distance(StartOfRound.Instance.allPlayerScripts[j].gameplayCamera.transform.position, list[i].transform.position) <= maxDistance)
                {
                    Diversity.mls.LogInfo(Physics.Linecast(StartOfRound.Instance.allPlayerScripts[j].gameplayCamera.transform.position, list[i].transform.position, StartOfRound.Instance.collidersAndRoomMaskAndDefault));
                    checkIfNotInLOS.Add(Physics.Linecast(StartOfRound.Instance.allPlayerScripts[j].gameplayCamera.transform.position, list[i].transform.position, StartOfRound.Instance.collidersAndRoomMaskAndDefault));
                }
            }
            if (!checkIfNotInLOS.Contains(false) && checkIfNotInLOS.Count > 0)
            {
                Debug.Log($"Found position with AI nodes within {maxDistance} units.");
                // The chosen node is snapped onto the NavMesh before the warp.
                return RoundManager.Instance.GetNavMeshPosition(list[i].transform.position, navHit);
            }
            else
            {
                checkIfNotInLOS.Clear();
            }
        }
        // No acceptable node.
        return Vector3.zero;
    }
    #endregion Haunting
    #endregion Unity Methods
}
