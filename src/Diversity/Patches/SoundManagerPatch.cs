/*
 * Adjusts the game's SoundManager for the mod's player states and registers the mod's sound clips.
 * After voice filters are set, the postfix mutes every living remote player's voice while the
 * local player's PlayerRevamp has dressGirlHaunt or inStairs set. A prefix skips ambient sound
 * while the local player is in the stairs. Both checks read the local player's PlayerRevamp and
 * change nothing when it is missing. The Awake prefix makes sure DiversitySoundManager and
 * DiversityAssets sit on the SoundManager object and fills DiversityAssets with entries tagged by
 * SoundType.
 */
using Diversity.Misc;
using Diversity.Player;
using HarmonyLib;
using UnityEngine;

namespace Diversity.Patches
{
    [HarmonyPatch(typeof(SoundManager))]
    internal class SoundManagerPatch
    {
        [HarmonyPatch(typeof(SoundManager), "SetPlayerVoiceFilters")]
        [HarmonyPostfix]
        private static void SetPlayerVoiceFilters(SoundManager __instance)
        {
            // Index i is both the slot in allPlayerScripts and the suffix of the mixer parameter;
            // for example, slot 2 maps to PlayerVolume2.
            for (int i = 0; i < StartOfRound.Instance.allPlayerScripts.Length; i++)
            {
                // Dead players and the local player keep the values the game set.
                if (!StartOfRound.Instance.allPlayerScripts[i].isPlayerDead && StartOfRound.Instance.allPlayerScripts[i] != StartOfRound.Instance.localPlayerController)
                {
                    // Reads the local player's component, not player i's, so the outcome is the
                    // same for every slot even though the lookup repeats on each iteration.
                    PlayerRevamp playerRev = StartOfRound.Instance.localPlayerController.gameObject.GetComponent<PlayerRevamp>();
                    // Returning here ends the whole loop, so if the local player has no
                    // PlayerRevamp, no slot is muted.
                    if (!playerRev) return;

                    if (playerRev.dressGirlHaunt || playerRev.inStairs)
                    {
                        // A dead local player keeps hearing the others even while the flags are
                        // set.
                        if (!StartOfRound.Instance.localPlayerController.isPlayerDead)
                        {
                            // -80 dB is the bottom of the Unity mixer's volume range, which in
                            // effect silences that player's voice.
                            __instance.diageticMixer.SetFloat(string.Format("PlayerVolume{0}", i), -80f);
                        }
                    }
                }
            }
        }
        [HarmonyPatch(typeof(SoundManager), "PlayAmbientSound")]
        [HarmonyPrefix]
        private static bool PlayAmbientSound(SoundManager __instance)
        {
            // Without a PlayerRevamp on the local player, the original method always runs.
            PlayerRevamp playerRev = StartOfRound.Instance.localPlayerController.gameObject.GetComponent<PlayerRevamp>();
            if (playerRev)
            {
                if (playerRev.inStairs)
                {
                    // While the local player is in the stairs, no ambient sound starts at all.
                    return false;
                }
            }

            return true;
        }

        [HarmonyPatch(typeof (SoundManager), "Awake")]
        [HarmonyPrefix]
        private static void Awake(SoundManager __instance)
        {
            DiversitySoundManager diversitySoundManager = __instance.gameObject.GetComponent<DiversitySoundManager>();
            DiversityAssets diversityAssets = __instance.gameObject.GetComponent<DiversityAssets>();

            // Each component is added only when missing, so a second Awake reuses the existing
            // ones.
            if (!diversitySoundManager)
            {
                diversitySoundManager = __instance.gameObject.AddComponent<DiversitySoundManager>();
            }
            if (!diversityAssets)
            {
                diversityAssets = __instance.gameObject.AddComponent<DiversityAssets>();
            }

            // Both arrays are replaced on every Awake, which discards earlier entries; the slot
            // for each entry is set by index at the end of this method.
            diversityAssets.soundAudioClipArray = new DiversityAssets.SoundAudioClip[4];
            diversityAssets.randomSoundAudioClipArray = new DiversityAssets.RandomSoundAudioClip[16];

            // Single-clip entries pair one SoundType with one AudioClip. Four are built here:
            // steam leak, light on, light buzz and heartbeat.
            DiversityAssets.SoundAudioClip steamLeak = new DiversityAssets.SoundAudioClip();
            steamLeak.soundType = DiversitySoundManager.SoundType.SteamLeak;
            // Every clip in this method is loaded from Content.MainAssets by its bundle path.
            steamLeak.audioClip = Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/bracken/rooms/audio/steam.ogg");

            DiversityAssets.SoundAudioClip lightOn = new DiversityAssets.SoundAudioClip();
            lightOn.soundType = DiversitySoundManager.SoundType.LightOn;
            lightOn.audioClip = Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/bracken/rooms/audio/lighton.ogg");

            DiversityAssets.SoundAudioClip lightBuzz = new DiversityAssets.SoundAudioClip();
            lightBuzz.soundType = DiversitySoundManager.SoundType.LightBuzz;
            lightBuzz.audioClip = Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/bracken/rooms/audio/lightbuzz.ogg");

            DiversityAssets.SoundAudioClip heartBeat = new DiversityAssets.SoundAudioClip();
            heartBeat.soundType = DiversitySoundManager.SoundType.HeartBeat;
            heartBeat.audioClip = Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/player/audio/heartbeat.ogg");

            #region RandomSoundAudioClips
            // Multi-clip entries pair one SoundType with an array of clips, and several of them
            // hold only one clip.
            DiversityAssets.RandomSoundAudioClip ambience = new DiversityAssets.RandomSoundAudioClip();
            #region Ambient SFX
            ambience.soundType = DiversitySoundManager.SoundType.Ambience;
            // Ambience has a single clip, wrapped in an array to fit the multi-clip entry type.
            ambience.audioClips = new AudioClip[]
            {
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/bracken/ambience.ogg"),
            };
            #endregion

            #region Bracken SFX
            DiversityAssets.RandomSoundAudioClip brackenScream = new DiversityAssets.RandomSoundAudioClip();
            brackenScream.soundType = DiversitySoundManager.SoundType.BrackenScream;
            // This scream is the same asset that RoundManagerPatch loads for its BrakenScreamAudio
            // object.
            brackenScream.audioClips = new AudioClip[]
            {
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/bracken/brakenScream.mp3"),
            };

            DiversityAssets.RandomSoundAudioClip brackenSpeech = new DiversityAssets.RandomSoundAudioClip();
            brackenSpeech.soundType = DiversitySoundManager.SoundType.BrackenSpeech;
            brackenSpeech.audioClips = new AudioClip[]
            {
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/bracken/you're next.mp3"),
            };
            #endregion

            #region Dress Girl.
            // Seventeen voice clips go into this one DressGirlSpeech entry.
            DiversityAssets.RandomSoundAudioClip dressGirlSpeech = new DiversityAssets.RandomSoundAudioClip();
            dressGirlSpeech.soundType = DiversitySoundManager.SoundType.DressGirlSpeech;
            dressGirlSpeech.audioClips = new AudioClip[]
            {
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/girl/voice/voice_Insert 1.wav"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/girl/voice/voice_Insert 2.wav"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/girl/voice/voice_Insert 3.wav"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/girl/voice/voice_Insert 4.wav"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/girl/voice/voice_Insert 5.wav"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/girl/voice/voice_Insert 6.wav"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/girl/voice/voice_Insert 7.wav"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/girl/voice/voice_Insert 8.wav"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/girl/voice/voice_Insert 9.wav"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/girl/voice/voice_Insert 10.wav"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/girl/voice/voice_Insert 11.wav"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/girl/voice/voice_Insert 12.wav"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/girl/voice/voice_Insert 14.wav"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/girl/voice/voice_Insert 15.wav"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/girl/voice/voice_Insert 16.wav"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/girl/voice/voice_Insert 17.wav"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/girl/voice/voice_Insert 18.wav"),
            };
            #endregion

            #region Walker
            // The walker's four footstep clips share one entry, and its two door slam clips share
            // another.
            DiversityAssets.RandomSoundAudioClip walkerFootStep = new DiversityAssets.RandomSoundAudioClip();
            walkerFootStep.soundType = DiversitySoundManager.SoundType.WalkerFootStep;
            walkerFootStep.audioClips = new AudioClip[]
            {
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/walker/audios/footsteps/step1.ogg"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/walker/audios/footsteps/step2.ogg"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/walker/audios/footsteps/step3.ogg"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/walker/audios/footsteps/step4.ogg"),
            };

            DiversityAssets.RandomSoundAudioClip doorSlam = new DiversityAssets.RandomSoundAudioClip();
            doorSlam.soundType = DiversitySoundManager.SoundType.DoorSlam;
            doorSlam.audioClips = new AudioClip[]
            {
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/walker/audios/DoorBash/DoorSlam1.ogg"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/walker/audios/DoorBash/DoorSlam2.ogg"),
            };
            #endregion

            #region Speaker
            // The speaker entries, from SpeakerWelcome to SpeakerQuotaAgain, hold between one and
            // three clips each.
            DiversityAssets.RandomSoundAudioClip speakerWelcome = new DiversityAssets.RandomSoundAudioClip();
            speakerWelcome.soundType = DiversitySoundManager.SoundType.SpeakerWelcome;
            speakerWelcome.audioClips = new AudioClip[]
            {
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Welcome_1.wav"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Welcome_2.wav"),
            };

            // Three terminal error lines share one entry.
            DiversityAssets.RandomSoundAudioClip speakerTerminal = new DiversityAssets.RandomSoundAudioClip();
            speakerTerminal.soundType = DiversitySoundManager.SoundType.SpeakerTerminal;
            speakerTerminal.audioClips = new AudioClip[]
            {
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Terminal_Error_With_Laugh.wav"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Terminal_Error_No_Laugh.wav"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Terminal_Error_2.wav"),
            };

            // The dog line is the only speaker entry with a single clip.
            DiversityAssets.RandomSoundAudioClip speakerDogs = new DiversityAssets.RandomSoundAudioClip();
            speakerDogs.soundType = DiversitySoundManager.SoundType.SpeakerDogs;
            speakerDogs.audioClips = new AudioClip[]
            {
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Dog_Spawn_Or_When_Close_to_Ship.wav"),
            };

            DiversityAssets.RandomSoundAudioClip speakerShutOff = new DiversityAssets.RandomSoundAudioClip();
            speakerShutOff.soundType = DiversitySoundManager.SoundType.SpeakerShutOff;
            speakerShutOff.audioClips = new AudioClip[]
            {
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Attempt_To_Shut_Off_Speaker.wav"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Turning_Off_Speaker_2.wav"),
            };

            DiversityAssets.RandomSoundAudioClip speakerEject = new DiversityAssets.RandomSoundAudioClip();
            speakerEject.soundType = DiversitySoundManager.SoundType.SpeakerEject;
            speakerEject.audioClips = new AudioClip[]
            {
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Eject_1.wav"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Eject_2.wav"),
            };

            DiversityAssets.RandomSoundAudioClip speakerReturn = new DiversityAssets.RandomSoundAudioClip();
            speakerReturn.soundType = DiversitySoundManager.SoundType.SpeakerReturn;
            speakerReturn.audioClips = new AudioClip[]
            {
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Loading_Back_In_After_An_Eject.wav"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Return_From_Eject_2.wav"),
            };

            DiversityAssets.RandomSoundAudioClip speakerDays = new DiversityAssets.RandomSoundAudioClip();
            speakerDays.soundType = DiversitySoundManager.SoundType.SpeakerDays;
            speakerDays.audioClips = new AudioClip[]
            {
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/0_Days_Left.wav"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/0_Days_Left_2.wav"),
            };

            DiversityAssets.RandomSoundAudioClip speakerQuota = new DiversityAssets.RandomSoundAudioClip();
            speakerQuota.soundType = DiversitySoundManager.SoundType.SpeakerQuota;
            speakerQuota.audioClips = new AudioClip[]
            {
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Reaching_Quota.wav"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Reaching_Quota_2.wav"),
            };

            DiversityAssets.RandomSoundAudioClip speakerQuotaAgain = new DiversityAssets.RandomSoundAudioClip();
            speakerQuotaAgain.soundType = DiversitySoundManager.SoundType.SpeakerQuotaAgain;
            speakerQuotaAgain.audioClips = new AudioClip[]
            {
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Reaching_Quota_Again.wav"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Reaching_Quota_Again_2.wav"),
            };
            #endregion
            #endregion

            // Slots 0 to 3 are filled in the order steam leak, light on, light buzz, heartbeat.
            diversityAssets.soundAudioClipArray[0] = steamLeak;
            diversityAssets.soundAudioClipArray[1] = lightOn;
            diversityAssets.soundAudioClipArray[2] = lightBuzz;
            diversityAssets.soundAudioClipArray[3] = heartBeat;

            // The index order here, not the order in which the entries were built, decides each
            // entry's slot.
            diversityAssets.randomSoundAudioClipArray[0] = ambience;
            diversityAssets.randomSoundAudioClipArray[1] = brackenScream;
            diversityAssets.randomSoundAudioClipArray[2] = brackenSpeech;
            diversityAssets.randomSoundAudioClipArray[3] = dressGirlSpeech;
            // Door slam takes slot 4 and walker footsteps take slot 5, the reverse of the order in
            // which they were built.
            diversityAssets.randomSoundAudioClipArray[4] = doorSlam;
            diversityAssets.randomSoundAudioClipArray[5] = walkerFootStep;
            // Slots 6 to 14 hold the nine speaker entries in the order they were built; the writes
            // stop at index 14.
            diversityAssets.randomSoundAudioClipArray[6] = speakerWelcome;
            diversityAssets.randomSoundAudioClipArray[7] = speakerTerminal;
            diversityAssets.randomSoundAudioClipArray[8] = speakerDogs;
            diversityAssets.randomSoundAudioClipArray[9] = speakerShutOff;
            diversityAssets.randomSoundAudioClipArray[10] = speakerEject;
            diversityAssets.randomSoundAudioClipArray[11] = speakerReturn;
            diversityAssets.randomSoundAudioClipArray[12] = speakerDays;
            diversityAssets.randomSoundAudioClipArray[13] = speakerQuota;
            diversityAssets.randomSoundAudioClipArray[14] = speakerQuotaAgain;
        }
    }
}
