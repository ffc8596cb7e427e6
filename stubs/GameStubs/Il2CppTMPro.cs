// Stand-in for the engine's text package (Il2CppTMPro), which only the game ships: labels hold
// what the mod sets. Nothing is drawn; stubs/GameHost prints the text.
using UnityEngine;

namespace Il2CppTMPro
{
    public class TMP_FontAsset : Object { }

    public enum TextAlignmentOptions { Left, Center }

    public enum TextOverflowModes { Overflow }

    public class TextMeshProUGUI : Component
    {
        public string text = "";
        public float fontSize;
        public Color color = Color.white;
        public TMP_FontAsset font;
        public TextAlignmentOptions alignment;
        public bool enableWordWrapping;
        public TextOverflowModes overflowMode;
        public bool raycastTarget = true;
    }
}
