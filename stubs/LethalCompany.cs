// Stand-in for Lethal Company's game classes (Assembly-CSharp): plain, not the game. Each class holds the
// members Diversity, the example and the tests use; a method does nothing or only the state change its
// name says. Every method a Diversity patch names is declared on the class the patch names.
using System.Collections;
using System.Collections.Generic;
using GameNetcodeStuff;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;

/// <summary>
/// The game's CauseOfDeath has many more values than these three; only the names kept here can be
/// used.
/// </summary>
public enum CauseOfDeath { Unknown, Bludgeoning, Strangulation }
public enum ScreenShakeType { Long }

public class EnemyType : ScriptableObject
{
    public string enemyName;
}

public class SpawnableEnemyWithRarity
{
    public EnemyType enemyType;
    public int rarity;
}

public class SelectableLevel : ScriptableObject
{
    public string PlanetName;
    public List<SpawnableEnemyWithRarity> Enemies = new List<SpawnableEnemyWithRarity>();
}

public class AISearchRoutine { }

public class ManualCameraRenderer : NetworkBehaviour
{
    public PlayerControllerB targetedPlayer;
}

public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance;
    public SelectableLevel[] levels = new SelectableLevel[0];
    public int randomMapSeed;
    public AudioClip shipIntroSpeechSFX, zeroDaysLeftAlertSFX, firedVoiceSFX;
    public TextMeshProUGUI mapScreenPlayerName;
    public ManualCameraRenderer mapScreen;
    public Animator shipAnimator;
    public AudioSource speakerAudioSource;
    public bool hangarDoorsClosed, allowLocalPlayerDeath = true, allPlayersDead;
    public PlayerControllerB[] allPlayerScripts = new PlayerControllerB[0];
    public PlayerControllerB localPlayerController;
    public int connectedPlayersAmount, collidersAndRoomMaskAndDefault = -1;

    private void Awake() => Instance = this;
    private void Start() { }
    private void Update() { }
    public void ResetShip() { }
    public void EndOfGame() { }
    public void DisableShipSpeakerLocalClient() => speakerAudioSource.Stop();
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;
    public PlayerControllerB localPlayerController;

    private void Awake() => Instance = this;
    public void Start() { }
}

public class RoundManager : NetworkBehaviour
{
    public static RoundManager Instance;
    public StartOfRound playersManager;
    public bool powerOffPermanently, hasInitializedLevelRandomSeed;
    public List<Animator> allPoweredLightsAnimators = new List<Animator>();
    public int lightsFlickered;

    private void Awake() => Instance = this;
    public void FinishGeneratingLevel() { }
    public void InitializeRandomNumberGenerators() => hasInitializedLevelRandomSeed = true;

    public void SwitchPower(bool on)
    {
        if (on && powerOffPermanently) return;
        foreach (Animator light in allPoweredLightsAnimators) light.SetBool("on", on);
    }

    public void FlickerLights(bool flickerFlashlights = false, bool disableFlashlights = false) => lightsFlickered++;
    public void PlayAudibleNoise(Vector3 noisePosition, float noiseRange = 10f, float noiseLoudness = 0.5f, int timesPlayedInSameSpot = 0, bool noiseIsInsideClosedShip = false, int noiseID = 0) { }
    /// <summary>
    /// Returns the position unchanged, while the game samples the NavMesh within sampleRadius and
    /// gives the nearest point on it.
    /// </summary>
    public Vector3 GetNavMeshPosition(Vector3 pos, NavMeshHit navMeshHit = default, float sampleRadius = 5f, int areaMask = -1) => pos;

    public static Vector3 FindMainEntrancePosition(bool getTeleportPosition = false, bool getOutsideEntrance = false)
    {
        foreach (EntranceTeleport entrance in FindObjectsOfType<EntranceTeleport>())
            if (entrance.entranceId == 0 && entrance.isEntranceToBuilding == getOutsideEntrance)
                return (getTeleportPosition && entrance.entrancePoint ? entrance.entrancePoint : entrance.transform).position;
        return Vector3.zero;
    }
}

public class EntranceTeleport : NetworkBehaviour
{
    public int entranceId;
    public bool isEntranceToBuilding;
    public Transform entrancePoint;
}

public class HUDManager : NetworkBehaviour
{
    public static HUDManager Instance;
    public TextMeshProUGUI[] controlTipLines = new TextMeshProUGUI[0];
    public bool hudHidden;
    public ScreenShakeType? lastScreenShake;

    private void Awake() => Instance = this;
    public void ShakeCamera(ScreenShakeType shakeType) => lastScreenShake = shakeType;
    public void HideHUD(bool hide) => hudHidden = hide;
}

public class SoundManager : NetworkBehaviour
{
    public static SoundManager Instance;
    public AudioMixer diageticMixer;
    public AudioSource ambienceAudio, ambienceAudioNonDiagetic;
    private float ambienceTimer;

    private void Awake() => Instance = this;

    private void Update()
    {
        SetPlayerVoiceFilters();
        ambienceTimer += Time.deltaTime;
        if (ambienceTimer >= 20f)
        {
            ambienceTimer = 0f;
            PlayAmbientSound();
        }
    }

    public void SetPlayerVoiceFilters()
    {
        for (int i = 0; i < StartOfRound.Instance.allPlayerScripts.Length; i++)
            diageticMixer.SetFloat(string.Format("PlayerVolume{0}", i), 0f);
    }

    public void PlayAmbientSound() => ambienceAudio.Play();
}

public class TimeOfDay : NetworkBehaviour
{
    public int profitQuota;
    private void Awake() { }
    public void SyncNewProfitQuotaClientRpc(int newProfitQuota, int overtimeBonus, int fulfilledQuota) => profitQuota = newProfitQuota;
}

public class QuickMenuManager : MonoBehaviour
{
    public SelectableLevel testAllEnemiesLevel;
    private void Start() => Debug_SetEnemyDropdownOptions();
    public void Debug_SetEnemyDropdownOptions() { }
}

public class Terminal : NetworkBehaviour { }
public class DoorLock : NetworkBehaviour { }

public class InteractTrigger : NetworkBehaviour
{
    public bool interactable = true;
}

public class ShipTeleporter : NetworkBehaviour
{
    private void Awake() { }
}

public class BreakerBox : NetworkBehaviour
{
    public bool isPowerOn = true;
    public RoundManager roundManager;

    public void Start() => roundManager = FindObjectOfType<RoundManager>();
    public void SetSwitchesOff() => isPowerOn = false;

    public void SwitchBreaker(bool on)
    {
        isPowerOn = on;
        roundManager.SwitchPower(on);
    }
}

public class SteamValveHazard : NetworkBehaviour
{
    public bool valveHasBurst;
    public AudioSource valveAudio;
    public InteractTrigger triggerScript;

    private void Start() { }
    private void Update() { }
}

public class GrabbableObject : NetworkBehaviour
{
    public bool isHeld, isBeingUsed;
    public PlayerControllerB playerHeldBy;

    public virtual void Start() { }
    public virtual void Update() { }
}

public class FlashlightItem : GrabbableObject
{
    public Light flashlightBulb;
    public override void Start() => base.Start();
    public override void Update() => base.Update();
}

public class RadarBoosterItem : GrabbableObject
{
    public bool radarEnabled;
    public override void Start() => base.Start();
    public void EnableRadarBooster(bool enable) => radarEnabled = enable;
}

public class WalkieTalkie : GrabbableObject
{
    public AudioSource target;
}

public class EnemyAI : NetworkBehaviour
{
    public EnemyType enemyType;
    public NavMeshAgent agent;
    public Animator creatureAnimator;
    public SkinnedMeshRenderer[] skinnedMeshRenderers = new SkinnedMeshRenderer[0];
    public GameObject[] allAINodes = new GameObject[0];
    public float AIIntervalTime = 0.2f, stunNormalizedTimer;
    public int currentBehaviourStateIndex;
    public bool isEnemyDead, movingTowardsTargetPlayer, moveTowardsDestination, inSpecialAnimation;
    public PlayerControllerB targetPlayer, inSpecialAnimationWithPlayer;
    private float updateTimer;

    public virtual void Start()
    {
        if (!agent) agent = GetComponentInChildren<NavMeshAgent>();
        allAINodes = GameObject.FindGameObjectsWithTag("AINode");
    }

    public virtual void Update()
    {
        if (isEnemyDead) return;
        updateTimer += Time.deltaTime;
        if (updateTimer >= AIIntervalTime)
        {
            updateTimer = 0f;
            DoAIInterval();
        }
        if (movingTowardsTargetPlayer && targetPlayer && agent) agent.SetDestination(targetPlayer.transform.position);
    }

    public virtual void DoAIInterval() { }
    public virtual void OnCollideWithPlayer(Collider other) { }
    public virtual void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1) { }

    public PlayerControllerB MeetsStandardPlayerCollisionConditions(Collider other, bool inKillAnimation = false, bool overrideIsInsideFactoryCheck = false)
    {
        // overrideIsInsideFactoryCheck is ignored here and no inside-or-outside test is made,
        // whereas the game turns away a player who is not in the same part of the map as the enemy
        // unless that flag is set.
        if (isEnemyDead || inKillAnimation || stunNormalizedTimer > 0f) return null;
        PlayerControllerB player = other.gameObject.GetComponent<PlayerControllerB>();
        if (player == null || player != GameNetworkManager.Instance.localPlayerController || player.isPlayerDead || !player.isPlayerControlled) return null;
        return player;
    }

    public void SwitchToBehaviourState(int stateIndex) => currentBehaviourStateIndex = stateIndex;

    [ServerRpc(RequireOwnership = false)]
    public void SwitchToBehaviourServerRpc(int stateIndex) => SwitchToBehaviourState(stateIndex);

    public void SetMovingTowardsTargetPlayer(PlayerControllerB playerScript)
    {
        targetPlayer = playerScript;
        movingTowardsTargetPlayer = true;
    }

    /// <summary>
    /// Sets the owner id directly, while the game asks the server to hand the enemy's network
    /// ownership to that client.
    /// </summary>
    public void ChangeOwnershipOfEnemy(ulong newOwnerClientId) => OwnerClientId = newOwnerClientId;
}

public class FlowermanAI : EnemyAI
{
    public bool inKillAnimation, startingKillAnimationLocalClient, carryingPlayerBody, isInAngerMode;
    public float angerMeter;
    public AudioSource crackNeckAudio;

    public override void Start() => base.Start();

    /// <summary>Catches the local player it touches: the kill animation starts.</summary>
    public override void OnCollideWithPlayer(Collider other)
    {
        PlayerControllerB player = MeetsStandardPlayerCollisionConditions(other, inKillAnimation || startingKillAnimationLocalClient || carryingPlayerBody);
        if (player == null) return;
        inKillAnimation = true;
        inSpecialAnimationWithPlayer = player;
        StartCoroutine(killAnimation());
    }

    /// <summary>Carries the player, snaps the neck, then kills them.</summary>
    public IEnumerator killAnimation()
    {
        carryingPlayerBody = true;
        yield return null;
        crackNeckAudio.Play();
        yield return new WaitForSeconds(0.5f);
        if (inSpecialAnimationWithPlayer) inSpecialAnimationWithPlayer.KillPlayer(Vector3.zero, true, CauseOfDeath.Strangulation);
    }

    public void FinishKillAnimation(bool carryingBody)
    {
        inKillAnimation = carryingPlayerBody = carryingBody;
        inSpecialAnimationWithPlayer = null;
    }

    [ServerRpc(RequireOwnership = false)]
    public void EnterAngerModeServerRpc(float angerTime) => EnterAngerModeClientRpc(angerTime);

    [ClientRpc]
    public void EnterAngerModeClientRpc(float angerTime)
    {
        angerMeter = angerTime;
        isInAngerMode = true;
        SwitchToBehaviourState(2);
    }
}

public class BlobAI : EnemyAI
{
    public float timeSinceHittingLocalPlayer, tamedTimer, angeredTimer;
    public override void Start() => base.Start();
    public override void OnCollideWithPlayer(Collider other) { }
}

public class CentipedeAI : EnemyAI
{
    public PlayerControllerB clingingToPlayer;
    public float damagePlayerInterval;
    public bool inDroppingOffPlayerAnim, singlePlayerSecondChanceGiven;

    public override void Start() => base.Start();

    public override void Update()
    {
        base.Update();
        if (clingingToPlayer) DamagePlayerOnIntervals();
    }

    public void DamagePlayerOnIntervals()
    {
        if (damagePlayerInterval > 0f) { damagePlayerInterval -= Time.deltaTime; return; }
        clingingToPlayer.DamagePlayer(10);
        damagePlayerInterval = 2f;
    }

    [ServerRpc(RequireOwnership = false)]
    public void StopClingingServerRpc(bool playerDead) => StopClingingClientRpc(playerDead);

    [ClientRpc]
    public void StopClingingClientRpc(bool playerDead) => clingingToPlayer = null;
}

public class HoarderBugAI : EnemyAI
{
    public bool inChase;
    public float timeSinceHittingPlayer;
    public override void OnCollideWithPlayer(Collider other) { }
}

public class SpringManAI : EnemyAI
{
    public bool stoppingMovement;
    public float timeSinceHittingPlayer;
    public override void OnCollideWithPlayer(Collider other) { }
}

public class CrawlerAI : EnemyAI
{
    public float timeSinceHittingPlayer;
    public override void Start() => base.Start();
    public override void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1) { }
    public override void OnCollideWithPlayer(Collider other) { }
}

public class SandSpiderAI : EnemyAI
{
    public float spiderSpeed = 4f, timeSinceHittingPlayer;
    public bool onWall, spoolingPlayerBody;
    public override void Start() => base.Start();
    public override void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1) { }
    public override void OnCollideWithPlayer(Collider other) { }
}

public class DressGirlAI : EnemyAI
{
    public PlayerControllerB hauntingPlayer;
    public override void Start() => base.Start();
    public override void Update() => base.Update();
    public void BeginChasing() => SwitchToBehaviourState(1);
    public void StopChasing() => SwitchToBehaviourState(0);
}

public class MouthDogAI : EnemyAI
{
    public override void Start() => base.Start();
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour
    {
        public ulong playerClientId, actualClientId;
        public string playerUsername = "Player";
        public int health = 100, isMovementHindered, sourcesCausingSinking;
        public bool isPlayerDead, isPlayerControlled = true, isInsideFactory, bleedingHeavily, disableMoveInput;
        public float insanityLevel, maxInsanityLevel = 50f, fearLevel, jumpForce = 13f, hinderedMultiplier = 1f, sinkingSpeedMultiplier;
        public CauseOfDeath causeOfDeath;
        public Light helmetLight;
        public Camera gameplayCamera;
        public Transform localVisor;
        public Animator playerBodyAnimator;
        public EnemyAI inAnimationWithEnemy;
        public GrabbableObject[] ItemSlots = new GrabbableObject[4];

        private void Awake() { }

        private void Update()
        {
            if (isInsideFactory && !isPlayerDead) insanityLevel = Mathf.Min(maxInsanityLevel, insanityLevel + Time.deltaTime * 0.1f);
        }

        /// <summary>The use-item click.</summary>
        public void ActivateItem_performed() { }

        /// <summary>
        /// Only records the death here: bodyVelocity, spawnBody and deathAnimation are ignored and
        /// no body is spawned, while the game's KillPlayer also creates the corpse and sends the
        /// death over the network.
        /// </summary>
        public void KillPlayer(Vector3 bodyVelocity, bool spawnBody = true, CauseOfDeath causeOfDeath = CauseOfDeath.Unknown, int deathAnimation = 0)
        {
            if (isPlayerDead || (this == GameNetworkManager.Instance.localPlayerController && !StartOfRound.Instance.allowLocalPlayerDeath)) return;
            isPlayerDead = true;
            isPlayerControlled = false;
            health = 0;
            this.causeOfDeath = causeOfDeath;
        }

        public void DamagePlayer(int damageNumber)
        {
            health -= damageNumber;
            if (health <= 0) KillPlayer(Vector3.zero);
        }

        public void JumpToFearLevel(float targetFearLevel, bool onlyGoUp = true)
        {
            if (!onlyGoUp || targetFearLevel > fearLevel) fearLevel = targetFearLevel;
        }

        public void TeleportPlayer(Vector3 pos) => transform.position = pos;

        public bool HasLineOfSightToPosition(Vector3 pos, float width = 45f, int range = 60, float proximityAwareness = -1f)
        {
            Transform eye = gameplayCamera.transform;
            return Vector3.Distance(eye.position, pos) <= range && Vector3.Angle(eye.forward, pos - eye.position) <= width
                && !Physics.Linecast(eye.position, pos);
        }
    }
}
