// Stand-in for TextMeshPro (TMPro): a text component that keeps its font, material, text and layout; it renders nothing.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum FontStyles { Normal = 0, Bold = 1 }
    public enum TextAlignmentOptions { Center = 514 }

    public sealed class TMP_FontAsset : Object
    {
        public Material material { get; set; }
    }

    public sealed class TextMeshProUGUI : MaskableGraphic
    {
        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        public string text { get; set; }
        public float fontSize { get; set; }
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public bool enableAutoSizing { get; set; }
    }
}
