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
            for (int i = 0; i < StartOfRound.Instance.allPlayerScripts.Length; i++)
            {
                if (!StartOfRound.Instance.allPlayerScripts[i].isPlayerDead && StartOfRound.Instance.allPlayerScripts[i] != StartOfRound.Instance.localPlayerController)
                {
                    PlayerRevamp playerRev = StartOfRound.Instance.localPlayerController.gameObject.GetComponent<PlayerRevamp>();
                    if (!playerRev) return;

                    if (playerRev.dressGirlHaunt || playerRev.inStairs)
                    {
                        if (!StartOfRound.Instance.localPlayerController.isPlayerDead)
                        {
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
            PlayerRevamp playerRev = StartOfRound.Instance.localPlayerController.gameObject.GetComponent<PlayerRevamp>();
            if (playerRev)
            {
                if (playerRev.inStairs)
                {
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

            if (!diversitySoundManager)
            {
                diversitySoundManager = __instance.gameObject.AddComponent<DiversitySoundManager>();
            }
            if (!diversityAssets)
            {
                diversityAssets = __instance.gameObject.AddComponent<DiversityAssets>();
            }

            diversityAssets.soundAudioClipArray = new DiversityAssets.SoundAudioClip[4];
            diversityAssets.randomSoundAudioClipArray = new DiversityAssets.RandomSoundAudioClip[16];

            DiversityAssets.SoundAudioClip audioClip = new DiversityAssets.SoundAudioClip();
            audioClip.soundType = DiversitySoundManager.SoundType.SteamLeak;
            audioClip.audioClip = Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/bracken/rooms/audio/steam.ogg");

            DiversityAssets.SoundAudioClip audioClip2 = new DiversityAssets.SoundAudioClip();
            audioClip2.soundType = DiversitySoundManager.SoundType.LightOn;
            audioClip2.audioClip = Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/bracken/rooms/audio/lighton.ogg");

            DiversityAssets.SoundAudioClip audioClip3 = new DiversityAssets.SoundAudioClip();
            audioClip3.soundType = DiversitySoundManager.SoundType.LightBuzz;
            audioClip3.audioClip = Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/bracken/rooms/audio/lightbuzz.ogg");

            DiversityAssets.SoundAudioClip audioClip4 = new DiversityAssets.SoundAudioClip();
            audioClip4.soundType = DiversitySoundManager.SoundType.HeartBeat;
            audioClip4.audioClip = Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/player/audio/heartbeat.ogg");

            #region RandomSoundAudioClips
            DiversityAssets.RandomSoundAudioClip sound1 = new DiversityAssets.RandomSoundAudioClip();
            #region Ambient SFX
            sound1.soundType = DiversitySoundManager.SoundType.Ambience;
            sound1.audioClips = new AudioClip[]
            {
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/bracken/ambience.ogg"),
            };
            #endregion

            #region Bracken SFX
            DiversityAssets.RandomSoundAudioClip sound2 = new DiversityAssets.RandomSoundAudioClip();
            sound2.soundType = DiversitySoundManager.SoundType.BrackenScream;
            sound2.audioClips = new AudioClip[]
            {
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/bracken/brakenScream.mp3"),
            };

            DiversityAssets.RandomSoundAudioClip sound3 = new DiversityAssets.RandomSoundAudioClip();
            sound3.soundType = DiversitySoundManager.SoundType.BrackenSpeech;
            sound3.audioClips = new AudioClip[]
            {
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/bracken/you're next.mp3"),
            };
            #endregion

            #region Dress Girl.
            DiversityAssets.RandomSoundAudioClip sound4 = new DiversityAssets.RandomSoundAudioClip();
            sound4.soundType = DiversitySoundManager.SoundType.DressGirlSpeech;
            sound4.audioClips = new AudioClip[]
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
            DiversityAssets.RandomSoundAudioClip sound5 = new DiversityAssets.RandomSoundAudioClip();
            sound5.soundType = DiversitySoundManager.SoundType.WalkerFootStep;
            sound5.audioClips = new AudioClip[]
            {
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/walker/audios/footsteps/step1.ogg"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/walker/audios/footsteps/step2.ogg"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/walker/audios/footsteps/step3.ogg"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/walker/audios/footsteps/step4.ogg"),
            };

            DiversityAssets.RandomSoundAudioClip sound6 = new DiversityAssets.RandomSoundAudioClip();
            sound6.soundType = DiversitySoundManager.SoundType.DoorSlam;
            sound6.audioClips = new AudioClip[]
            {
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/walker/audios/DoorBash/DoorSlam1.ogg"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/walker/audios/DoorBash/DoorSlam2.ogg"),
            };
            #endregion

            #region Speaker
            DiversityAssets.RandomSoundAudioClip sound7 = new DiversityAssets.RandomSoundAudioClip();
            sound7.soundType = DiversitySoundManager.SoundType.SpeakerWelcome;
            sound7.audioClips = new AudioClip[]
            {
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Welcome_1.wav"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Welcome_2.wav"),
            };

            DiversityAssets.RandomSoundAudioClip sound8 = new DiversityAssets.RandomSoundAudioClip();
            sound8.soundType = DiversitySoundManager.SoundType.SpeakerTerminal;
            sound8.audioClips = new AudioClip[]
            {
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Terminal_Error_With_Laugh.wav"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Terminal_Error_No_Laugh.wav"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Terminal_Error_2.wav"),
            };

            DiversityAssets.RandomSoundAudioClip sound9 = new DiversityAssets.RandomSoundAudioClip();
            sound9.soundType = DiversitySoundManager.SoundType.SpeakerDogs;
            sound9.audioClips = new AudioClip[]
            {
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Dog_Spawn_Or_When_Close_to_Ship.wav"),
            };

            DiversityAssets.RandomSoundAudioClip sound10 = new DiversityAssets.RandomSoundAudioClip();
            sound10.soundType = DiversitySoundManager.SoundType.SpeakerShutOff;
            sound10.audioClips = new AudioClip[]
            {
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Attempt_To_Shut_Off_Speaker.wav"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Turning_Off_Speaker_2.wav"),
            };

            DiversityAssets.RandomSoundAudioClip sound11 = new DiversityAssets.RandomSoundAudioClip();
            sound11.soundType = DiversitySoundManager.SoundType.SpeakerEject;
            sound11.audioClips = new AudioClip[]
            {
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Eject_1.wav"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Eject_2.wav"),
            };

            DiversityAssets.RandomSoundAudioClip sound12 = new DiversityAssets.RandomSoundAudioClip();
            sound12.soundType = DiversitySoundManager.SoundType.SpeakerReturn;
            sound12.audioClips = new AudioClip[]
            {
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Loading_Back_In_After_An_Eject.wav"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Return_From_Eject_2.wav"),
            };

            DiversityAssets.RandomSoundAudioClip sound13 = new DiversityAssets.RandomSoundAudioClip();
            sound13.soundType = DiversitySoundManager.SoundType.SpeakerDays;
            sound13.audioClips = new AudioClip[]
            {
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/0_Days_Left.wav"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/0_Days_Left_2.wav"),
            };

            DiversityAssets.RandomSoundAudioClip sound14 = new DiversityAssets.RandomSoundAudioClip();
            sound14.soundType = DiversitySoundManager.SoundType.SpeakerQuota;
            sound14.audioClips = new AudioClip[]
            {
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Reaching_Quota.wav"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Reaching_Quota_2.wav"),
            };

            DiversityAssets.RandomSoundAudioClip sound15 = new DiversityAssets.RandomSoundAudioClip();
            sound15.soundType = DiversitySoundManager.SoundType.SpeakerQuotaAgain;
            sound15.audioClips = new AudioClip[]
            {
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Reaching_Quota_Again.wav"),
                Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Reaching_Quota_Again_2.wav"),
            };
            #endregion
            #endregion

            diversityAssets.soundAudioClipArray[0] = audioClip;
            diversityAssets.soundAudioClipArray[1] = audioClip2;
            diversityAssets.soundAudioClipArray[2] = audioClip3;
            diversityAssets.soundAudioClipArray[3] = audioClip4;

            diversityAssets.randomSoundAudioClipArray[0] = sound1;
            diversityAssets.randomSoundAudioClipArray[1] = sound2;
            diversityAssets.randomSoundAudioClipArray[2] = sound3;
            diversityAssets.randomSoundAudioClipArray[3] = sound4;
            diversityAssets.randomSoundAudioClipArray[4] = sound6;
            diversityAssets.randomSoundAudioClipArray[5] = sound5;
            diversityAssets.randomSoundAudioClipArray[6] = sound7;
            diversityAssets.randomSoundAudioClipArray[7] = sound8;
            diversityAssets.randomSoundAudioClipArray[8] = sound9;
            diversityAssets.randomSoundAudioClipArray[9] = sound10;
            diversityAssets.randomSoundAudioClipArray[10] = sound11;
            diversityAssets.randomSoundAudioClipArray[11] = sound12;
            diversityAssets.randomSoundAudioClipArray[12] = sound13;
            diversityAssets.randomSoundAudioClipArray[13] = sound14;
            diversityAssets.randomSoundAudioClipArray[14] = sound15;
        }
    }
}
