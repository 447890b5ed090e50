/*
 * Builds a minimal host for the Diversity plug-in and plays one round with it. Main runs the steps
 * in a fixed order. The plug-in loads first, so its Harmony patches are in place before any game
 * component wakes. StartGame then builds the managers under an inactive root and activates them
 * together. AddPlayer and GenerateLevel read StartOfRound.Instance and RoundManager.Instance, so
 * StartGame must run before them. Child is the shared helper that creates and parents every
 * object.
 */
using System.Collections.Generic;
using System.Linq;
using GameNetcodeStuff;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Audio;

namespace Example
{
    /// <summary>
    /// The start: does the host's part and no more. As BepInEx it loads the plug-in; as the game it makes its
    /// managers and one local player, generates a level, runs a few seconds and ends the round.
    /// </summary>
    public static class Host
    {
        private static Diversity.Diversity plugin;

        public static void Main()
        {
            LoadPlugin();
            StartGame();
            GenerateLevel();
            Engine.Run(5f);
            StartOfRound.Instance.EndOfGame();
        }

        /// <summary>As BepInEx: the plug-in on a GameObject that outlives the scenes.</summary>
        public static void LoadPlugin()
        {
            // Unity's bool test on the stored component makes repeated calls do nothing while the
            // plug-in lives; once its GameObject is destroyed the test fails and a new one is
            // made.
            if (plugin) return;
            GameObject manager = new GameObject("BepInEx_Manager");
            // Scene loads leave this object in place, so the plug-in outlives any scene StartGame
            // replaces.
            Object.DontDestroyOnLoad(manager);
            plugin = manager.AddComponent<Diversity.Diversity>();
        }

        /// <summary>As the game: a new scene with its managers and one local player, awake and started.</summary>
        public static void StartGame(int seed = 1000)
        {
            Engine.Reset();
            GameObject systems = new GameObject("Systems");
            // In Unity, components added under an inactive GameObject get no Awake until it is
            // activated, so every field set below is in place before the managers wake.
            systems.SetActive(false);

            NetworkManager network = Child(systems, "NetworkManager").AddComponent<NetworkManager>();
            GameObject flowerman = Engine.Prefab("Flowerman");
            flowerman.AddComponent<FlowermanAI>();
            // Adds the Flowerman prefab to the network manager's prefab list, so the network
            // manager has it as a known prefab.
            network.NetworkConfig.Prefabs.m_Prefabs.Add(new NetworkPrefab { Prefab = flowerman });
            GameNetworkManager networkManager = Child(systems, "GameNetworkManager").AddComponent<GameNetworkManager>();

            SoundManager sound = Child(systems, "SoundManager").AddComponent<SoundManager>();
            sound.diageticMixer = new AudioMixer();
            sound.ambienceAudio = Child(sound.gameObject, "Ambience").AddComponent<AudioSource>();
            sound.ambienceAudio.clip = new AudioClip { name = "ambience" };
            sound.ambienceAudioNonDiagetic = Child(sound.gameObject, "AmbienceNonDiagetic").AddComponent<AudioSource>();

            HUDManager hud = Child(systems, "HUDManager").AddComponent<HUDManager>();
            hud.controlTipLines = new[] { Child(hud.gameObject, "ControlTip").AddComponent<TextMeshProUGUI>() };

            GameObject ship = Child(systems, "HangarShip");
            GameObject mapScreen = Child(ship, "MapScreen");
            StartOfRound round = Child(systems, "StartOfRound").AddComponent<StartOfRound>();
            round.randomMapSeed = seed;
            round.shipAnimator = ship.AddComponent<Animator>();
            round.mapScreen = mapScreen.AddComponent<ManualCameraRenderer>();
            round.mapScreenPlayerName = Child(mapScreen, "PlayerName").AddComponent<TextMeshProUGUI>();
            round.speakerAudioSource = Child(ship, "Speaker").AddComponent<AudioSource>();
            round.shipIntroSpeechSFX = new AudioClip { name = "IntroSpeech" };
            round.zeroDaysLeftAlertSFX = new AudioClip { name = "ZeroDaysLeft" };
            round.firedVoiceSFX = new AudioClip { name = "Fired" };
            // Three moons, each a fresh SelectableLevel whose only field set is its planet name.
            round.levels = new[] { "Experimentation", "Assurance", "Vow" }.Select(Level).ToArray();

            RoundManager roundManager = Child(systems, "RoundManager").AddComponent<RoundManager>();
            roundManager.playersManager = round;
            Child(systems, "TimeOfDay").AddComponent<TimeOfDay>();
            QuickMenuManager menu = Child(systems, "QuickMenu").AddComponent<QuickMenuManager>();
            menu.testAllEnemiesLevel = Level("Test");
            // The test level's single enemy entry is a Flowerman with rarity 100.
            menu.testAllEnemiesLevel.Enemies.Add(new SpawnableEnemyWithRarity { enemyType = new EnemyType { enemyName = "Flowerman" }, rarity = 100 });

            // Activating the root wakes all the managers together, after all their references are
            // assigned.
            systems.SetActive(true);
            PlayerControllerB player = AddPlayer("Player");
            // The one player is the local controller of both managers and the map screen's target.
            networkManager.localPlayerController = round.localPlayerController = round.mapScreen.targetedPlayer = player;
            Engine.Step();
        }

        /// <summary>A player as the game makes one: the body, its physics box, map dot, visor, camera and helmet light.</summary>
        public static PlayerControllerB AddPlayer(string name)
        {
            GameObject body = new GameObject(name) { tag = "Player" };
            // The body stays inactive until the end, so the player's Awake, and the plug-in's
            // postfix on it, see every part added below.
            body.SetActive(false);
            body.AddComponent<Collider>();
            PlayerControllerB player = body.AddComponent<PlayerControllerB>();
            player.playerUsername = name;
            // Ids follow the current count: the first player added gets 0 and the second gets 1.
            // This reads StartOfRound.Instance, so StartGame must have run first.
            player.playerClientId = player.actualClientId = (ulong)StartOfRound.Instance.allPlayerScripts.Length;
            player.playerBodyAnimator = body.AddComponent<Animator>();
            Child(body, "PlayerPhysicsBox").AddComponent<Collider>();
            Child(Child(body, "Misc"), "MapDot");
            GameObject visor = Child(body, "ScavengerHelmetContainer");
            Child(visor, "ScavengerHelmet");
            player.localVisor = visor.transform;
            GameObject cameraContainer = Child(body, "CameraContainer");
            cameraContainer.transform.localPosition = new Vector3(0f, 1.6f, 0f);
            player.gameplayCamera = Child(cameraContainer, "MainCamera").AddComponent<Camera>();
            player.helmetLight = Child(body, "HelmetLight").AddComponent<Light>();
            // Append builds a new array on each call, so the list grows by one player per call.
            StartOfRound.Instance.allPlayerScripts = StartOfRound.Instance.allPlayerScripts.Append(player).ToArray();
            body.SetActive(true);
            return player;
        }

        /// <summary>As the game's dungeon generator: a facility with lights, a breaker, AI nodes and a main entrance.</summary>
        public static void GenerateLevel()
        {
            GameObject level = new GameObject("Level");
            for (int i = 0; i < 4; i++)
            {
                GameObject fixture = Child(level, "HangingLight" + i);
                // Four lights along x, at 0, 10, 20 and 30, each 3 units up.
                fixture.transform.position = new Vector3(i * 10f, 3f, 0f);
                Animator animator = fixture.AddComponent<Animator>();
                animator.SetBool("on", true);
                Child(fixture, "Light").AddComponent<Light>();
                // Each light's animator already has its "on" flag set when it joins the round
                // manager's powered lights.
                RoundManager.Instance.allPoweredLightsAnimators.Add(animator);
            }
            Child(level, "BreakerBox").AddComponent<BreakerBox>().transform.position = new Vector3(5f, 0f, 5f);
            for (int i = 0; i < 4; i++)
            {
                // No position is set, so all four AI nodes sit at the level's origin.
                Child(level, "AINode" + i).tag = "AINode";
            }
            EntranceTeleport entrance = Child(level, "EntranceTeleportA").AddComponent<EntranceTeleport>();
            entrance.entrancePoint = Child(entrance.gameObject, "EntrancePoint").transform;
            entrance.transform.position = new Vector3(0f, 0f, -20f);
            // This is called last, so the finished level already holds every object made above.
            RoundManager.Instance.FinishGeneratingLevel();
        }

        public static GameObject Child(GameObject parent, string name)
        {
            GameObject child = new GameObject(name);
            // Passing false for worldPositionStays keeps the child's local position at zero, so it
            // starts at its parent's origin.
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        private static SelectableLevel Level(string name)
        {
            // ScriptableObjects are created through CreateInstance rather than new.
            SelectableLevel level = ScriptableObject.CreateInstance<SelectableLevel>();
            level.PlanetName = name;
            return level;
        }
    }
}
