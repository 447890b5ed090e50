/*
 * Keeps the plug-in's per-round state on a singleton network behaviour: lists of lights, boosters,
 * sounds, dogs and blobs, plus the Bracken's rooms and the stairs. GenerateRoom lays prefabs in a
 * straight row along world +Z, and CreateStairs spawns the stairs; both record their instances in
 * generated so Reset can destroy them. Entering the stairs and being kidnapped go through a server
 * RPC that only rebroadcasts to a client RPC, so every client sets the same player state, while
 * the visual changes run only on that player's own client. Update shows the map's error text while
 * the map targets a kidnapped player.
 */
using System.Collections.Generic;
using System.Linq;
using Diversity.Player;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace Diversity.Misc
{
    /// <summary>
    /// Added to <see cref="StartOfRound"/>: the round's state, the Bracken's rooms and the stairs
    /// </summary>
    public class StartOfRoundRevamp : NetworkBehaviour
    {
        /// <summary>
        /// Set in Awake, so the last instance to wake wins; it stays null before that.
        /// </summary>
        public static StartOfRoundRevamp Instance;

        public List<GameObject> brackenLights = new List<GameObject>();
        public List<GameObject> affectedLights = new List<GameObject>();
        public List<RadarBoosterItem> radarBoosters = new List<RadarBoosterItem>();
        public List<GameObject> steamSounds = new List<GameObject>();
        public List<GameObject> lightBuzz = new List<GameObject>();
        public List<MouthDogAI> currentDogs = new List<MouthDogAI>();
        public List<PullObjects> currentBlobs = new List<PullObjects>();
        public bool dogsLinePlayed = false;

        // The Bracken's rooms
        public AudioSource ambience;
        public Vector3 roomsStart;
        /// <summary>
        /// Each placed room moves the next one 20 units along world +Z. For example, a start at
        /// (0,0,0) with two hallways puts them at z=20 and z=40, and the end room at z=60.
        /// </summary>
        private const float roomLength = 20f;

        public StairsManager stairs;
        /// <summary>
        /// Every object that GenerateRoom and CreateStairs instantiate, kept so Reset can destroy
        /// them all.
        /// </summary>
        private readonly List<GameObject> generated = new List<GameObject>();
        private GameObject errorText;

        private void Awake()
        {
            Instance = this;
            // Created here rather than taken from the scene; a spatialBlend of 0 plays it as 2D
            // sound, at the same loudness wherever the player stands. KidnapSequence sets its clip
            // and starts it.
            ambience = gameObject.AddComponent<AudioSource>();
            ambience.loop = true;
            ambience.spatialBlend = 0f;
        }

        private void Update()
        {
            // The ship's map tells when it targets a kidnapped player
            if (!errorText)
            {
                // Searched every frame until found, and Update does nothing else until then; once
                // cached, the object is not looked up again.
                Transform text = StartOfRound.Instance.mapScreenPlayerName.transform.parent.Find("ErrorText");
                if (!text) return;
                errorText = text.gameObject;
            }
            PlayerControllerB target = StartOfRound.Instance.mapScreen.targetedPlayer;
            PlayerRevamp targetRevamp = target ? target.gameObject.GetComponent<PlayerRevamp>() : null;
            // Hidden when the map has no target, when the target has no PlayerRevamp, or when its
            // kidnapped flag is false.
            errorText.SetActive(targetRevamp && targetRevamp.kidnapped);
        }

        /// <summary>
        /// The Bracken's rooms: the start room, the hallways in an order drawn from the seed, then the end room
        /// </summary>
        public void GenerateRoom(int seed, Vector3 position, GameObject testRoom, List<GameObject> hallways, GameObject startRoom, GameObject endRoom, bool test)
        {
            // Recorded before the test branch, so KidnapSequence teleports to this point in both
            // modes.
            roomsStart = position;
            if (test)
            {
                // In test mode the seed and the hallway list are ignored and only the test room is
                // placed.
                PlaceRoom(testRoom, position);
                return;
            }

            // This reseeds Unity's global random state. The same seed with the same hallway list
            // in the same order gives the same layout on every client, and any later code that
            // draws from Random continues from this seed.
            Random.InitState(seed);
            // Each hallway draws one random key, and sorting by the keys shuffles the list; every
            // hallway appears exactly once.
            List<GameObject> order = hallways.OrderBy(x => Random.value).ToList();

            position = PlaceRoom(startRoom, position);
            foreach (GameObject hallway in order)
            {
                position = PlaceRoom(hallway, position);
            }
            PlaceRoom(endRoom, position);
            Diversity.mls.LogInfo($"Generated the Bracken's rooms for seed {seed}: {string.Join(", ", order.Select(x => x.name))}");
        }

        private Vector3 PlaceRoom(GameObject prefab, Vector3 position)
        {
            generated.Add(Instantiate(prefab, position, Quaternion.identity));
            // Returns where the next room goes; the prefab's own size is not read, so rooms must
            // fit the fixed spacing.
            return position + Vector3.forward * roomLength;
        }

        public void CreateStairs(GameObject prefab, Vector3 position)
        {
            GameObject stairsObject = Instantiate(prefab, position, Quaternion.identity);
            generated.Add(stairsObject);
            // The true argument searches inactive children too. If the prefab has no
            // StairsManager, stairs stays null and TeleportToStairsClientRpc later logs an error
            // instead of teleporting.
            stairs = stairsObject.GetComponentInChildren<StairsManager>(true);
            Diversity.mls.LogInfo("Stairs created.");
        }

        /// <summary>
        /// RequireOwnership = false lets any client call this. The server does nothing but
        /// broadcast the same id to every client.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        public void TeleportToStairsServerRpc(ulong id)
        {
            TeleportToStairsClientRpc(id);
        }

        [ClientRpc]
        public void TeleportToStairsClientRpc(ulong id)
        {
            // The id is used directly as an index into allPlayerScripts.
            PlayerControllerB player = StartOfRound.Instance.allPlayerScripts[id];
            if (!stairs)
            {
                Diversity.mls.LogError("No stairs to teleport to!");
                return;
            }

            // Set on every client, so each client's stairs know who is inside; playerReset is
            // cleared for a new run.
            stairs.player = player;
            stairs.helmetContainer = player.localVisor.gameObject;
            stairs.started = true;
            stairs.playerReset = false;
            player.gameObject.GetComponent<PlayerRevamp>().inStairs = true;
            // Only the entering player's own client hides the helmet model, turns on the stairs
            // camera pass, hides the HUD and silences the game's ambience.
            if (player == GameNetworkManager.Instance.localPlayerController)
            {
                stairs.helmetContainer.transform.Find("ScavengerHelmet").gameObject.SetActive(false);
                HUDManagerRevamp.Instance.cameraFSPass.enabled = true;
                HUDManager.Instance.HideHUD(true);
                SoundManager.Instance.ambienceAudio.gameObject.SetActive(false);
                SoundManager.Instance.ambienceAudioNonDiagetic.gameObject.SetActive(false);
            }
            player.TeleportPlayer(stairs.startPosition.position);
            stairs.SetFloor();
            Diversity.mls.LogInfo($"{player.playerUsername} entered the stairs.");
        }

        [ServerRpc(RequireOwnership = false)]
        public void KidnapServerRpc(ulong id)
        {
            KidnapClientRpc(id);
        }

        [ClientRpc]
        public void KidnapClientRpc(ulong id)
        {
            PlayerControllerB player = StartOfRound.Instance.allPlayerScripts[id];
            // Needs a PlayerRevamp on the player object; the flag is what Update here and the
            // player's own code read.
            player.gameObject.GetComponent<PlayerRevamp>().kidnapped = true;
            Diversity.mls.LogInfo($"{player.playerUsername} was kidnapped by the Bracken.");
        }

        /// <summary>
        /// The crew switched the speaker off: it answers
        /// </summary>
        public void DisableSpeaker(AudioSource speaker)
        {
            // When the speaker option is off, switching the speaker off plays nothing.
            if (!Configuration.speaker.Value) return;
            speaker.PlayOneShot(DiversitySoundManager.GetRandomAudioClipByType(DiversitySoundManager.SoundType.SpeakerShutOff));
        }

        /// <summary>
        /// End of the round: clears its lists and flags, removes the rooms and stairs it made
        /// </summary>
        public void Reset()
        {
            brackenLights.Clear();
            affectedLights.Clear();
            radarBoosters.Clear();
            steamSounds.Clear();
            lightBuzz.Clear();
            currentDogs.Clear();
            currentBlobs.Clear();
            dogsLinePlayed = false;

            // Destroys everything this component instantiated. Clearing stairs afterwards means a
            // later stairs teleport logs an error until CreateStairs runs again.
            foreach (GameObject obj in generated)
            {
                Destroy(obj);
            }
            generated.Clear();
            stairs = null;
            // Only stops the clip; the clip and the enabled state that KidnapSequence set are
            // kept.
            ambience.Stop();
        }
    }
}
