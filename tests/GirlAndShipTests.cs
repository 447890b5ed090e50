/*
 * Tests, run against a simulated game world, check three things: the dress girl speaks through a
 * haunted player's walkie-talkie that is in use, at the configured rate; her chase mutes another
 * player's voice and her sounds stop when it ends; and the ship cutscene runs on landing and locks
 * movement until it is over. Each test starts a world with World.Start and drives time with
 * Engine.Run or Engine.Step. It changes a config entry for one block through World.With and ends
 * by requiring Engine.exceptions to be empty.
 */
using System.Linq;
using Diversity.Misc;
using Diversity.Player;
using GameNetcodeStuff;
using LCCutscene;
using UnityEngine;
using Xunit;
using Sound = Diversity.Misc.DiversitySoundManager.SoundType;

namespace Diversity.Tests
{
    public class GirlAndShipTests
    {
        /// <summary>
        /// Spawns a girl haunting the given player and a walkie-talkie placed in the player's first
        /// slot and marked in use. The walkie gets an AudioSource as its target, so every clip
        /// routed to it can be counted through played.
        /// </summary>
        private static (DressGirlAI girl, WalkieTalkie walkie) Haunt(PlayerControllerB player)
        {
            DressGirlAI girl = World.Spawn<DressGirlAI>(Vector3.zero);
            girl.hauntingPlayer = player;
            WalkieTalkie walkie = World.Spawn<WalkieTalkie>(Vector3.zero);
            walkie.isBeingUsed = true;
            walkie.target = walkie.gameObject.AddComponent<AudioSource>();
            player.ItemSlots[0] = walkie;
            return (girl, walkie);
        }

        [Fact]
        public void GirlSpeaksThroughTheHauntedPlayersWalkieAsOftenAsSet()
        {
            PlayerControllerB player = World.Start();
            World.With(Configuration.walkieTalkieFrequency, 0.1f, () =>
            {
                WalkieTalkie walkie = Haunt(player).walkie;
                // At a frequency of 0.1, 40 seconds in 0.1 s steps is 400 frames; the range of 2
                // to 9 lines leaves room for variation in when each line falls.
                Engine.Run(40f, 0.1f);
                Assert.InRange(walkie.target.played.Count, 2, 9);
                Assert.All(walkie.target.played, clip => Assert.Contains(clip, World.Clips(Sound.DressGirlSpeech)));

                // The haunting goes on, but once the walkie is not in use no line may reach it.
                walkie.isBeingUsed = false;
                walkie.target.played.Clear();
                Engine.Run(40f, 0.1f);
                Assert.Empty(walkie.target.played);
            });

            // Outside the With block the frequency is back to its default, under which the same 40
            // seconds must bring no line.
            World.Start();
            WalkieTalkie rare = Haunt(StartOfRound.Instance.localPlayerController).walkie;
            Engine.Run(40f, 0.1f);
            Assert.Empty(rare.target.played);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void GirlsChaseIsolatesTheHauntedPlayer()
        {
            PlayerControllerB player = World.Start();
            Example.Host.AddPlayer("Other");
            DressGirlAI girl = Haunt(player).girl;
            // Reads the mixer's PlayerVolume1 parameter, which the test expects to be 0 outside a
            // chase and -80, the mixer's lowest level, during one.
            float Volume() { SoundManager.Instance.diageticMixer.GetFloat("PlayerVolume1", out float v); return v; }
            Engine.Step();
            Assert.Equal(0f, Volume());

            girl.BeginChasing();
            // A looping girl voice and a heartbeat are started so that the end of the chase can be
            // checked to stop and remove them.
            AudioSource voice = DiversitySoundManager.PlaySound(Sound.DressGirlSpeech, true);
            DiversitySoundManager.PlaySoundBypass(Sound.HeartBeat);
            Engine.Step();
            Assert.True(player.GetComponent<PlayerRevamp>().dressGirlHaunt);
            Assert.Equal(-80f, Volume());

            girl.StopChasing();
            Engine.Step();
            Assert.Equal(0f, Volume());
            // A destroyed Unity object compares as false, so this checks that the voice source was
            // destroyed.
            Assert.False(voice);
            Assert.Empty(DiversitySoundManager.Instance.currentGirlAudios);
            Assert.DoesNotContain(DiversitySoundManager.Instance.GetComponents<AudioSource>(), source => source.isPlaying);

            // With isolation off, a new chase leaves the volume at 0.
            World.With(Configuration.dressGirlIsolation, false, () =>
            {
                girl.BeginChasing();
                Engine.Step();
                Assert.Equal(0f, Volume());
            });
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void ShipCutscenePlaysOnLanding()
        {
            PlayerControllerB player = World.Start();
            Assert.False(CutsceneManager.Instance.cutscenePlaying);
            // The cutscene must begin within two seconds of the start and hold movement input,
            // then end and release it within the next ten.
            Engine.Run(2f);
            Assert.True(CutsceneManager.Instance.cutscenePlaying);
            Assert.True(player.disableMoveInput);
            Engine.Run(10f);
            Assert.False(CutsceneManager.Instance.cutscenePlaying);
            Assert.False(player.disableMoveInput);

            World.With(Configuration.shipCutscene, false, () =>
            {
                World.Start();
                Engine.Run(3f);
                Assert.False(CutsceneManager.Instance.cutscenePlaying);
            });
            Assert.Empty(Engine.exceptions);
        }
    }
}
