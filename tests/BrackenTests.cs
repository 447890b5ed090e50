/*
 * Exercises the reworked Bracken in a simulated game. Each test starts a world, spawns a
 * FlowermanAI and advances the engine frame by frame. It then checks ceiling lights, flashlights,
 * helmet lights, radar boosters, the breaker, anger, walkie-talkies and the generated rooms.
 * Record steps frames and samples values into arrays, so assertions can inspect a whole series and
 * not just a final state. Configuration switches are changed through World.With around a test
 * body. Each test ends by requiring that the engine logged no exceptions.
 */
using System.Collections.Generic;
using System.Linq;
using Diversity.Misc;
using Diversity.Monsters;
using Diversity.Player;
using Example;
using GameNetcodeStuff;
using UnityEngine;
using Xunit;

namespace Diversity.Tests
{
    public class BrackenTests
    {
        /// <summary>
        /// Gives the Bracken a neck-crack AudioSource with a clip, so the snatch-compatibility test
        /// can check that the sound plays after a catch.
        /// </summary>
        private static FlowermanAI Bracken(Vector3 position)
        {
            FlowermanAI bracken = World.Spawn<FlowermanAI>(position);
            bracken.crackNeckAudio = bracken.gameObject.AddComponent<AudioSource>();
            bracken.crackNeckAudio.clip = new AudioClip();
            return bracken;
        }

        // A flashlight as the game spawns it from its prefab, in the holder's first slot
        private static FlashlightItem Flashlight(PlayerControllerB holder)
        {
            GameObject prefab = Engine.Prefab("Flashlight");
            FlashlightItem item = prefab.AddComponent<FlashlightItem>();
            // Intensity 2 is set on the prefab's bulb; the aura tests treat 2 as a flashlight's
            // full brightness.
            item.flashlightBulb = Host.Child(prefab, "Bulb").AddComponent<Light>();
            item.flashlightBulb.intensity = 2f;
            // Instantiate clones the configured prefab component, so the returned item and the
            // slotted item are the clone, not the prefab.
            item = Object.Instantiate(item);
            holder.ItemSlots[0] = item;
            Engine.Step();
            return item;
        }

        private static RadarBoosterItem Booster(Vector3 position)
        {
            RadarBoosterItem booster = World.Spawn<RadarBoosterItem>(position);
            // Switched on here so the aura test can see radarEnabled go false.
            booster.EnableRadarBooster(true);
            return booster;
        }

        /// <summary>
        /// Re-read on each access from the round's powered light animators; the aura test expects
        /// four of them.
        /// </summary>
        private static Animator[] Lights => RoundManager.Instance.allPoweredLightsAnimators.ToArray();

        // Runs frames, sampling each
        private static List<float[]> Record(float seconds, System.Func<float[]> sample) =>
            Enumerable.Range(0, (int)(seconds * 50)).Select(_ => { Engine.Step(); return sample(); }).ToList();

        [Fact]
        public void AuraFlickersLightsDimsFlashlightsAndHelmetsAndSwitchesOffRadars()
        {
            PlayerControllerB player = World.Start();
            PlayerControllerB second = Host.AddPlayer("Second");
            FlashlightItem flashlight = Flashlight(player), otherFlashlight = Flashlight(second);
            // One booster lies 3 m from the Bracken at x = 5. The other is spawned far away and
            // then put in the player's second slot, which covers both the floor case and the held
            // case.
            RadarBoosterItem onFloor = Booster(new Vector3(8f, 0f, 0f)), inHand = Booster(new Vector3(200f, 0f, 0f));
            player.ItemSlots[1] = inHand;
            FlowermanAI bracken = Bracken(new Vector3(5f, 0f, 0f));

            // Each sample holds the first ceiling light as 1 or 0, then both flashlights, then
            // both helmet lights; 2 s of recording gives 100 samples.
            List<float[]> frames = Record(2f, () => new[] {
                Lights[0].GetBool("on") ? 1f : 0f, flashlight.flashlightBulb.intensity, otherFlashlight.flashlightBulb.intensity,
                player.helmetLight.intensity, second.helmetLight.intensity });
            // Counts changes in the ceiling light's state between consecutive samples. Exactly
            // seven switches means the light flickers rather than simply turning off.
            Assert.Equal(7, frames.Zip(frames.Skip(1)).Count(f => f.First[0] != f.Second[0]));
            for (int i = 1; i < 5; i++)
            {
                // Columns 1 and 2 are flashlights with full intensity 2, and columns 3 and 4 are
                // helmet lights at 1. Each must stay within 0..full and dip below 90% of full at
                // least once, for example a flashlight below 1.8.
                float full = i < 3 ? 2f : 1f;
                Assert.All(frames, f => Assert.InRange(f[i], 0f, full));
                Assert.Contains(frames, f => f[i] < full * 0.9f);
            }
            // After the flicker the first two lights are off and the other two are on, so the aura
            // affects only some lights.
            Assert.Equal(new[] { false, false, true, true }, Lights.Select(l => l.GetBool("on")));
            Assert.False(onFloor.radarEnabled || inHand.radarEnabled);

            // Out of range, the flashlights and helmet lights come back at once, the ceiling lights after 60 to 120 s
            bracken.transform.position = Vector3.one * 500f;
            // 55 s is below the 60 s minimum, so the hand-held and helmet lights must already be
            // back at full while the ceiling light is still off.
            Engine.Run(55f, 0.5f);
            Assert.Equal(new[] { 2f, 2f, 1f, 1f }, new[] { flashlight.flashlightBulb.intensity, otherFlashlight.flashlightBulb.intensity,
                player.helmetLight.intensity, second.helmetLight.intensity });
            Assert.False(Lights[0].GetBool("on"));
            // 55 + 66 = 121 s passes the 120 s maximum, so every ceiling light must be on again.
            Engine.Run(66f, 0.5f);
            Assert.All(Lights, l => Assert.True(l.GetBool("on")));
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void AuraSkipsDeadPlayersAndReachesTheOthers()
        {
            PlayerControllerB player = World.Start();
            PlayerControllerB second = Host.AddPlayer("Second");
            // With the first player dead, the aura must still dim the living second player's
            // helmet light below 0.9 within one second.
            player.KillPlayer(Vector3.zero);
            Bracken(Vector3.zero);
            Assert.Contains(Record(1f, () => new[] { second.helmetLight.intensity }), f => f[0] < 0.9f);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void NothingHappensWithTheRevampOff()
        {
            PlayerControllerB player = World.Start();
            // With the revamp off, no BrakenRevamp is added and 2 s pass with nothing changing:
            // lights on, intensities 2 and 1, booster still on.
            World.With(Configuration.brakenRevamp, false, () =>
            {
                FlashlightItem flashlight = Flashlight(player);
                RadarBoosterItem booster = Booster(Vector3.zero);
                FlowermanAI bracken = Bracken(new Vector3(5f, 0f, 0f));
                List<float[]> frames = Record(2f, () => new[] { flashlight.flashlightBulb.intensity, player.helmetLight.intensity });

                Assert.Null(bracken.GetComponent<BrakenRevamp>());
                Assert.All(Lights, l => Assert.True(l.GetBool("on")));
                Assert.All(frames, f => Assert.Equal(new[] { 2f, 1f }, f));
                Assert.True(booster.radarEnabled);
                Assert.Empty(Engine.exceptions);
            });
        }

        [Fact]
        public void EveryTwoHundredSecondsTheBreakerTripsByChance()
        {
            Host.LoadPlugin();
            // Each chance runs in a fresh world: 100 must trip the breaker at the 200 s mark, and
            // 0 must leave it on.
            foreach (float chance in new[] { 100f, 0f })
            {
                World.With(Configuration.breakerChance, chance, () =>
                {
                    World.Start();
                    BreakerBox breaker = Object.FindObjectOfType<BreakerBox>();
                    // Placed 500 m out, as in the aura test, so that only the breaker timer can
                    // turn the lights off.
                    Bracken(Vector3.one * 500f);
                    // At 199 s the power is still on; 2 more seconds cross 200 s.
                    Engine.Run(199f, 0.5f);
                    Assert.True(breaker.isPowerOn);
                    Engine.Run(2f, 0.5f);
                    // At chance 100 the breaker and every light are off; at chance 0 both stay on.
                    Assert.Equal(chance == 0f, breaker.isPowerOn);
                    Assert.All(Lights, l => Assert.Equal(chance == 0f, l.GetBool("on")));
                    Assert.Empty(Engine.exceptions);
                });
            }
        }

        // Switched from beside the breaker; the Bracken answers within 2 s
        private static void SwitchBreaker(PlayerControllerB player, BreakerBox breaker)
        {
            // Standing 1 m from the breaker keeps the player inside the seven-metre range that the
            // anger test probes.
            player.TeleportPlayer(breaker.transform.position + Vector3.back);
            breaker.SwitchBreaker(true);
            Engine.Run(2.1f);
        }

        [Fact]
        public void SwitchingTheBreakerNearItAngersItUntilItScreamsCutsThePowerAndChases()
        {
            PlayerControllerB player = World.Start();
            FlashlightItem flashlight = Flashlight(player);
            BreakerBox breaker = Object.FindObjectOfType<BreakerBox>();
            FlowermanAI bracken = Bracken(new Vector3(5f, 0f, 0f));
            Engine.Run(2f); // the aura has put out the lights near it for a while

            // Two switches raise the Bracken's anger to 2 and flicker the lights twice, but do not
            // yet cut the power.
            SwitchBreaker(player, breaker);
            SwitchBreaker(player, breaker);
            RoundManager round = RoundManager.Instance;
            Assert.Equal((2, 2, false), (bracken.GetComponent<BrakenRevamp>().angerLevel, round.lightsFlickered, round.powerOffPermanently));

            player.TeleportPlayer(breaker.transform.position + Vector3.back);
            // The third switch is checked immediately, without stepping: the player is already the
            // target and anger mode is on.
            breaker.SwitchBreaker(true);
            Assert.True(bracken.targetPlayer == player && bracken.isInAngerMode);
            while (!round.powerOffPermanently) Engine.Step();
            AudioClip scream = World.Clips(DiversitySoundManager.SoundType.BrackenScream)[0];
            Assert.Contains(Object.FindObjectsOfType<AudioSource>(), a => a.clip == scream && a.isPlaying);
            Assert.Equal(ScreenShakeType.Long, HUDManager.Instance.lastScreenShake);
            // Still 2, so the permanent cut does not count as another flicker.
            Assert.Equal(2, round.lightsFlickered);
            // Within the next second the flashlight must go dark on some frame and be lit again on
            // the last frame.
            List<float[]> bulb = Record(1f, () => new[] { flashlight.flashlightBulb.enabled ? 1f : 0f });
            Assert.Contains(bulb, f => f[0] == 0f);
            Assert.Equal(1f, bulb.Last()[0]);

            // The power is out for good: neither the breaker nor the aura's flicker brings a light back
            breaker.SwitchBreaker(true);
            // 130 s exceeds the 120 s after which the aura's lights return, so lights that are
            // still off show the cut is permanent.
            Engine.Run(130f, 0.5f);
            Assert.All(Lights, l => Assert.False(l.GetBool("on")));
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void AngerFollowsTheBreakersAngerAndOnlyAPlayerWithinSevenMetres()
        {
            PlayerControllerB player = World.Start();
            BreakerBox breaker = Object.FindObjectOfType<BreakerBox>();
            // Breaker anger is preset to 2, so the Bracken's anger should start from that level
            // and not from zero.
            breaker.GetComponent<BreakerBoxRevamp>().anger = 2;
            FlowermanAI bracken = Bracken(Vector3.one * 100f);

            // Exactly seven metres counts as out of range: neither the Bracken's anger nor a
            // flicker follows.
            player.TeleportPlayer(breaker.transform.position + Vector3.back * 7f);
            breaker.SwitchBreaker(true);
            Engine.Run(2.1f);
            Assert.Equal((0, 0), (bracken.GetComponent<BrakenRevamp>().angerLevel, RoundManager.Instance.lightsFlickered));

            // From 1 m the first switch flickers once, and the second already cuts the power for
            // good and targets the player.
            SwitchBreaker(player, breaker);
            Assert.Equal(1, RoundManager.Instance.lightsFlickered);
            SwitchBreaker(player, breaker);
            Assert.True(RoundManager.Instance.powerOffPermanently && bracken.targetPlayer == player);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void WhenTheAngeredBrackenKillsAWalkieInUseSaysYoureNext()
        {
            PlayerControllerB player = World.Start();
            // With brakenSpace off, the catch is expected to kill the player rather than move them
            // to the rooms.
            World.With(Configuration.brakenSpace, false, () =>
            {
                BreakerBox breaker = Object.FindObjectOfType<BreakerBox>();
                FlowermanAI bracken = Bracken(Vector3.one * 100f);
                WalkieTalkie inUse = World.Spawn<WalkieTalkie>(Vector3.zero), idle = World.Spawn<WalkieTalkie>(Vector3.zero);
                inUse.isBeingUsed = true;
                // Both walkies get an AudioSource target so played clips are recorded; only inUse
                // is marked as being used.
                foreach (WalkieTalkie walkie in new[] { inUse, idle }) walkie.target = walkie.gameObject.AddComponent<AudioSource>();
                // Three switches from beside the breaker fully anger the Bracken, as in the
                // power-cut test.
                for (int i = 0; i < 3; i++) SwitchBreaker(player, breaker);

                bracken.OnCollideWithPlayer(World.Body(player));
                // At 1.9 s the player is dead and nothing has played yet. By 2.1 s the in-use
                // walkie has played exactly one clip, "you're next", and the idle walkie has
                // played none.
                Engine.Run(1.9f);
                Assert.True(player.isPlayerDead && inUse.target.played.Count == 0);
                Engine.Run(0.2f);
                Assert.Equal(new[] { "you're next" }, inUse.target.played.Select(c => c.name));
                Assert.Empty(idle.target.played);
                Assert.Empty(Engine.exceptions);
            });
        }

        /// <summary>
        /// The player's landing spot in the Bracken's rooms, which is also where the seed test
        /// expects the room named start.
        /// </summary>
        private static readonly Vector3 roomsStart = new Vector3(300f, -400f, 0f);

        /// <summary>
        /// Found by name beside the map screen's player-name label; the rooms test expects it shown
        /// after the catch and hidden once the round ends.
        /// </summary>
        private static GameObject ErrorText => StartOfRound.Instance.mapScreenPlayerName.transform.parent.Find("ErrorText").gameObject;

        [Fact]
        public void ItsCatchTakesThePlayerToItsRoomsWhereTheChaserHuntsThem()
        {
            PlayerControllerB player = World.Start();
            AudioSource ambience = StartOfRoundRevamp.Instance.ambience;
            // The art: the chaser behind the start, a hallway's lights and the collider that puts them out
            GameObject chaserObject = Host.Child(GameObject.Find("start"), "BrackenV2");
            // Ten metres behind the start room, which sits at z = 0, so the chaser waits at world
            // z = -10.
            chaserObject.transform.localPosition = Vector3.back * 10f;
            BrackenV2 chaser = chaserObject.AddComponent<BrackenV2>();
            Animator hallLights = GameObject.Find("hall1").AddComponent<Animator>();
            // Lit at the start so the trigger can be seen turning the hall lights off.
            hallLights.SetBool("lights", true);
            Collider roomCollider = Host.Child(hallLights.gameObject, "RoomCollider").AddComponent<Collider>();
            FlowermanAI bracken = Bracken(Vector3.forward);

            // At 1.4 s the error text is shown but the player has not moved. By 1.6 s the player
            // stands at roomsStart, alive, with the ambience clip playing.
            bracken.OnCollideWithPlayer(World.Body(player));
            Engine.Run(1.4f);
            Assert.True(ErrorText.activeSelf && player.transform.position != roomsStart);
            Engine.Run(0.2f);
            Assert.Equal(roomsStart, player.transform.position);
            Assert.True(!player.isPlayerDead && ambience.isPlaying && ambience.clip == World.Clips(DiversitySoundManager.SoundType.Ambience)[0]);

            // A head start, then the chaser sets off
            Engine.Run(4.8f);
            // At 6.4 s after the catch the chaser is still at z = -10; one second later it has
            // moved forward.
            Assert.Equal(-10f, chaser.transform.position.z);
            Engine.Run(1f);
            Assert.True(chaser.transform.position.z > -10f);
            // The test sends the trigger messages itself. The room collider must turn off the hall
            // lights, and the player's physics box must kill the player and stop the ambience.
            chaserObject.SendMessage("OnTriggerEnter", roomCollider);
            Assert.False(hallLights.GetBool("lights"));
            chaserObject.SendMessage("OnTriggerEnter", player.transform.Find("PlayerPhysicsBox").GetComponent<Collider>());
            Assert.True(player.isPlayerDead && !ambience.isPlaying);

            // The round's end removes the rooms; the map's text goes
            StartOfRound.Instance.EndOfGame();
            Engine.Step();
            // Unity's bool conversion of a missing GameObject is false, so this requires both that
            // the start room is gone and that the error text is hidden.
            Assert.False(GameObject.Find("start") || ErrorText.activeSelf);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void WithSnatchCompatibilityItTakesThePlayerAfterTheNeckSnap()
        {
            PlayerControllerB player = World.Start();
            // With snatch compatibility on, kidnapped stays false for the first frame. It is set
            // on the second frame while the neck crack plays, and 2 s later the player is alive at
            // roomsStart.
            World.With(Configuration.brakenSnatchCompatibility, true, () =>
            {
                FlowermanAI bracken = Bracken(Vector3.forward);
                bracken.OnCollideWithPlayer(World.Body(player));
                Engine.Step();
                Assert.False(player.GetComponent<PlayerRevamp>().kidnapped);
                Engine.Step();
                Assert.True(bracken.crackNeckAudio.isPlaying && player.GetComponent<PlayerRevamp>().kidnapped);
                Engine.Run(2f);
                Assert.True(!player.isPlayerDead && player.transform.position == roomsStart);
                Assert.Empty(Engine.exceptions);
            });
        }

        private static string[] Rooms(int seed)
        {
            // Lists the root transforms at x = 300 as name@position, sorted by z; the seed test
            // treats these as the generated rooms.
            World.Start(seed);
            return Object.FindObjectsOfType<Transform>().Where(t => t.position.x == 300f && t.parent == null)
                .OrderBy(t => t.position.z).Select(t => t.name + "@" + t.position).ToArray();
        }

        [Fact]
        public void TheSameSeedGivesTheSameRooms()
        {
            string[] rooms = Rooms(7);
            // Seed 7 gives ten rooms from start at roomsStart to a room named end. The same seed
            // reproduces the list exactly, and seed 8 changes it.
            Assert.Equal(10, rooms.Length);
            Assert.True(rooms[0] == "start@" + roomsStart && rooms[9].StartsWith("end@"));
            Assert.Equal(rooms, Rooms(7));
            Assert.NotEqual(rooms, Rooms(8));
        }
    }
}
