// Stand-in of the engine's TextMeshPro: only the members that src/Plugin.cs uses.
using UnityEngine;

namespace TMPro
{
    public enum TextAlignmentOptions { Left }

    public class TextMeshPro : Component
    {
        public string text = "";
        public float fontSize, fontSizeMin, fontSizeMax;
        public TextAlignmentOptions alignment;
    }
}
