using System;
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
        private static readonly Vector3 hidden = new Vector3(0f, 0f, 20f);

        /// <summary>The level's AI nodes around the player at the origin; a wall hides the one behind it.</summary>
        private static void Nodes()
        {
            GameObject[] nodes = GameObject.FindGameObjectsWithTag("AINode");
            Vector3[] spots = { hidden, new Vector3(20f, 0f, 0f), new Vector3(-20f, 0f, 0f), new Vector3(0f, 0f, 100f) };
            for (int i = 0; i < nodes.Length; i++) nodes[i].transform.position = spots[i];
            GameObject wall = new GameObject("Wall");
            wall.transform.position = new Vector3(0f, 1f, 10f);
            wall.AddComponent<BoxCollider>().size = new Vector3(10f, 10f, 1f);
        }

        /// <summary>The Walker as its prefab would make it: the art's placeholder built here.</summary>
        private static LongBoiAI Walker(Vector3 position)
        {
            GameObject obj = new GameObject("LongBoi");
            obj.transform.position = position;
            obj.AddComponent<NavMeshAgent>();
            LongBoiAI walker = obj.AddComponent<LongBoiAI>();
            walker.glitch = obj.AddComponent<AudioSource>();
            walker.glitch.clip = new AudioClip { name = "glitch" };
            walker.collider = obj.AddComponent<Collider>();
            walker.creatureAnimator = obj.AddComponent<Animator>();
            walker.enemyHead = Host.Child(obj, "Head").transform;
            walker.enemyHead.localPosition = new Vector3(0f, 3f, 0f);
            walker.lookposition = Host.Child(obj, "LookPosition").transform;
            SkinnedMeshRenderer mesh = Host.Child(obj, "Mesh").AddComponent<SkinnedMeshRenderer>();
            mesh.materials = new[] { new Material(), new Material() };
            walker.skinnedMeshRenderers = new[] { mesh };
            Engine.Step();
            return walker;
        }

        private static GameObject Child(GameObject parent, string name, bool active = true)
        {
            GameObject child = Host.Child(parent, name);
            child.SetActive(active);
            return child;
        }

        /// <summary>The stairs' prefab with every part StairsManager uses, as the art would have it.</summary>
        private static StairsManager Stairs()
        {
            GameObject root = Engine.Prefab("stairs");
            StairsManager s = root.AddComponent<StairsManager>();
            s.startPosition = Child(root, "StartPosition").transform;
            s.startPosition.localPosition = new Vector3(0f, 0f, 2f);
            s.light = Child(root, "Light");
            s.light.AddComponent<Light>();
            AudioSource Source(string name) => Child(root, name).AddComponent<AudioSource>();
            (s.mainSource, s.lowAmbienceSource, s.midAmbienceSource, s.highAmbienceSource) = (Source("Main"), Source("Low"), Source("Mid"), Source("High"));
            (s.shortAmbienceSource, s.rumbleSource, s.sfxSource) = (Source("Short"), Source("Rumble"), Source("Sfx"));
            MeshRenderer walls = Child(root, "Walls").AddComponent<MeshRenderer>();
            walls.materials = new[] { new Material(), new Material() };
            s.meshes = new[] { walls };
            s.bloodAnomalies = Enumerable.Range(0, 4).Select(i => Child(root, "Blood" + i)).ToArray();
            s.paintingAnomalies = new GameObject[0];
            s.stairLayouts = new[] { "normal", "cracked", "broken" }.Select(n => Child(root, n)).ToArray();
            s.randomObjects = Enumerable.Range(0, 6).Select(i => Child(root, "Object" + i)).ToArray();
            s.eyes = Child(root, "Eyes", false);
            StairJumpscare Scare(string name)
            {
                StairJumpscare scare = Child(root, name).AddComponent<StairJumpscare>();
                scare.gameObject.AddComponent<AudioSource>().clip = new AudioClip { name = "scare" };
                scare.walker = Child(scare.gameObject, "Walker", false);
                return scare;
            }
            (s.stairJumpscare, s.wallJumpscare, s.walkerJumpscare) = (Scare("StairScare"), Scare("WallScare"), Scare("WalkerScare"));
            foreach (bool up in new[] { false, true })
            {
                StairsFloorTrigger trigger = Child(root, up ? "UpTrigger" : "DownTrigger").AddComponent<StairsFloorTrigger>();
                (trigger.stairs, trigger.goingUp) = (s, up);
                trigger.destination = Child(root, up ? "UpDestination" : "DownDestination").transform;
                trigger.destination.localPosition = new Vector3(0f, up ? -3f : 3f, 0f);
            }
            StartOfRoundRevamp.Instance.CreateStairs(root, new Vector3(600f, -400f, 0f));
            Engine.Step();
            return StartOfRoundRevamp.Instance.stairs;
        }

        private static void Walk(StairsManager stairs, PlayerControllerB player, bool up)
        {
            StairsFloorTrigger trigger = stairs.GetComponentsInChildren<StairsFloorTrigger>(true).First(t => t.goingUp == up);
            trigger.gameObject.SendMessage("OnTriggerEnter", World.Body(player));
            Engine.Step();
        }

        private static int Private(StairsManager stairs, string name) =>
            (int)typeof(StairsManager).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(stairs);

        private static void Until(Func<bool> done, float seconds)
        {
            for (float t = 0f; t < seconds && !done(); t += 0.1f) Engine.Step(0.1f);
            Assert.True(done());
        }

        [Fact]
        public void WalkerHauntsTheLeastInsaneInsidePlayerLurksThenChasesFromANodeNoOneSees()
        {
            PlayerControllerB local = World.Start();
            PlayerControllerB calm = Host.AddPlayer("Calm");
            PlayerControllerB outside = Host.AddPlayer("Outside");
            (local.isInsideFactory, calm.isInsideFactory, local.insanityLevel) = (true, true, 10f);
            Nodes();
            LongBoiAI walker = Walker(new Vector3(20f, 0f, 0f));

            Assert.Same(calm, walker.hauntingPlayer);
            Assert.Equal(1, walker.currentBehaviourStateIndex);
            Assert.False(walker.skinnedMeshRenderers[0].enabled);

            Until(() => walker.currentBehaviourStateIndex == 2, 200f);
            Assert.Equal(hidden, walker.transform.position);
            Assert.Same(calm, walker.targetPlayer);
            Engine.Run(2f);
            Assert.True(walker.transform.position.z < 15f);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void WalkerTouchBlinksAndAddsInsanityThenAfterThreeTheCatchSinksThePlayerIntoTheStairs()
        {
            PlayerControllerB player = World.Start();
            player.isInsideFactory = true;
            Nodes();
            StairsManager stairs = Stairs();
            LongBoiAI walker = Walker(new Vector3(20f, 0f, 0f));
            PlayerRevamp revamp = player.GetComponent<PlayerRevamp>();
            Material glitch = HUDManagerRevamp.Instance.fullscreenPass2.fullscreenPassMaterial;

            for (int contact = 1; contact <= 3; contact++)
            {
                Until(() => walker.currentBehaviourStateIndex == 2, 200f);
                Assert.Equal(hidden, walker.transform.position);
                Until(() => Vector3.Distance(walker.transform.position, player.transform.position) < 1f, 10f);
                walker.OnCollideWithPlayer(World.Body(player));
                Assert.Equal(1f, glitch.GetFloat("_blink"));
                Assert.Equal(1, walker.currentBehaviourStateIndex);
                Assert.Equal(1f + 0.05f * contact, revamp.insaneMultiplier, 3);
                Engine.Run(0.5f);
                Assert.Equal(0f, glitch.GetFloat("_blink"));
            }

            Until(() => walker.currentBehaviourStateIndex == 3, 200f);
            Until(() => Vector3.Distance(walker.transform.position, player.transform.position) < 1f, 10f);
            walker.OnCollideWithPlayer(World.Body(player));
            Engine.Run(8.5f);
            Assert.True(revamp.sinkingFromWalker && revamp.forceLook);
            Assert.Equal((1, 1), (player.sourcesCausingSinking, player.isMovementHindered));
            Assert.False(revamp.inStairs);
            Engine.Run(1f);
            Assert.True(revamp.inStairs);
            Assert.Equal(stairs.startPosition.position, player.transform.position);
            Assert.False(revamp.sinkingFromWalker || revamp.forceLook);
            Assert.Equal((0, 0), (player.sourcesCausingSinking, player.isMovementHindered));
            Assert.Equal(1.25f, revamp.insaneMultiplier, 3);
            Engine.Run(1f);
            Assert.False(walker.skinnedMeshRenderers[0].enabled);
            Assert.Empty(Engine.exceptions);
        }

        private static InteractTrigger Door(Vector3 position, bool open)
        {
            GameObject door = new GameObject("SteelDoorMapModel");
            door.transform.position = position;
            door.AddComponent<NetworkObject>();
            GameObject steel = Host.Child(door, "SteelDoor");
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
            InteractTrigger open = Door(new Vector3(10f, 0f, 2f), true);
            player.transform.position = new Vector3(10f, 0f, 4f);
            walker.OnCollideWithDoor(open);
            Assert.True(open.interactable);
            Assert.False(player.isPlayerDead);

            InteractTrigger closed = Door(new Vector3(0f, 0f, 2f), false);
            player.transform.position = new Vector3(0f, 0f, 4f);
            far.transform.position = new Vector3(0f, 0f, 9f);
            walker.OnCollideWithDoor(closed);
            Assert.Contains(DiversitySoundManager.Instance.current3Daudios, s => World.Clips(DiversitySoundManager.SoundType.DoorSlam).Contains(s.GetComponent<AudioSource>().clip));
            Assert.False(closed.interactable);
            Assert.NotNull(closed.transform.parent.GetComponent<Rigidbody>());
            Assert.Equal(CauseOfDeath.Bludgeoning, player.causeOfDeath);
            Assert.True(player.isPlayerDead);
            Assert.False(far.isPlayerDead);
            Engine.Run(3.5f);
            Assert.False(closed.GetComponent<BoxCollider>().enabled);
            Assert.Empty(Engine.exceptions);
        }
    }
}
