/*
 * A singleton MonoBehaviour, its Instance set in Awake, that looks up clips by SoundType in the
 * DiversityAssets tables and plays them. PlaySound gives each sound its own GameObject and
 * AudioSource, tracks 3D and ghost-girl sounds in lists, and a coroutine destroys the object when
 * playback ends. PlaySoundBypass reuses one 2D source, so each call cuts off the sound before it.
 * Every static method goes through Instance, so a manager must have woken first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Diversity.Misc
{
    /// <summary>
    /// Plays the plug-in's sounds from <see cref="DiversityAssets"/>
    /// </summary>
    public class DiversitySoundManager : MonoBehaviour
    {
        public static DiversitySoundManager Instance;

        public enum SoundType
        {
            SteamLeak,
            LightOn,
            LightBuzz,
            HeartBeat,
            Ambience,
            BrackenScream,
            BrackenSpeech,
            DressGirlSpeech,
            WalkerFootStep,
            DoorSlam,
            SpeakerWelcome,
            SpeakerTerminal,
            SpeakerDogs,
            SpeakerShutOff,
            SpeakerEject,
            SpeakerReturn,
            SpeakerDays,
            SpeakerQuota,
            SpeakerQuotaAgain
        }

        public List<GameObject> current3Daudios = new List<GameObject>();
        public List<GameObject> currentGirlAudios = new List<GameObject>();

        private AudioSource bypassSource;

        private void Awake()
        {
            Instance = this;
            bypassSource = gameObject.AddComponent<AudioSource>();
            bypassSource.spatialBlend = 0f;
            bypassSource.bypassEffects = true;
            bypassSource.bypassListenerEffects = true;
            bypassSource.bypassReverbZones = true;
        }

        /// <summary>
        /// Plays a sound once on its own object, 3D at <paramref name="position"/> when one is given, else 2D.
        /// <paramref name="loop"/> picks the table: a random clip of the type, or its single clip.
        /// </summary>
        public static AudioSource PlaySound(SoundType soundType, bool loop = false, float pitch = 1f, float pitchRandomness = 0f, bool startAtRandom = false, Vector3? position = null, float maxDistance = 15f)
        {
            // The loop flag never sets AudioSource.loop, so every sound plays once and is then
            // removed.
            AudioClip clip = loop ? GetRandomAudioClipByType(soundType) : GetAudioClipByType(soundType);
            if (!clip) return null;

            GameObject soundObject = new GameObject("Sound");
            AudioSource audioSource = soundObject.AddComponent<AudioSource>();
            audioSource.clip = clip;
            // For example, a pitch of 1 with randomness 0.1 plays somewhere between 0.9 and 1.1.
            audioSource.pitch = pitch + Random.Range(-pitchRandomness, pitchRandomness);
            if (startAtRandom)
            {
                audioSource.time = Random.Range(0f, clip.length);
            }

            // Without a position, the source keeps the default spatialBlend of 0, plays in 2D and
            // is not listed as a 3D sound.
            if (position.HasValue)
            {
                soundObject.transform.position = position.Value;
                audioSource.spatialBlend = 1f;
                audioSource.maxDistance = maxDistance;
                Instance.current3Daudios.Add(soundObject);
            }
            // Ghost-girl speech is tracked whether or not it is 3D, so one object can be in both
            // lists.
            if (soundType == SoundType.DressGirlSpeech)
            {
                Instance.currentGirlAudios.Add(soundObject);
            }

            audioSource.Play();
            // The cleanup runs on Instance, so it stops if the manager is destroyed.
            Instance.StartCoroutine(Instance.DeleteWhenDone(audioSource));
            return audioSource;
        }

        /// <summary>
        /// Plays a sound 2D on the one source that bypasses effects
        /// </summary>
        public static void PlaySoundBypass(SoundType soundType, bool loop = false, float pitch = 1f, float pitchRandomness = 0f)
        {
            AudioClip clip = loop ? GetRandomAudioClipByType(soundType) : GetAudioClipByType(soundType);
            if (!clip) return;

            // Setting the clip and calling Play restarts the shared source, so whatever it was
            // playing stops.
            Instance.bypassSource.clip = clip;
            Instance.bypassSource.pitch = pitch + Random.Range(-pitchRandomness, pitchRandomness);
            Instance.bypassSource.Play();
        }

        public static void StopSoundBypass()
        {
            Instance.bypassSource.Stop();
        }

        /// <summary>
        /// The object is taken out of both lists before it is destroyed, so the lists hold no
        /// destroyed objects; removing an object that is not listed does nothing.
        /// </summary>
        public static void DeleteAudio(GameObject audio)
        {
            Instance.current3Daudios.Remove(audio);
            Instance.currentGirlAudios.Remove(audio);
            Destroy(audio);
        }

        /// <summary>
        /// A random clip of the type; seed <see cref="Random"/> first for a repeatable pick
        /// </summary>
        public static AudioClip GetRandomAudioClipByType(SoundType soundType)
        {
            foreach (DiversityAssets.RandomSoundAudioClip sound in DiversityAssets.Instance.randomSoundAudioClipArray)
            {
                if (sound != null && sound.soundType == soundType)
                {
                    // The first matching entry wins. The integer Range excludes its maximum, so
                    // the index runs from 0 to Length - 1.
                    return sound.audioClips[Random.Range(0, sound.audioClips.Length)];
                }
            }
            Diversity.mls.LogError($"Sound {soundType} not found!");
            return null;
        }

        private static AudioClip GetAudioClipByType(SoundType soundType)
        {
            foreach (DiversityAssets.SoundAudioClip sound in DiversityAssets.Instance.soundAudioClipArray)
            {
                if (sound != null && sound.soundType == soundType)
                {
                    return sound.audioClip;
                }
            }
            Diversity.mls.LogError($"Sound {soundType} not found!");
            return null;
        }

        private IEnumerator DeleteWhenDone(AudioSource audioSource)
        {
            // Waits until playback ends or the source has been destroyed elsewhere; in the second
            // case there is nothing left to delete.
            yield return new WaitUntil(() => !audioSource || !audioSource.isPlaying);
            if (audioSource)
            {
                DeleteAudio(audioSource.gameObject);
            }
        }
    }
}
