// Stand-ins for HDRP's custom passes (UnityEngine.Rendering.HighDefinition) and TextMeshPro (TMPro):
// plain, state only; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Rendering.HighDefinition
{
    public class CustomPass
    {
        public string name;
        public bool enabled = true;
    }

    public class FullScreenCustomPass : CustomPass
    {
        public Material fullscreenPassMaterial;
    }

    public class CustomPassVolume : MonoBehaviour
    {
        public bool isGlobal;
        public List<CustomPass> customPasses = new List<CustomPass>();
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions { Center }
    public enum TextOverflowModes { Overflow }
    public class TMP_FontAsset : Object { }

    /// <summary>
    /// TextMeshPro derives this from MonoBehaviour through UI graphic classes; here it is a bare
    /// Behaviour.
    /// </summary>
    public class TextMeshProUGUI : Behaviour
    {
        public TMP_FontAsset font;
        public float fontSize;
        public TextAlignmentOptions alignment;
        public TextOverflowModes overflowMode;
        public string text;
        public Color color;
    }
}
