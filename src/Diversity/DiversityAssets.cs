/*
 * Holds two tables, filled on the prefab, that pair each sound type with a single clip or with a
 * set of clips. On Awake the component publishes itself as the static Instance so other code can
 * reach the tables.
 */
using Diversity.Misc;
using UnityEngine;

namespace Diversity
{
    /// <summary>
    /// The sound tables that <see cref="DiversitySoundManager"/> plays from
    /// </summary>
    public class DiversityAssets : MonoBehaviour
    {
        public static DiversityAssets Instance;

        public SoundAudioClip[] soundAudioClipArray;
        public RandomSoundAudioClip[] randomSoundAudioClipArray;

        private void Awake()
        {
            // The last instance to wake replaces any earlier one, and Instance stays null until
            // one wakes.
            Instance = this;
        }

        [System.Serializable]
        public class SoundAudioClip
        {
            public DiversitySoundManager.SoundType soundType;
            public AudioClip audioClip;
        }

        [System.Serializable]
        public class RandomSoundAudioClip
        {
            public DiversitySoundManager.SoundType soundType;
            public AudioClip[] audioClips;
        }
    }
}
