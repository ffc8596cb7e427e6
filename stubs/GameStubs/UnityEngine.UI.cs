// Stand-in for the engine's UI module (UnityEngine.UI), which only the game ships: images and
// legacy text hold what the mod sets. Nothing is drawn; stubs/GameHost prints them.
using UnityEngine;

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class Text : Component
    {
        public string text = "";
        public int fontSize;
        public Color color = Color.white;
        public Font font;
        public TextAnchor alignment;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
        public bool raycastTarget = true;
    }
}
