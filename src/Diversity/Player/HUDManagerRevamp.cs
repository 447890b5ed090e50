/*
 * Builds the screen-side pieces for the player's conditions: seven hidden child HUD objects, each
 * with an Animator, and a global custom pass volume carrying two full-screen passes. Other code
 * writes the public intensity fields; Update copies them into the pass materials every frame and
 * shakes the local player's camera by shakeIntensity. PlayerRevamp toggles the HUD elements, and
 * the stairs RPC enables the stairs pass.
 */
using System.Collections;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace Diversity.Player
{
    /// <summary>
    /// Added to <see cref="HUDManager"/>: the conditions' HUD elements and the screen effects
    /// </summary>
    public class HUDManagerRevamp : MonoBehaviour
    {
        public static HUDManagerRevamp Instance;

        public GameObject blindnessHud;
        public GameObject bleedingHud;
        public GameObject brokenArmHud;
        public GameObject brokenLegHud;
        public GameObject concussedHud;
        public GameObject fracturedArmHud;
        public GameObject fracturedLegHud;

        public FullScreenCustomPass cameraFSPass;
        public FullScreenCustomPass glitchPass;

        public float shakeIntensity = 0f;
        public float staticIntensity = 0f;
        public float blindnessIntensity = 0f;
        public float concussedIntensity = 0f;

        private void Awake()
        {
            Instance = this;

            blindnessHud = CreateHudElement("BlindnessHud");
            bleedingHud = CreateHudElement("BleedingHud");
            brokenArmHud = CreateHudElement("BrokenArmHud");
            brokenLegHud = CreateHudElement("BrokenLegHud");
            concussedHud = CreateHudElement("ConcussedHud");
            fracturedArmHud = CreateHudElement("FracturedArmHud");
            fracturedLegHud = CreateHudElement("FracturedLegHud");

            // Global, so the passes apply wherever the camera is.
            CustomPassVolume volume = gameObject.AddComponent<CustomPassVolume>();
            volume.isGlobal = true;
            // The stairs pass starts off and is enabled when the local player enters the stairs;
            // the walker pass is on from the start and shows only what its material floats
            // produce.
            cameraFSPass = CreatePass("StairsPass", "Assets/custom/diversity/Stairs/StairsCamera.mat", false);
            glitchPass = CreatePass("WalkerPass", "Assets/custom/diversity/walker/Glitch.mat", true);
            volume.customPasses.Add(cameraFSPass);
            volume.customPasses.Add(glitchPass);
        }

        private GameObject CreateHudElement(string name)
        {
            GameObject element = new GameObject(name);
            element.transform.SetParent(transform, false);
            element.AddComponent<Animator>();
            element.SetActive(false);
            return element;
        }

        private static FullScreenCustomPass CreatePass(string name, string material, bool enabled)
        {
            return new FullScreenCustomPass
            {
                name = name,
                enabled = enabled,
                fullscreenPassMaterial = new Material(Content.MainAssets.LoadAsset<Material>(material))
            };
        }

        private void Update()
        {
            // Written every frame, so a value set elsewhere takes effect on the next Update and
            // stays until changed.
            cameraFSPass.fullscreenPassMaterial.SetFloat("_static", staticIntensity);
            glitchPass.fullscreenPassMaterial.SetFloat("_blindness", blindnessIntensity);
            glitchPass.fullscreenPassMaterial.SetFloat("_concussed", concussedIntensity);

            PlayerControllerB player = GameNetworkManager.Instance.localPlayerController;
            if (player && player.gameplayCamera)
            {
                // The camera's local position is replaced every frame by a random point within a
                // sphere of radius shakeIntensity. At 0 it is pinned to the origin, so any other
                // local offset on the camera is overwritten.
                player.gameplayCamera.transform.localPosition = Random.insideUnitSphere * shakeIntensity;
            }
        }

        /// <summary>
        /// The screen goes dark for a moment
        /// </summary>
        public IEnumerator Blink()
        {
            // Must be run with StartCoroutine. It sets _blink for 0.25 seconds and then forces it
            // back to 0, even if something else had set it meanwhile.
            glitchPass.fullscreenPassMaterial.SetFloat("_blink", 1f);
            yield return new WaitForSeconds(0.25f);
            glitchPass.fullscreenPassMaterial.SetFloat("_blink", 0f);
        }
    }
}
