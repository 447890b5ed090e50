/*
 * Makes a flashlight flicker near the Bracken. While other code sets haunted, Update draws
 * currentIntensity at random each frame, up to the bulb's starting intensity. When haunting stops,
 * it restores that intensity. Flicker is a coroutine that toggles the bulb on and off briefly.
 */
using System.Collections;
using UnityEngine;

namespace Diversity.Items
{
    /// <summary>
    /// Added to every <see cref="FlashlightItem"/>: near the Bracken its bulb flickers under its own intensity
    /// </summary>
    public class FlashlightRevamp : MonoBehaviour
    {
        public bool haunted = false;
        public float currentIntensity;

        private FlashlightItem flashlight;
        private float bulbIntensity;
        private bool wasHaunted = false;

        private void Start()
        {
            flashlight = gameObject.GetComponent<FlashlightItem>();
            // The starting intensity is both the ceiling of the random draw and the value restored
            // afterwards.
            bulbIntensity = flashlight.flashlightBulb.intensity;
            currentIntensity = bulbIntensity;
        }

        private void Update()
        {
            if (haunted)
            {
                currentIntensity = Random.Range(0f, bulbIntensity);
            }
            else if (wasHaunted)
            {
                currentIntensity = bulbIntensity;
                flashlight.flashlightBulb.intensity = bulbIntensity;
            }
            // The restore runs only on the frame haunted turns false, so later changes to the bulb
            // are left alone.
            wasHaunted = haunted;
        }

        /// <summary>
        /// The bulb flickers for a moment
        /// </summary>
        public IEnumerator Flicker()
        {
            Light bulb = flashlight.flashlightBulb;
            bool on = bulb.enabled;
            for (int i = 0; i < 6; i++)
            {
                bulb.enabled = !bulb.enabled;
                yield return new WaitForSeconds(Random.Range(0.05f, 0.2f));
            }
            // Restoring the saved state undoes any toggle made by other code during the waits.
            bulb.enabled = on;
        }
    }
}
