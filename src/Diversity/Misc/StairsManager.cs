/*
 * Runs the endless stairs sequence for the local player. Start derives a fixed set of floor
 * thresholds from the round's map seed. ChangeFloor, called when a flight is crossed, moves a
 * floor counter and rebuilds the floor through SetFloor. SetFloor reseeds UnityEngine.Random from
 * a per-floor seed before each roll, so a floor's layout, anomalies, props and jumpscares repeat
 * on every visit. Update drives the continuous effects (light intensity, camera redness, the main
 * loop and layered ambiences), and every stairInterval seconds DoStairsInterval may start short
 * rumble, static or flicker coroutines. Descending past the exit floor resets the floor, undoes
 * the stairs' changes and teleports the player to the main entrance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using Diversity.Player;
using GameNetcodeStuff;
using LCCutscene;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using Random = System.Random;

namespace Diversity.Misc
{
    /// <summary>
    /// Holds per-player state for one run of the stairs. It acts only while player is the local
    /// controller and playerReset is false. started, which is set outside this code, gates floor
    /// rebuilding and all timed effects.
    /// </summary>
    public class StairsManager : MonoBehaviour
    {
        public Transform startPosition;
        public bool started = false;
        public GameObject light = null;
        public GameObject helmetContainer = null;

        public AudioSource mainSource = null;
        public AudioSource lowAmbienceSource = null;
        public AudioSource midAmbienceSource = null;
        public AudioSource highAmbienceSource = null;
        public AudioSource shortAmbienceSource = null;

        public AudioSource rumbleSource = null;
        public AudioSource sfxSource = null;

        /// <summary>
        /// Starts at 1 and never drops below it. ChangeFloor moves it and sets it back to 1 on
        /// exit, and every per-floor roll and effect scales with it.
        /// </summary>
        public int floor = 1; // Floor counter
        private bool settingFloor = false; // Setting floor

        private bool doingStatic = false;
        private bool doingFlickering = false;
        /// <summary>
        /// Makes the light reparent onto helmetContainer only once, on the first Update frame after
        /// started becomes true.
        /// </summary>
        private bool lightSetUp = false;

        public bool goingUp = false;
        
        public AudioClip mainAmbience = null;
        public AudioClip[] lowAmbience = new AudioClip[1];
        public AudioClip[] midAmbience = new AudioClip[3];
        public AudioClip[] highAmbience = new AudioClip[1];
        public AudioClip[] shortAmbience = new AudioClip[3];
        public AudioClip[] rumbleSounds = new AudioClip[2];
        public AudioClip[] sfxSounds = new AudioClip[2];

        /// <summary>
        /// Each ambience channel uses three values: the base gap from SetAmbienceIntervals, the
        /// rolled gap (base plus a random amount) from SetRandomAmbienceIntervals, and the time
        /// counted toward that gap while the channel is silent.
        /// </summary>
        private float lowBaseInterval = 0f;
        private float lowRandomInterval = 0f;
        private float lowBaseCurrentInterval = 0f;

        private float midBaseInterval = 0f;
        private float midRandomInterval = 0f;
        private float midBaseCurrentInterval = 0f;
        
        private float highBaseInterval = 0f;
        private float highRandomInterval = 0f;
        private float highBaseCurrentInterval = 0f;
        
        private float shortBaseInterval = 0f;
        private float shortRandomInterval = 0f;
        private float shortBaseCurrentInterval = 0f;
        
        /// <summary>
        /// floorSeed is stairSeed + randomMapSeed + floor, so each floor number maps to one fixed
        /// seed for the map. stairSeed is fixed in Start.
        /// </summary>
        private int floorSeed = 0;
        private int stairSeed = 0;

        /// <summary>
        /// Thresholds rolled once in Start. They decide from which floor jumpscares, each ambience
        /// level and redness apply, and maxFloor is the floor past which descending exits.
        /// </summary>
        private int startFloor = 0;
        private int lowAmbienceFloor = 0;
        private int midAmbienceFloor = 0;
        private int highAmbienceFloor = 0;

        private int maxFloor = 0;

        private int rednessThreshold = 0;
        private float rednessAmount = 0f; 
        private bool rednessEnabled = false;

        /// <summary>
        /// Records whether this manager has added to player.isMovementHindered, so that counter is
        /// raised and lowered only once each.
        /// </summary>
        private bool isMovementHindered = false;

        public PlayerControllerB player = null;
        /// <summary>
        /// Set by ResetPlayer. Once it is true, Update, SetFloor and DoStairsInterval do nothing
        /// for this player.
        /// </summary>
        public bool playerReset = false;

        /// <summary>
        /// Set only in SetFloor from the floor thresholds. Level 1 enables the low and short
        /// channels in TryPlayingAmbiences, 2 adds mid, 3 adds high; the level also feeds the
        /// interval formulas.
        /// </summary>
        private int ambienceLevel = 0; // 0 - ambience disabled, 1 - loud ambience after previous level, 2 - mid ambience after previous level, 3 - quiet ambience after previous level

        public MeshRenderer[] meshes;
        
        public GameObject[] bloodAnomalies;
        public GameObject[] paintingAnomalies;
        public GameObject[] stairLayouts;
        public GameObject[] randomObjects;

        /// <summary>
        /// Material of the HUD's fullscreen pass; Update eases its _redness float every frame.
        /// </summary>
        private Material cameraMaterial = null;

        public StairJumpscare stairJumpscare;
        public StairJumpscare wallJumpscare;
        public StairJumpscare walkerJumpscare;

        public GameObject eyes;
        
        public GameObject cutsceneObject;
        public Transform cutsceneTransform;
        public Animator cutsceneAnimator;
        
        private float interval = 30f;
        /// <summary>
        /// Seconds between DoStairsInterval calls. stairCurrentInterval counts up to it in Update
        /// only while started and the player is alive.
        /// </summary>
        public float stairInterval = 4f;
        private float stairCurrentInterval = 0f;
        
        private void Start()
        {
            // Reseeding the shared UnityEngine.Random with the map seed makes stairSeed, and so
            // every threshold below, the same for the same map seed.
            UnityEngine.Random.InitState(StartOfRound.Instance.randomMapSeed);
            // Integer Range excludes the upper bound, so stairSeed is 1 to 999999.
            stairSeed = UnityEngine.Random.Range(1, 1000000); // Generate a random seed for stairs
            
            // Each threshold reseeds with stairSeed plus its own offset, so each value depends
            // only on stairSeed and not on how many draws came before. Upper bounds are exclusive:
            // startFloor is 3 to 9 and maxFloor is 35 to 59.
            UnityEngine.Random.InitState(stairSeed + 8000); // cast it to a new offset
            startFloor = UnityEngine.Random.Range(3, 10); // Starting floor
            
            UnityEngine.Random.InitState(stairSeed + 1000);
            lowAmbienceFloor = UnityEngine.Random.Range(2, 8); // Low Ambience floor
            
            UnityEngine.Random.InitState(stairSeed + 5000);
            midAmbienceFloor = UnityEngine.Random.Range(12, 16); // Mid Ambience floor
            
            UnityEngine.Random.InitState(stairSeed + 10000); 
            highAmbienceFloor = UnityEngine.Random.Range(18, 22); // High Ambience floor
            
            UnityEngine.Random.InitState(stairSeed + 66600); 
            rednessThreshold = UnityEngine.Random.Range(23, 25); // Redness floor
            
            UnityEngine.Random.InitState(stairSeed + 99900); 
            maxFloor = UnityEngine.Random.Range(35, 60); // EXIT Floor

            // Initial floorSeed for floor 1. SetFloor recomputes it the same way on every floor
            // change.
            floorSeed = stairSeed + StartOfRound.Instance.randomMapSeed + floor;
            
            cameraMaterial = HUDManagerRevamp.Instance.cameraFSPass.fullscreenPassMaterial;
            mainSource.clip = Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Stairs/Audios/Main Ambience/main.ogg");
            lowAmbience[0] = Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Stairs/Audios/Low Ambience/low1.ogg");
            midAmbience[0] = Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Stairs/Audios/Mid Ambience/mid1.ogg");
            midAmbience[1] = Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Stairs/Audios/Mid Ambience/mid2.ogg");
            midAmbience[2] = Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Stairs/Audios/Mid Ambience/mid3.ogg");
            highAmbience[0] = Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Stairs/Audios/High Ambience/high1.ogg");
            shortAmbience[0] = Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Stairs/Audios/Short Ambience/short1.ogg");
            shortAmbience[1] = Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Stairs/Audios/Short Ambience/short2.ogg");
            shortAmbience[2] = Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Stairs/Audios/Short Ambience/short3.ogg");
            rumbleSounds[0] = Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Stairs/Audios/Rumble/Rumble1.ogg");
            rumbleSounds[1] = Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Stairs/Audios/Rumble/Rumble2.ogg");
            
            // ambienceLevel is still 0 here, so the bases come out as low 10, mid 30, high 20 and
            // short 55 seconds until SetFloor raises the level.
            SetAmbienceIntervals();

            // Skipped while StaticNoise holds the static at its burst value, because that
            // coroutine restores the floor-based amount itself.
            if (!doingStatic)
            {
                SetStaticAmount();
            }
        }

        private void Update()
        {
            // All per-frame work is limited to the local player's own manager and stops once
            // ResetPlayer has run.
            if (player && !playerReset && player == StartOfRound.Instance.localPlayerController)
            {
                // Check if the player is dead
                if (player.isPlayerDead)
                {
                    // ResetPlayer sets playerReset, but the rest of this frame's block still runs.
                    // The isPlayerDead checks below keep it from restarting audio or timers.
                    ResetPlayer();
                }
                
                if (player == StartOfRound.Instance.localPlayerController)
                {
                    Light lightComponent = light.GetComponent<Light>();
                    // A running cutscene forces 50, otherwise a flicker burst randomizes the
                    // light, otherwise it stays at 150. During a flicker, Range(-0.2, 1.0) clamped
                    // to 0..1 leaves the light fully off for about one draw in six (0.2 of the 1.2
                    // span) and otherwise sets it anywhere up to 150.
                    if (doingFlickering && !CutsceneManager.Instance.cutscenePlaying)
                    {
                        // Randomize light behavior
                        lightComponent.intensity = Mathf.Clamp01(UnityEngine.Random.Range(-0.2f, 1.0f)) * 150f;
                    }
                    else if (CutsceneManager.Instance.cutscenePlaying)
                    {
                        lightComponent.intensity = 50f; // no twiddling fumbling clothing within my cutscene!
                    }
                    else
                    {
                        lightComponent.intensity = 150f; // Set to default intensity when not flickering
                    }
                
                    // Keeps the main ambience looping by restarting it whenever it stops, as long
                    // as the player is alive.
                    if (!mainSource.isPlaying && !player.isPlayerDead)
                    {
                        mainSource.Play();
                    }
                    else if (player.isPlayerDead)
                    {
                        mainSource.Stop();
                    }

                    if (started && !player.isPlayerDead)
                    {
                        // Advances only while started and alive, so time spent dead or before the
                        // start is not counted.
                        stairCurrentInterval += Time.deltaTime;

                        if (started && !lightSetUp)
                        {
                            lightSetUp = true;
                            // Parenting the light to helmetContainer at local zero makes it follow
                            // the player's helmet from now on.
                            light.transform.SetParent(helmetContainer.transform);
                            light.transform.localPosition = Vector3.zero;
                
                            light.GetComponent<Light>().intensity = 200f;
                        }

                        if (rednessEnabled)
                        {
                            // Lerp with t = deltaTime*2 closes a share of the gap each frame. At
                            // 60 fps t is about 0.033, so roughly 87% of the gap to the target
                            // closes in one second.
                            rednessAmount = Mathf.Lerp(rednessAmount, 0.8f, Time.deltaTime * 2f);
                            cameraMaterial.SetFloat("_redness", rednessAmount);
                        }
                        else
                        {
                            rednessAmount = Mathf.Lerp(rednessAmount, 0f, Time.deltaTime * 2f);
                            cameraMaterial.SetFloat("_redness", rednessAmount);
                        }
                        // Called every frame so the ambience timers advance with Time.deltaTime.
                        TryPlayingAmbiences();

                        // With the default stairInterval of 4, DoStairsInterval runs about every 4
                        // seconds. The timer is set to zero rather than reduced, so any overshoot
                        // is dropped.
                        if (stairCurrentInterval >= stairInterval)
                        {
                            stairCurrentInterval = 0.0f;
                            DoStairsInterval();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Undoes the stairs' effects on the player, on death or on leaving
        /// </summary>
        private void ResetPlayer()
        {
            // The audio stops on every call; only the block guarded by playerReset runs once.
            lowAmbienceSource.Stop();
            midAmbienceSource.Stop();
            highAmbienceSource.Stop();
            shortAmbienceSource.Stop();
            
            rumbleSource.Stop();
            mainSource.Stop();
            
            if (!playerReset)
            {
                if (player == StartOfRound.Instance.localPlayerController)
                {
                    // HUD, shake and ambience changes belong to the local view, so they are undone
                    // only for the local controller. A child named ScavengerHelmet must exist
                    // under helmetContainer for the last line to work.
                    HUDManagerRevamp.Instance.shakeIntensity = 0f;
                    HUDManagerRevamp.Instance.cameraFSPass.enabled = false;
                    HUDManager.Instance.HideHUD(false);
                    SoundManager.Instance.ambienceAudio.gameObject.SetActive(true);
                    SoundManager.Instance.ambienceAudioNonDiagetic.gameObject.SetActive(true);
                    helmetContainer.transform.Find("ScavengerHelmet").gameObject.SetActive(true); 
                }

                // this is acceptable so people don't have to re-join the lobby after the level.
                var script = player.gameObject.GetComponent<PlayerRevamp>();
                if (script)
                {
                    script.inStairs = false;
                }

                playerReset = true;
            }
        }

        /// <summary>
        /// Called by the triggers at each end of the flight: one floor deeper going down, one up going up
        /// </summary>
        public void ChangeFloor(bool up)
        {
            // goingUp is kept for SetFloor, which uses it to decide whether jumpscares on the new
            // floor are armed.
            goingUp = up;
            // Only descending past maxFloor exits; going up never does. With maxFloor 40,
            // descending from floor 40 exits, and descending from 39 only reaches 40.
            if (!goingUp && floor >= maxFloor)
            {
                // EXIT Floor: back to the facility's main entrance
                floor = 1;
                // SetFloor runs while playerReset is still false, so floor 1 turns redness and the
                // movement hindrance back off. Called after ResetPlayer it would return early and
                // leave player.isMovementHindered raised.
                SetFloor();
                ResetPlayer();
                player.TeleportPlayer(RoundManager.FindMainEntrancePosition(true));
                Diversity.mls.LogMessage("Left the stairs.");
                return;
            }

            // Going up from floor 1 stays on 1. Going down adds one with no clamp, because the
            // check above handles maxFloor.
            floor = goingUp ? Math.Max(1, floor - 1) : floor + 1;
            SetFloor();
        }

        public void SetFloor()
        {
            // Acts only for a live, started player who has not been reset. Otherwise ChangeFloor
            // still moves the counter, but no scenery or effects are rebuilt.
            if (player && !playerReset)
            {
                if (started && !player.isPlayerDead) // Check if player is already inThere
                {
                    settingFloor = true;
                    
                    // Clearing triggered here resets all three jumpscares; the branch below then
                    // re-arms or blocks them for the new floor.
                    stairJumpscare.triggered = false;
                    wallJumpscare.triggered = false;
                    walkerJumpscare.triggered = false;
                    floorSeed = stairSeed + StartOfRound.Instance.randomMapSeed + floor;
                    
                    // Later lines win, so the highest threshold reached sets the level. Below
                    // lowAmbienceFloor none of them fire and the previous level is kept. With
                    // thresholds 5, 14 and 20, floor 15 gives level 2.
                    if (floor >= lowAmbienceFloor) { ambienceLevel = 1; }
                    if (floor >= midAmbienceFloor) { ambienceLevel = 2; }
                    if (floor >= highAmbienceFloor) { ambienceLevel = 3; }

                    // From rednessThreshold (23 or 24) onward the camera turns red and movement is
                    // slowed. The flag keeps the player's hindrance counter from being raised
                    // twice, or lowered by more than this code added.
                    if (floor >= rednessThreshold) 
                    { 
                        rednessEnabled = true;
                        if (!isMovementHindered) 
                        {
                            player.isMovementHindered++;
                            player.hinderedMultiplier = 1.1f; // Increase hindered multiplier 
                            isMovementHindered = true;
                        }
                    }
                    else 
                    { 
                        rednessEnabled = false;
                        if (isMovementHindered)
                        {
                            player.isMovementHindered--;
                            player.hinderedMultiplier = 1f; // Reset hindered multiplier
                            isMovementHindered = false;            
                        }
                    }

                    // SetAmbienceIntervals must follow the ambienceLevel update so the new bases
                    // match the new level. Moss and static scale with the new floor.
                    SetMossAmount();
                    SetStaticAmount();
                    SetAmbienceIntervals();

                    int jumpscareAmount = 0;
                    // Normal jumpscares run from startFloor up to maxFloor - 1. Outside that range
                    // all three stay marked as triggered.
                    bool canTriggerNormalJumpscares = floor >= startFloor && floor < maxFloor;
                    if (canTriggerNormalJumpscares)
                    {
                        // Each jumpscare gets its own value from floorSeed plus a fixed offset.
                        // All three are compared against one threshold that also comes from
                        // floorSeed, so a floor's outcome repeats on every visit.
                        float stairRoll = RollChanceWithOffset(32);
                        float wallRoll = RollChanceWithOffset(82);
                        float walkerRoll = RollChanceWithOffset(19);
                        
                        // The walker children start hidden on each floor change.
                        stairJumpscare.walker.SetActive(false);
                        wallJumpscare.walker.SetActive(false);
                        walkerJumpscare.walker.SetActive(false);

                        // Threshold example: on floor 10 it is 0.05 to 0.10 plus 0.10, so 0.15 to
                        // 0.20. From floor 28 on it is always the 0.33 cap.
                        if (stairRoll <= RollChanceBasedOnFloorSeed(0.33f)) 
                        {
                            stairJumpscare.gameObject.SetActive(true);
                            jumpscareAmount++;
                        }
                        else
                        {
                            stairJumpscare.gameObject.SetActive(false);
                        }

                        if (wallRoll <= RollChanceBasedOnFloorSeed(0.33f)) 
                        {
                            wallJumpscare.gameObject.SetActive(true);
                            jumpscareAmount++;
                        }
                        else
                        {
                            wallJumpscare.gameObject.SetActive(false);
                        }

                        if (walkerRoll <= RollChanceBasedOnFloorSeed(0.33f)) 
                        {
                            walkerJumpscare.gameObject.SetActive(true);
                            jumpscareAmount++;
                        }
                        else
                        {
                            walkerJumpscare.gameObject.SetActive(false);
                        }
                        
                        // Arriving from below marks the jumpscares as already triggered, so they
                        // fire only on floors reached by going down.
                        if (goingUp)
                        {
                            stairJumpscare.triggered = true;
                            wallJumpscare.triggered = true;
                            walkerJumpscare.triggered = true;
                        }
                        else
                        {
                            stairJumpscare.triggered = false;
                            wallJumpscare.triggered = false;
                            walkerJumpscare.triggered = false;
                        }
                    }
                    else
                    {
                        stairJumpscare.triggered = true;
                        wallJumpscare.triggered = true;
                        walkerJumpscare.triggered = true;
                    }

                    // Used only for the log line; levels 3 and above print as High.
                    string ambienceLevelLog = "None";
                    if (ambienceLevel == 0) { ambienceLevelLog = "None"; }
                    else if (ambienceLevel == 1) { ambienceLevelLog = "Low"; }
                    else if (ambienceLevel == 2) { ambienceLevelLog = "Mid"; }
                    else if (ambienceLevel >= 3) { ambienceLevelLog = "High"; }
                    
                    // These run after floorSeed is updated, and each one reseeds from it.
                    SetAnomalies();
                    SetStairsLayout();
                    SetStairsObjects();
                    Diversity.mls.LogMessage($"Current floor: {floor}");
                    Diversity.mls.LogMessage($"Current floor seed: {floorSeed}");
                    Diversity.mls.LogMessage($"Setting ambience level to: {ambienceLevelLog}");
                    Diversity.mls.LogMessage($"Setting redness to: {rednessEnabled}");
                    // The hindrance always follows redness, so rednessEnabled is logged here as
                    // well.
                    Diversity.mls.LogMessage($"Setting player hindered to: {rednessEnabled}");
                    Diversity.mls.LogMessage($"ignoring jumpscares: {!canTriggerNormalJumpscares}");
                    Diversity.mls.LogMessage($"Setting jumpscare amount to: {jumpscareAmount}");
                    settingFloor = false;
                }
            }
        }

        /// <summary>
        /// Each enabled channel counts time only while its source is silent. Once the count reaches
        /// the rolled interval, it plays a random clip, so each gap is measured from the end of the
        /// previous clip. Until the first DoStairsInterval the rolled intervals are still 0, so an
        /// enabled channel plays at once.
        /// </summary>
        private void TryPlayingAmbiences()
        {
            if (ambienceLevel >= 1) // low
            {
                if (!lowAmbienceSource.isPlaying)
                {
                    lowBaseCurrentInterval += Time.deltaTime;

                    if (lowBaseCurrentInterval >= lowRandomInterval)
                    {
                        lowBaseCurrentInterval = 0.0f;

                        AudioClip audioClip = lowAmbience[UnityEngine.Random.Range(0, lowAmbience.Length)];
                        lowAmbienceSource.PlayOneShot(audioClip);
                    }
                }
                // The short channel shares the level-1 gate with the low channel but keeps its own
                // timer.
                if (!shortAmbienceSource.isPlaying)
                {
                    shortBaseCurrentInterval += Time.deltaTime;

                    if (shortBaseCurrentInterval >= shortRandomInterval)
                    {
                        shortBaseCurrentInterval = 0.0f;

                        AudioClip audioClip = shortAmbience[UnityEngine.Random.Range(0, shortAmbience.Length)];
                        shortAmbienceSource.PlayOneShot(audioClip);
                    }
                }
            }

            if (ambienceLevel >= 2) // mid
            {
                if (!midAmbienceSource.isPlaying)
                {
                    midBaseCurrentInterval += Time.deltaTime;

                    if (midBaseCurrentInterval >= midRandomInterval)
                    {
                        midBaseCurrentInterval = 0.0f;

                        AudioClip audioClip = midAmbience[UnityEngine.Random.Range(0, midAmbience.Length)];
                        midAmbienceSource.PlayOneShot(audioClip);
                    }
                }
            }

            if (ambienceLevel >= 3) // high
            {
                if (!highAmbienceSource.isPlaying)
                {
                    highBaseCurrentInterval += Time.deltaTime;

                    if (highBaseCurrentInterval >= highRandomInterval)
                    {
                        highBaseCurrentInterval = 0.0f;

                        AudioClip audioClip = highAmbience[UnityEngine.Random.Range(0, highAmbience.Length)];
                        highAmbienceSource.PlayOneShot(audioClip);
                    }
                }
            }
        }
        
        /// <summary>
        /// Rerolls the ambience gaps, then makes three independent 5% rolls for a rumble, a static
        /// burst and a light flicker. Each needs ambienceLevel 1 or more, so nothing fires before
        /// lowAmbienceFloor is reached.
        /// </summary>
        private void DoStairsInterval()
        {
            if (player && !playerReset && player == StartOfRound.Instance.localPlayerController)
            {
                if (started && !player.isPlayerDead) // Check if player is already inThere
                {
                    Diversity.mls.LogMessage("DOING STAIRS INTERVAL!");
                    // Rerolling here gives each channel a new gap about every stairInterval
                    // seconds, even if its timer is already counting.
                    SetRandomAmbienceIntervals();

                    if (UnityEngine.Random.value <= 0.05f)
                    {
                        if (ambienceLevel >= 1) // rumble
                        {
                            // A rumble is skipped while one is still playing, so rumbles and
                            // shakes are not stacked from this path.
                            if (!rumbleSource.isPlaying)
                            {
                                DoRumble();
                            }
                        }
                    }
                    
                    if (UnityEngine.Random.value <= 0.05f)
                    {
                        if (ambienceLevel >= 1)
                        {
                            CreateStatic();
                        }
                    }
                    
                    if (UnityEngine.Random.value <= 0.05f)
                    {
                        if (ambienceLevel >= 1)
                        {
                            Flicker();
                        }
                    }
                }
            }
        }

        private void SetAnomalies()
        {
            // Each blood anomaly is shown with chance floor / maxFloor. For floor 20 of 40 that is
            // 0.5, and at maxFloor it is 1.
            UnityEngine.Random.InitState(floorSeed);
            
            foreach (GameObject bloodAnomaly in bloodAnomalies)
            {
                if (UnityEngine.Random.value <= (float)floor / maxFloor)
                {
                    bloodAnomaly.SetActive(true);
                } 
                else 
                {
                    bloodAnomaly.SetActive(false);
                }
            }
        }

        private void SetStairsLayout()
        {
            // Seeding from floorSeed picks the same layout for a floor every time. stairLayouts
            // needs at least one entry, because the index is used directly. All other layouts are
            // hidden before the chosen one is shown.
            UnityEngine.Random.InitState(floorSeed);
            
            int index = UnityEngine.Random.Range(0, stairLayouts.Length);

            GameObject floorLayout = stairLayouts[index];
            
            foreach (GameObject layout in stairLayouts)
            {
                if (layout != floorLayout)
                {
                    layout.SetActive(false);
                }   
            }
            
            floorLayout.SetActive(true);

            // Only the layout named cracked can show the eyes. Its roll uses offset 383 against
            // the same floor threshold as the jumpscares.
            if (floorLayout.name == "cracked")
            {
                float eyesRoll = RollChanceWithOffset(383);
                
                if (eyesRoll <= RollChanceBasedOnFloorSeed(0.33f)) 
                {
                    eyes.SetActive(true);
                }
                else
                {
                    eyes.SetActive(false);
                }
            }
            else
            {
                eyes.SetActive(false);
            }
        }

        private void SetStairsObjects()
        {
            // Each random object is shown with a fixed 20% chance, which also repeats per floor.
            UnityEngine.Random.InitState(floorSeed);
            
            foreach (GameObject randomObject in randomObjects)
            {
                if (UnityEngine.Random.value <= 0.20f)
                {
                    randomObject.SetActive(true);
                }
                else
                {
                    randomObject.SetActive(false);
                }
            }
        }

        private void SetAmbienceIntervals()
        {
            // Each base moves 5 seconds per level away from level 1 (short moves 15). Level 3
            // gives low 25, mid 15, high 5 and short 10, so low gaps lengthen while the others
            // shorten.
            lowBaseInterval = 15f + (ambienceLevel-1) * 5f;
            midBaseInterval = 25f - (ambienceLevel-1) * 5f;
            highBaseInterval = 15f - (ambienceLevel-1) * 5f;
            shortBaseInterval = 40f - (ambienceLevel-1) * 15f;
        }

        private void SetRandomAmbienceIntervals()
        {
            // Float Range includes both ends. At level 2 the mid gap is 20 plus 2 to 15, so 22 to
            // 35 seconds.
            lowRandomInterval = lowBaseInterval + UnityEngine.Random.Range(2f, 5f);
            midRandomInterval = midBaseInterval + UnityEngine.Random.Range(2f, 15f);
            highRandomInterval = highBaseInterval + UnityEngine.Random.Range(2f, 15f);
            shortRandomInterval = shortBaseInterval + UnityEngine.Random.Range(1f, 10f);
        }

        /// <summary>
        /// Reseeding with floorSeed on each call returns the same value for a floor however often
        /// it is asked: 0.05 to 0.10 plus 0.01 per floor, capped at maxCap.
        /// </summary>
        private float RollChanceBasedOnFloorSeed(float maxCap)
        {
            UnityEngine.Random.InitState(floorSeed);

            return Mathf.Clamp(UnityEngine.Random.Range(0.05f, 0.10f) + 0.01f * floor, 0f, maxCap);
        }

        /// <summary>
        /// The offset gives each caller its own repeatable value from 0 to 1 for the current floor.
        /// </summary>
        private float RollChanceWithOffset(int offset)
        {
            UnityEngine.Random.InitState(floorSeed + offset);

            return UnityEngine.Random.value;
        }

        public void SetStaticAmount()
        {
            HUDManagerRevamp.Instance.staticIntensity = GetStaticAmount();
        }

        public float GetStaticAmount()
        {
            // maxFloor is at least 35, so the divisor is 15 or more. With maxFloor 40 and floor
            // 10, the result is 10/20 + 0.05 = 0.55, times 0.075 = 0.04125. The 0.075 maximum is
            // reached at 95% of maxFloor - 20.
            return Mathf.Clamp01(floor / (maxFloor - 20f) + 0.05f) * 0.075f;
        }

        private void SetMossAmount()
        {
            foreach (MeshRenderer meshRenderer in meshes)
            {
                // Renderer.materials returns this renderer's own material instances, so moss is
                // set per renderer rather than on the shared assets.
                Material[] materials = meshRenderer.materials;
                foreach (Material material in materials)
                {
                    // Moss grows linearly to 0.9 at floor maxFloor - 20 and stays there. Floor 10
                    // with maxFloor 40 gives 0.45.
                    material.SetFloat("_moss", Mathf.Clamp01(floor / (maxFloor - 20f)) * 0.9f);
                }
            }
        }

        private void DoRumble()
        {
            rumbleSource.PlayOneShot(rumbleSounds[UnityEngine.Random.Range(0, rumbleSounds.Length)]);

            // The shake starts 0.25 seconds after the sound.
            StartCoroutine(LongShake());
        }

        private void CreateStatic()
        {
            StartCoroutine(StaticNoise());
        }

        private void Flicker()
        {
            StartCoroutine(FlickeringCamera());
        }

        private IEnumerator LongShake()
        {
            yield return new WaitForSeconds(0.25f);
            // Sets a fixed shake of 0.1 for 3 seconds and then 0, overwriting whatever
            // shakeIntensity held.
            HUDManagerRevamp.Instance.shakeIntensity = 0.1f;
            yield return new WaitForSeconds(3f);
            HUDManagerRevamp.Instance.shakeIntensity = 0f;
        }
        
        private IEnumerator StaticNoise()
        {
            // doingStatic marks the one-second burst at 0.4. Afterwards the floor-based amount is
            // restored from the current floor.
            doingStatic = true;
            HUDManagerRevamp.Instance.staticIntensity = 0.4f;
            yield return new WaitForSeconds(1f);
            doingStatic = false;
            SetStaticAmount();
        }
        
        private IEnumerator FlickeringCamera()
        {
            // Update reads doingFlickering and randomizes the light for this one second.
            doingFlickering = true;
            yield return new WaitForSeconds(1f);
            doingFlickering = false;
        }
    }
}
