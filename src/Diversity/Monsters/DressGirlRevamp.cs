/*
 * Copies the quote clips from entry 3 of DiversityAssets' random sound array. When TryWalkieTalkie
 * is called for a player after enough timeElapsed, it plays a random quote through each
 * walkie-talkie in that player's slots that is in use.
 */
using Diversity.Player;
using GameNetcodeStuff;
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Diversity.Monsters;
public class DressGirlRevamp : MonoBehaviour
{
    public List<AudioClip> audios = new List<AudioClip>();
    public float timeElapsed = 0;
    private void Start()
    {
        foreach (AudioClip audio in DiversityAssets.Instance.randomSoundAudioClipArray[3].audioClips)
        {
            audios.Add(audio);
        }
    }

    public void TryWalkieTalkie(PlayerControllerB player)
    {
        // The threshold is rolled again on every call. Example: a roll of 100 with
        // walkieTalkieFrequency 2 needs 200 seconds. The timer resets before the null check, so a
        // null player still uses up the window.
        if (timeElapsed >= UnityEngine.Random.Range(45f, 180f) * Configuration.walkieTalkieFrequency.Value)
        {
            timeElapsed = 0;
            if (player == null) { return; }
            var itemSlots = player.ItemSlots;
            foreach (GrabbableObject item in itemSlots)
            {
                if (item != null)
                {
                    WalkieTalkie walkie = item.gameObject.GetComponent<WalkieTalkie>();
                    if (walkie)
                    {
                        if (walkie.isBeingUsed)
                        {
                            // Each in-use walkie picks its own clip, which needs audios to be
                            // non-empty. A null clip ends the whole loop, not just this walkie.
                            AudioClip quote = audios[UnityEngine.Random.Range(0, audios.Count)];
                            if (!quote) { return; }
                            walkie.target.PlayOneShot(quote);
                            Diversity.mls.LogInfo("Transmiting audio.");
                        }
                    }
                }
            }
        }
    }
}
