/*
 * Hooks the end of level generation to add the mod's content to each new map. The postfix loads
 * room, hallway and stair prefabs and hands them to the StartOfRoundRevamp component on
 * StartOfRound. It then collects certain fixture lights into that class's brackenLights list,
 * builds a scream audio object and prepares a ship cutscene. If StartOfRound has no
 * StartOfRoundRevamp component, nothing after the prefab loading happens. The cutscene is played
 * only when the shipCutscene setting is on, through the Delay coroutine, which waits and then
 * hands it to CutsceneManager.
 */
using Diversity.Misc;
using HarmonyLib;
using LCCutscene;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace Diversity.Patches
{
    [HarmonyPatch(typeof(RoundManager))]
    internal class RoundManagerPatch : MonoBehaviour
    {
        /// <summary>
        /// Loaded once by the static initializer when the class is first used, so
        /// Content.MainAssets must already be loaded by then; every generated level reuses this
        /// same prefab reference.
        /// </summary>
        public static GameObject cutscenePrefab = Content.MainAssets.LoadAsset<GameObject>("Assets/custom/diversity/cutscenes/ShipCutscene.prefab");

        /// <summary>
        /// Postfix: runs after the game's own FinishGeneratingLevel has built the normal level, so
        /// the light search below sees the finished map.
        /// </summary>
        [HarmonyPatch(typeof(RoundManager), "FinishGeneratingLevel")]
        [HarmonyPostfix]
        public static void FinishGeneratingLevel(RoundManager __instance)
        {
            // spawn map generation
            Vector3 spawnPos = new Vector3(300, -400, 0);

            // location to spawn the stairs!
            Vector3 stairSpawn = new Vector3(600, -400, 0);

            // room generation

            // room prefabs
            GameObject testroom = Content.MainAssets.LoadAsset<GameObject>("Assets/custom/diversity/bracken/rooms/prefabs/test.prefab");
            GameObject startRoom = Content.MainAssets.LoadAsset<GameObject>("Assets/custom/diversity/bracken/rooms/prefabs/start.prefab");
            GameObject endRoom = Content.MainAssets.LoadAsset<GameObject>("Assets/custom/diversity/bracken/rooms/prefabs/end.prefab");
            GameObject stairs = Content.MainAssets.LoadAsset<GameObject>("Assets/custom/diversity/Stairs/stairs.prefab");

            // Hallways
            List<GameObject> hallways = new List<GameObject>();
            // Eight hallway prefabs are gathered and passed to GenerateRoom as one list, next to
            // the separate test, start and end rooms.
            hallways.Add(Content.MainAssets.LoadAsset<GameObject>("Assets/custom/diversity/bracken/rooms/prefabs/hall1.prefab"));
            hallways.Add(Content.MainAssets.LoadAsset<GameObject>("Assets/custom/diversity/bracken/rooms/prefabs/hall2.prefab"));
            hallways.Add(Content.MainAssets.LoadAsset<GameObject>("Assets/custom/diversity/bracken/rooms/prefabs/hall3.prefab"));
            hallways.Add(Content.MainAssets.LoadAsset<GameObject>("Assets/custom/diversity/bracken/rooms/prefabs/hall4.prefab"));
            hallways.Add(Content.MainAssets.LoadAsset<GameObject>("Assets/custom/diversity/bracken/rooms/prefabs/hall5.prefab"));
            hallways.Add(Content.MainAssets.LoadAsset<GameObject>("Assets/custom/diversity/bracken/rooms/prefabs/hall6.prefab"));
            hallways.Add(Content.MainAssets.LoadAsset<GameObject>("Assets/custom/diversity/bracken/rooms/prefabs/hall7.prefab"));
            hallways.Add(Content.MainAssets.LoadAsset<GameObject>("Assets/custom/diversity/bracken/rooms/prefabs/hall8.prefab"));

            // get component
            StartOfRoundRevamp startOfRoundRevamp = StartOfRound.Instance.gameObject.GetComponent<StartOfRoundRevamp>();
            // Without the StartOfRoundRevamp component every later step is skipped: no rooms,
            // stairs, light list, scream audio or cutscene for this level.
            if (!startOfRoundRevamp) return;

            #region room generation
            // The round's randomMapSeed from StartOfRound is passed on, so the extra rooms are
            // generated from the same seed as the rest of the level.
            startOfRoundRevamp.GenerateRoom(StartOfRound.Instance.randomMapSeed, spawnPos, testroom, hallways, startRoom, endRoom, false);
            #endregion
            #region stair generation
            // Stairs go to a fixed point at (600, -400, 0), apart from the room spawn at (300,
            // -400, 0).
            startOfRoundRevamp.CreateStairs(stairs, stairSpawn);
            #endregion
            #region light generation
            // get lights on map to add to list
            Light[] lights = GameObject.FindObjectsOfType<Light>();
            // FindObjectsOfType returns only active objects, so lights that are inactive at this
            // moment are not collected.
            foreach (Light light in lights)
            {
                // Lights with no parent are skipped. The match is on the parent's name prefix, so
                // a parent named HangingLight(Clone) matches HangingLight.
                if (light.transform.parent)
                {
                    if (light.transform.parent.name.StartsWith("HangingLight") || light.transform.parent.name.StartsWith("WallFixtureLight") || light.transform.parent.name.StartsWith("MansionWallLamp") || light.transform.parent.name.StartsWith("Chandelier"))
                    {
                        // This method only appends and never clears the list, so entries are added
                        // each time a level finishes generating.
                        StartOfRoundRevamp.Instance.brackenLights.Add(light.gameObject);
                    }
                }
            }

            #endregion
            #region Bracken AC
            // A template object is configured and then cloned. The template is destroyed right
            // after, leaving only the clone, named BrakenScreamAudio(Clone), in the scene.
            GameObject brakenScreamAudio = new GameObject("BrakenScreamAudio");
            AudioSource audioSource = brakenScreamAudio.AddComponent<AudioSource>();
            audioSource.loop = false;
            // The source is left disabled with playOnAwake set, so nothing plays when the clone is
            // created.
            audioSource.enabled = false;
            audioSource.playOnAwake = true;
            audioSource.volume = 1;
            // spatialBlend 0 makes the source fully 2D, heard at the same level wherever the
            // listener stands.
            audioSource.spatialBlend = 0;

            audioSource.clip = Content.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/bracken/brakenScream.mp3");

            // A flat rolloff curve with value 1 at both ends keeps the volume from falling with
            // distance.
            AnimationCurve curve = new AnimationCurve();
            curve.AddKey(0f, 1f);
            curve.AddKey(1f, 1f);
            audioSource.SetCustomCurve(AudioSourceCurveType.CustomRolloff, curve);

            GameObject.Instantiate<GameObject>(brakenScreamAudio);
            GameObject.Destroy(brakenScreamAudio);
            Diversity.mls.LogInfo("Bracken scream audio created.");
            #endregion
            #region Ship Cutscene
            // The cutscene is parented to the ship's animator object so that it moves with the
            // ship.
            GameObject shipBase = StartOfRound.Instance.shipAnimator.gameObject;
            GameObject cutsceneObject;

            // If the cutscene object isn't a child of the ship yet, create it.
            if (shipBase.transform.Find("ShipCutscene") == null)
            {
                // Created only when no ShipCutscene child exists yet. On later levels the existing
                // child is reused, so copies do not pile up under the ship.
                cutsceneObject = GameObject.Instantiate<GameObject>(cutscenePrefab);
                cutsceneObject.name = "ShipCutscene";

                cutsceneObject.transform.SetParent(shipBase.transform);
                // Placed 5 units above the ship's origin in the ship's local space, with no extra
                // rotation.
                cutsceneObject.transform.localPosition = Vector3.up * 5f;
                cutsceneObject.transform.localRotation = Quaternion.identity;
            }
            // If the object is a child of the parent
            else
            {
                // The child found by name is reused as it stands; its position is not reset here.
                cutsceneObject = shipBase.transform.Find("ShipCutscene").gameObject;
            }

            // The prefab must contain a direct child named CutsceneCamera, because Find with a
            // plain name searches only direct children.
            Transform cutsceneCamera = cutsceneObject.transform.Find("CutsceneCamera");
            // A new Cutscene is built on every level load, even when the setting below keeps it
            // from being played.
            Cutscene shipCutscene = new Cutscene(cutsceneCamera, 10f)
            {
                TransitionIn = LCCutscene.Transition.None,
                TransitionOut = LCCutscene.Transition.None,
                AllowPlayerDeath = true,
                AllowPlayerMovement = false
            };
            if (Configuration.shipCutscene.Value)
            {
                // Started on the RoundManager, so the coroutine stops if that object is disabled
                // or destroyed before it finishes.
                __instance.StartCoroutine(Delay(1.5f, shipCutscene));
            }
            #endregion
        }


        /// <summary>
        /// Waits the given seconds of scaled game time and then asks CutsceneManager to play the
        /// scene; FinishGeneratingLevel calls it with 1.5 seconds.
        /// </summary>
        public static IEnumerator Delay(float time, Cutscene shipCutscene)
        {
            yield return new WaitForSeconds(time);

            CutsceneManager.Instance.PlayScene(shipCutscene);
        }
    }
}
