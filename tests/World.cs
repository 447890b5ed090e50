using System;
using System.Linq;
using BepInEx.Configuration;
using Diversity;
using Diversity.Misc;
using Example;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Diversity.Tests
{
    /// <summary>Starts the game as the example does, and spawns what a test needs into it.</summary>
    internal static class World
    {
        public static PlayerControllerB Start(int seed = 1000)
        {
            // Order matters: load the plug-in, start the game with the seed, generate the level,
            // then step once. Every test starts over on shared singletons, so tests run one at a
            // time.
            Host.LoadPlugin();
            Host.StartGame(seed);
            Host.GenerateLevel();
            Engine.Step();
            return StartOfRound.Instance.localPlayerController;
        }

        /// <summary>An enemy or item as the game spawns it: a new object with its component, started.</summary>
        public static T Spawn<T>(Vector3 position) where T : Component
        {
            GameObject obj = new GameObject(typeof(T).Name);
            obj.transform.position = position;
            // The agent goes on before T, so it already exists when T is added.
            obj.AddComponent<NavMeshAgent>();
            T component = obj.AddComponent<T>();
            Engine.Step();
            return component;
        }

        public static Collider Body(PlayerControllerB player) => player.GetComponent<Collider>();

        /// <summary>
        /// Null entries are skipped. First throws if no entry has the type.
        /// </summary>
        public static AudioClip[] Clips(DiversitySoundManager.SoundType type) =>
            DiversityAssets.Instance.randomSoundAudioClipArray.First(x => x != null && x.soundType == type).audioClips;

        /// <summary>Runs the action with a setting changed, then puts the setting back.</summary>
        public static void With<T>(ConfigEntry<T> entry, T value, Action action)
        {
            T old = entry.Value;
            entry.Value = value;
            // The old value is put back even when the action throws, so a failed test leaves the
            // setting as it was for later tests.
            try { action(); }
            finally { entry.Value = old; }
        }
    }
}
