/*
 * Tests the Walker (LongBoiAI) and the stairs it sends players to, building both by hand in the
 * simulated world and driving frames through Engine. The helpers place AI nodes and a wall, build
 * the Walker and the stairs, walk a player through the floor triggers, read private StairsManager
 * fields by reflection, and step time until a condition holds. The tests follow a haunted player
 * from hidden nodes into the stairs, a door bash, and what entering and dying in the stairs
 * changes. They also cover per-floor layouts and scares, the redness threshold and the way out at
 * the bottom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Diversity.Misc;
using Diversity.Monsters;
using Diversity.Player;
using Example;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace Diversity.Tests
{
    public class WalkerStairsTests
    {
        /// <summary>
        /// This is the node the tests expect the Walker to appear at: 20 m along z, behind the wall
        /// that Nodes puts at z = 10.
        /// </summary>
        private static readonly Vector3 hidden = new Vector3(0f, 0f, 20f);

        // AI nodes around the players at the origin: one behind a wall, two in sight, five past 50 m.
        private static void Nodes()
        {
            GameObject[] nodes = GameObject.FindGameObjectsWithTag("AINode");
            // The existing nodes take these spots in order: (0, 0, 20) is hidden, the two at x =
            // ±20 are in sight of the origin, and (0, 0, 100) is far away.
            Vector3[] spots = { hidden, new Vector3(20f, 0f, 0f), new Vector3(-20f, 0f, 0f), new Vector3(0f, 0f, 100f) };
            for (int i = 0; i < nodes.Length; i++) nodes[i].transform.position = spots[i];
            // Four more nodes at x = 100 join the far one, making five past 50 m.
            for (int i = 0; i < 4; i++) new GameObject("Far") { tag = "AINode" }.transform.position = new Vector3(100f, 0f, i);
            GameObject wall = new GameObject("Wall");
            wall.transform.position = new Vector3(0f, 1f, 10f);
            // A 10 × 10 × 1 box at z = 10 stands between the origin and the hidden node and blocks
            // sight to it.
            wall.AddComponent<BoxCollider>().size = new Vector3(10f, 10f, 1f);
        }

        // The Walker and the stairs as their prefabs (art, missing here) would make them.
        private static LongBoiAI Walker(Vector3 position)
        {
            // Fills each field the tests rely on with a bare component or child: a glitch source
            // with a clip, a collider, an animator, head and look transforms, and one skinned mesh
            // with two materials. One step then runs the AI's start-up.
            GameObject obj = new GameObject("LongBoi");
            obj.transform.position = position;
            obj.AddComponent<NavMeshAgent>();
            LongBoiAI w = obj.AddComponent<LongBoiAI>();
            w.glitch = obj.AddComponent<AudioSource>();
            w.glitch.clip = new AudioClip();
            (w.collider, w.creatureAnimator) = (obj.AddComponent<Collider>(), obj.AddComponent<Animator>());
            (w.enemyHead, w.lookposition) = (Host.Child(obj, "Head").transform, Host.Child(obj, "Look").transform);
            w.skinnedMeshRenderers = new[] { Host.Child(obj, "Mesh").AddComponent<SkinnedMeshRenderer>() };
            w.skinnedMeshRenderers[0].materials = new[] { new Material(), new Material() };
            Engine.Step();
            return w;
        }

        private static StairsManager Stairs(PlayerControllerB enter = null)
        {
            // Builds the stairs on a root from Engine.Prefab and fills every reference
            // StairsManager uses, then passes the root and (600, -400, 0) to CreateStairs. It
            // returns the stairs StartOfRoundRevamp holds afterwards, not the component added
            // here.
            GameObject root = Engine.Prefab("stairs");
            StairsManager s = root.AddComponent<StairsManager>();
            s.startPosition = Host.Child(root, "Start").transform;
            // The start point sits 2 m along the root's local z; the tests later expect a player
            // entering the stairs to land on its world position.
            s.startPosition.localPosition = new Vector3(0f, 0f, 2f);
            s.light = Host.Child(root, "Light").AddComponent<Light>().gameObject;
            AudioSource[] a = Enumerable.Range(0, 6).Select(i => Host.Child(root, "Source" + i).AddComponent<AudioSource>()).ToArray();
            (s.mainSource, s.lowAmbienceSource, s.midAmbienceSource, s.highAmbienceSource, s.shortAmbienceSource, s.rumbleSource) = (a[0], a[1], a[2], a[3], a[4], a[5]);
            s.meshes = new[] { Host.Child(root, "Walls").AddComponent<MeshRenderer>() };
            s.meshes[0].materials = new[] { new Material() };
            s.bloodAnomalies = Enumerable.Range(0, 4).Select(i => Host.Child(root, "Blood" + i)).ToArray();
            s.stairLayouts = new[] { "normal", "cracked", "broken" }.Select(n => Host.Child(root, n)).ToArray();
            s.randomObjects = Enumerable.Range(0, 6).Select(i => Host.Child(root, "Object" + i)).ToArray();
            s.eyes = Host.Child(root, "Eyes");
            // Each scare starts inactive, with a clip to play and a Walker child; Scares later
            // limits how many may go off to those whose child is active.
            StairJumpscare Scare(string name)
            {
                StairJumpscare scare = Host.Child(root, name).AddComponent<StairJumpscare>();
                scare.gameObject.SetActive(false);
                scare.gameObject.AddComponent<AudioSource>().clip = new AudioClip();
                scare.walker = Host.Child(scare.gameObject, "Walker");
                return scare;
            }
            (s.stairJumpscare, s.wallJumpscare, s.walkerJumpscare) = (Scare("StairScare"), Scare("WallScare"), Scare("WalkerScare"));
            // One floor trigger per direction, each with its own destination child; Walk finds
            // them by goingUp.
            foreach (bool up in new[] { false, true })
            {
                StairsFloorTrigger trigger = Host.Child(root, "Trigger" + up).AddComponent<StairsFloorTrigger>();
                (trigger.stairs, trigger.goingUp, trigger.destination) = (s, up, Host.Child(root, "Destination" + up).transform);
            }
            StartOfRoundRevamp.Instance.CreateStairs(root, new Vector3(600f, -400f, 0f));
            Engine.Step();
            // The stairs get one step before a player, if one is given, is teleported in through
            // the server RPC, and one step after.
            if (enter) StartOfRoundRevamp.Instance.TeleportToStairsServerRpc(enter.playerClientId);
            Engine.Step();
            return StartOfRoundRevamp.Instance.stairs;
        }

        private static void Walk(StairsManager stairs, PlayerControllerB player, bool up)
        {
            // Sends OnTriggerEnter with the player's body to the down or up trigger, then steps
            // once so the floor change takes effect.
            stairs.GetComponentsInChildren<StairsFloorTrigger>().First(t => t.goingUp == up).gameObject.SendMessage("OnTriggerEnter", World.Body(player));
            Engine.Step();
        }

        private static void Down(StairsManager stairs, PlayerControllerB player, int to)
        {
            // Walks down from the floor below the current one to the target and checks that the
            // floor counter rises by one each time. If the stairs are already at or past the
            // target, nothing happens.
            for (int floor = stairs.floor + 1; floor <= to; floor++)
            {
                Walk(stairs, player, false);
                Assert.Equal(floor, stairs.floor);
            }
        }

        /// <summary>
        /// Reads a non-public int field of StairsManager by name; unboxing fails if the field is
        /// missing or not an int.
        /// </summary>
        private static int Private(StairsManager stairs, string name) =>
            (int)typeof(StairsManager).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(stairs);

        private static void Until(Func<bool> done, float seconds)
        {
            // Steps 0.1 s at a time until done holds or the time runs out, then asserts it, so a
            // slow condition fails the test instead of hanging it. With 200 s, that is at most
            // 2000 steps.
            for (float t = 0f; t < seconds && !done(); t += 0.1f) Engine.Step(0.1f);
            Assert.True(done());
        }

        [Fact]
        public void WalkerHauntsTheLeastInsaneInsidePlayerFromHiddenNodesAndAfterThreeTouchesSendsThemToTheStairs()
        {
            PlayerControllerB player = World.Start();
            PlayerControllerB mad = Host.AddPlayer("Mad");
            Host.AddPlayer("Outside");
            (player.isInsideFactory, mad.isInsideFactory, player.insanityLevel, mad.insanityLevel) = (true, true, 5f, 20f);
            Nodes();
            StairsManager stairs = Stairs();
            // Spawned at an in-sight node, the Walker must start in state 1, haunting player, with
            // its mesh hidden.
            LongBoiAI walker = Walker(new Vector3(20f, 0f, 0f));
            Assert.Equal((player, 1, false), (walker.hauntingPlayer, walker.currentBehaviourStateIndex, walker.skinnedMeshRenderers[0].enabled));
            PlayerRevamp revamp = player.GetComponent<PlayerRevamp>();
            Material glitch = HUDManagerRevamp.Instance.glitchPass.fullscreenPassMaterial;
            // The first three approaches are in state 2, and each touch sends the Walker back to
            // state 1 and blinks the screen. The fourth approach is in state 3, and its touch ends
            // the loop.
            for (int contact = 1; contact <= 4; contact++)
            {
                // Each approach must start from the hidden node with player as the target, within
                // up to 200 s.
                Until(() => walker.currentBehaviourStateIndex == (contact < 4 ? 2 : 3), 200f);
                Assert.Equal((hidden, player), (walker.transform.position, walker.targetPlayer));
                Until(() => Vector3.Distance(walker.transform.position, player.transform.position) < 1f, 10f);
                walker.OnCollideWithPlayer(World.Body(player));
                if (contact == 4) break;
                Assert.Equal((1f, 1), (glitch.GetFloat("_blink"), walker.currentBehaviourStateIndex));
                // Each touch adds 0.05 to insaneMultiplier: 1.05, 1.10 and 1.15 after the first
                // three touches.
                Assert.Equal(1f + 0.05f * contact, revamp.insaneMultiplier, 3);
                Engine.Run(0.5f);
                Assert.Equal(0f, glitch.GetFloat("_blink"));
            }
            // 8.5 s after the last touch the player must be sinking, with the view forced and
            // movement hindered by a single source, but not yet in the stairs.
            Engine.Run(8.5f);
            Assert.True(revamp.sinkingFromWalker && revamp.forceLook && !revamp.inStairs);
            Assert.Equal((1, 1), (player.sourcesCausingSinking, player.isMovementHindered));
            // One more second puts the player at the stairs' start with both counters back to 0.
            Engine.Run(1f);
            Assert.True(revamp.inStairs && !revamp.sinkingFromWalker && !revamp.forceLook && !walker.skinnedMeshRenderers[0].enabled);
            Assert.Equal((stairs.startPosition.position, 0, 0), (player.transform.position, player.sourcesCausingSinking, player.isMovementHindered));
            // The multiplier ends at 1.25, 0.10 above the 1.15 that three touches left.
            Assert.Equal(1.25f, revamp.insaneMultiplier, 3);
            Assert.Empty(Engine.exceptions);
        }

        private static InteractTrigger Door(bool open)
        {
            // Builds a door 2 m along z with a SteelDoorMapModel holding DoorFrame and DoorMesh.
            // The mesh animator's Open bool gives the door's state, and the InteractTrigger sits
            // on the mesh's Cube child.
            GameObject door = new GameObject("Door");
            door.transform.position = new Vector3(0f, 0f, 2f);
            door.AddComponent<NetworkObject>();
            GameObject steel = Host.Child(door, "SteelDoorMapModel");
            Host.Child(steel, "DoorFrame");
            GameObject mesh = Host.Child(steel, "DoorMesh");
            mesh.AddComponent<Animator>().SetBool("Open", open);
            GameObject cube = Host.Child(mesh, "Cube");
            cube.AddComponent<BoxCollider>();
            return cube.AddComponent<InteractTrigger>();
        }

        [Fact]
        public void WalkerBashesAClosedDoorKillingThePlayerBehindItButNotAnOpenOne()
        {
            PlayerControllerB player = World.Start();
            PlayerControllerB far = Host.AddPlayer("Far");
            LongBoiAI walker = Walker(Vector3.zero);
            (player.transform.position, far.transform.position) = (new Vector3(0f, 0f, 4f), new Vector3(0f, 0f, 9f));
            InteractTrigger open = Door(true);
            walker.OnCollideWithDoor(open);
            // An open door stays interactable and harms nobody.
            Assert.True(open.interactable && !player.isPlayerDead);

            InteractTrigger closed = Door(false);
            walker.OnCollideWithDoor(closed);
            // A closed door becomes non-interactable, and the Cube's parent, DoorMesh, gets a
            // Rigidbody.
            Assert.True(!closed.interactable && closed.transform.parent.GetComponent<Rigidbody>());
            Assert.Equal((true, CauseOfDeath.Bludgeoning, false), (player.isPlayerDead, player.causeOfDeath, far.isPlayerDead));
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void EnteringTheStairsHidesTheGameHoldsItsSoundsAndDeathUndoesIt()
        {
            PlayerControllerB player = World.Start();
            Host.AddPlayer("Other");
            SoundManager sound = SoundManager.Instance;
            GameObject helmet = player.localVisor.Find("ScavengerHelmet").gameObject;
            // After 21 s the number of ambience plays is noted; the next 21 s inside the stairs
            // must add none.
            Engine.Run(21f);
            int ambient = sound.ambienceAudio.played.Count;
            StairsManager stairs = Stairs(player);
            Assert.True(stairs.started && stairs.player == player && player.GetComponent<PlayerRevamp>().inStairs);
            Assert.True(HUDManagerRevamp.Instance.cameraFSPass.enabled && HUDManager.Instance.hudHidden && stairs.mainSource.isPlaying);
            // Entering the stairs hides both ambience objects and the helmet in the visor.
            Assert.False(sound.ambienceAudio.gameObject.activeSelf || sound.ambienceAudioNonDiagetic.gameObject.activeSelf || helmet.activeSelf);
            Assert.Equal(stairs.startPosition.position, player.transform.position);
            Engine.Run(21f);
            Assert.True(sound.diageticMixer.GetFloat("PlayerVolume1", out float volume) && volume == -80f && ambient == sound.ambienceAudio.played.Count);

            // Death must undo all of it: the next 21 s bring exactly one new ambience play, and
            // the volume returns to 0.
            player.KillPlayer(Vector3.zero);
            Engine.Run(21f);
            Assert.False(player.GetComponent<PlayerRevamp>().inStairs || HUDManagerRevamp.Instance.cameraFSPass.enabled || HUDManager.Instance.hudHidden || stairs.mainSource.isPlaying);
            Assert.True(sound.ambienceAudio.gameObject.activeSelf && sound.ambienceAudioNonDiagetic.gameObject.activeSelf && helmet.activeSelf);
            Assert.True(sound.diageticMixer.GetFloat("PlayerVolume1", out volume) && volume == 0f && ambient + 1 == sound.ambienceAudio.played.Count);
            Assert.Empty(Engine.exceptions);
        }

        // Walks twice into each scare shown on this floor: how many are shown, how many went off.
        private static (int, int) Scares(StairsManager s, PlayerControllerB player)
        {
            // Only active scares count, and each one is triggered twice. The number that go off
            // may not exceed those whose walker child is active.
            StairJumpscare[] shown = new[] { s.stairJumpscare, s.wallJumpscare, s.walkerJumpscare }.Where(j => j.gameObject.activeSelf).ToArray();
            int before = shown.Sum(j => j.GetComponent<AudioSource>().played.Count);
            foreach (StairJumpscare scare in shown.Concat(shown)) scare.gameObject.SendMessage("OnTriggerEnter", World.Body(player));
            int went = shown.Sum(j => j.GetComponent<AudioSource>().played.Count) - before;
            Assert.True(went <= shown.Count(j => j.walker.activeSelf));
            return (shown.Length, went);
        }

        [Fact]
        public void EachFloorFollowsItsSeedAndScaresComeOnceOnlyGoingDownBetweenStartAndMaxFloor()
        {
            PlayerControllerB player = World.Start(8);
            StairsManager s = Stairs(player);
            // startFloor and maxFloor are read from the stairs instance, so the test follows
            // whatever values it holds.
            int startFloor = Private(s, "startFloor"), maxFloor = Private(s, "maxFloor"), scared = 0;
            // Encodes each layout, random object, blood mark and the eyes as 1 if active and 0 if
            // not, so two floors match only if the same set is shown.
            string Layout() => string.Concat(s.stairLayouts.Concat(s.randomObjects).Concat(s.bloodAnomalies).Append(s.eyes).Select(o => o.activeSelf ? '1' : '0'));
            Dictionary<int, string> layouts = new Dictionary<int, string>();
            for (int floor = 1; floor <= maxFloor; floor++)
            {
                (int shown, int went) = Scares(s, player);
                // Going down, every shown scare on floors from startFloor to maxFloor minus one
                // goes off once, however often it is triggered; outside that range none go off.
                // For example, with startFloor 3 and maxFloor 10, floors 3 to 9 can scare, and 1,
                // 2 and 10 cannot.
                Assert.Equal((floor, floor >= startFloor && floor < maxFloor ? shown : 0), (s.floor, went));
                scared += went;
                layouts[floor] = Layout();
                if (floor < maxFloor) Walk(s, player, false);
            }
            // At least one scare must have gone off, and not every floor may look alike.
            Assert.True(scared > 0 && layouts.Values.Distinct().Count() > 1);
            // Climbing back, each floor must show the layout it had on the way down, and no scare
            // may go off.
            for (int floor = maxFloor - 1; floor >= 1; floor--)
            {
                Walk(s, player, true);
                Assert.Equal((floor, 0, layouts[floor]), (s.floor, Scares(s, player).Item2, Layout()));
            }
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void PastTheRednessThresholdMovementIsHinderedAndMaxFloorLetsThePlayerOut()
        {
            PlayerControllerB player = World.Start();
            StairsManager stairs = Stairs(player);
            Material camera = HUDManagerRevamp.Instance.cameraFSPass.fullscreenPassMaterial;
            // One floor above rednessThreshold nothing is hindered. Reaching it must hinder
            // movement at 1.1 and push the camera's redness past 0.7 within 3 s.
            int threshold = Private(stairs, "rednessThreshold"), maxFloor = Private(stairs, "maxFloor");
            Down(stairs, player, threshold - 1);
            Assert.Equal(0, player.isMovementHindered);
            Walk(stairs, player, false);
            Engine.Run(3f);
            Assert.Equal((1, 1.1f), (player.isMovementHindered, player.hinderedMultiplier));
            Assert.True(camera.GetFloat("_redness") > 0.7f);
            // One floor back up undoes both within 3 s.
            Walk(stairs, player, true);
            Engine.Run(3f);
            Assert.Equal((0, 1f), (player.isMovementHindered, player.hinderedMultiplier));
            Assert.True(camera.GetFloat("_redness") < 0.1f);

            // Twice over, reaching maxFloor and walking down once more must put the player at the
            // main entrance with every stairs change undone.
            for (int trip = 1; trip <= 2; trip++)
            {
                Down(stairs, player, maxFloor);
                Assert.True(player.GetComponent<PlayerRevamp>().inStairs);
                Walk(stairs, player, false);
                Assert.Equal(RoundManager.FindMainEntrancePosition(true), player.transform.position);
                Assert.False(player.GetComponent<PlayerRevamp>().inStairs || HUDManagerRevamp.Instance.cameraFSPass.enabled || HUDManager.Instance.hudHidden);
                Assert.True(player.isMovementHindered == 0 && SoundManager.Instance.ambienceAudio.gameObject.activeSelf && player.localVisor.Find("ScavengerHelmet").gameObject.activeSelf);
                if (trip == 2) break;

                // Caught again in the same round: the Walker prefab that the plug-in registered outlived the scene load
                Assert.True(NetworkManager.Singleton.NetworkConfig.Prefabs.m_Prefabs.First(p => p.Prefab.name == "LongBoi").Prefab);
                // A second teleport in the same round must restart the stairs with their sound
                // playing and the redness cleared, and reaching the threshold again must hinder
                // movement as before.
                StartOfRoundRevamp.Instance.TeleportToStairsServerRpc(player.playerClientId);
                Engine.Run(3f);
                Assert.True(stairs.mainSource.isPlaying && camera.GetFloat("_redness") < 0.1f);
                Down(stairs, player, threshold);
                Assert.Equal((1, 1.1f), (player.isMovementHindered, player.hinderedMultiplier));
            }
            Assert.Empty(Engine.exceptions);
        }
    }
}
