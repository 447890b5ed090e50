/*
 * Tests that the ship speaker takes its clips from its own sound tables, chosen by the map seed.
 * It also checks that the speaker answers a new quota, a dog near the ship and being shut off, and
 * that turning it off leaves the game's clips in place. PlaySound must draw a clip of the
 * requested type and set it up as 2D or 3D. World.Clips gives the set of clips for a sound type,
 * and each played or assigned clip is checked against that set.
 */
using System.Linq;
using Diversity.Misc;
using UnityEngine;
using Xunit;
using Sound = Diversity.Misc.DiversitySoundManager.SoundType;

namespace Diversity.Tests
{
    public class SoundTests
    {
        [Fact]
        public void SpeakerHasItsOwnLinesForTheMapSeed()
        {
            // The three clips set at start are kept so that a second start with the same seed can
            // be compared against them by reference.
            World.Start(seed: 42);
            StartOfRound round = StartOfRound.Instance;
            AudioClip welcome = round.shipIntroSpeechSFX, days = round.zeroDaysLeftAlertSFX, eject = round.firedVoiceSFX;
            Assert.Contains(welcome, World.Clips(Sound.SpeakerWelcome));
            Assert.Contains(days, World.Clips(Sound.SpeakerDays));
            Assert.Contains(eject, World.Clips(Sound.SpeakerEject));

            // Resetting the ship switches the intro line to one from the SpeakerReturn set.
            round.ResetShip();
            Assert.Contains(round.shipIntroSpeechSFX, World.Clips(Sound.SpeakerReturn));

            // With seed 42 again, the very same clip objects must be chosen, so the choice follows
            // the seed.
            World.Start(seed: 42);
            Assert.Same(welcome, StartOfRound.Instance.shipIntroSpeechSFX);
            Assert.Same(days, StartOfRound.Instance.zeroDaysLeftAlertSFX);
            Assert.Same(eject, StartOfRound.Instance.firedVoiceSFX);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void SpeakerOffKeepsTheGamesClips()
        {
            World.With(Configuration.speaker, false, () =>
            {
                World.Start();
                // IntroSpeech is the name the test expects the game's own intro clip to have.
                Assert.Equal("IntroSpeech", StartOfRound.Instance.shipIntroSpeechSFX.name);
                StartOfRound.Instance.DisableShipSpeakerLocalClient();
                Assert.Empty(StartOfRound.Instance.speakerAudioSource.played);
            });
        }

        [Fact]
        public void SpeakerAnswersQuotaDogsAndShutOff()
        {
            World.Start();
            AudioSource speaker = StartOfRound.Instance.speakerAudioSource;
            TimeOfDay time = Object.FindObjectOfType<TimeOfDay>();
            time.SyncNewProfitQuotaClientRpc(300, 0, 0);
            Assert.Contains(speaker.played.Last(), World.Clips(Sound.SpeakerQuota));
            Engine.Run(1.1f);
            // A second quota, 1.1 s after the first, must draw from the SpeakerQuotaAgain set
            // instead.
            time.SyncNewProfitQuotaClientRpc(500, 0, 0);
            Assert.Contains(speaker.played.Last(), World.Clips(Sound.SpeakerQuotaAgain));

            // A dog near the ship: one line, once
            Engine.Run(1.1f);
            // The dog is placed 30 m from the origin; five seconds of frames must give exactly one
            // dog line.
            World.Spawn<MouthDogAI>(new Vector3(0f, 0f, 30f));
            Engine.Run(5f);
            Assert.Single(speaker.played, clip => World.Clips(Sound.SpeakerDogs).Contains(clip));

            StartOfRound.Instance.DisableShipSpeakerLocalClient();
            Assert.Contains(speaker.played.Last(), World.Clips(Sound.SpeakerShutOff));
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void PlaySoundPicksTheTableAndPlacesTheSound()
        {
            World.Start();
            Vector3 door = new Vector3(4f, 0f, 2f);
            // Passing a position makes the source fully 3D (spatialBlend 1), moves it there and
            // records it in current3Daudios.
            AudioSource slam = DiversitySoundManager.PlaySound(Sound.DoorSlam, loop: true, position: door, maxDistance: 32f);
            Assert.Contains(slam.clip, World.Clips(Sound.DoorSlam));
            Assert.Equal(1f, slam.spatialBlend);
            Assert.Equal(door, slam.transform.position);
            Assert.Contains(slam.gameObject, DiversitySoundManager.Instance.current3Daudios);

            // Without a position, the source stays 2D and is not recorded.
            AudioSource steam = DiversitySoundManager.PlaySound(Sound.SteamLeak);
            Assert.Equal("steam", steam.clip.name);
            Assert.Equal(0f, steam.spatialBlend);
            Assert.DoesNotContain(steam.gameObject, DiversitySoundManager.Instance.current3Daudios);

            // Each is deleted once played
            Engine.Run(1.1f);
            // After 1.1 s both sources are gone, the looping slam included, and current3Daudios is
            // empty again.
            Assert.False(slam);
            Assert.False(steam);
            Assert.Empty(DiversitySoundManager.Instance.current3Daudios);
        }
    }
}
