// Stand-in for TextMeshPro: the text components store their text and the font settings set on
// them; preferred sizes are worked out from the length and the size; nothing is drawn.
using UnityEngine;
using UnityEngine.TextCore;
using UnityEngine.TextCore.LowLevel;

namespace TMPro
{
    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3 }
    public enum TextWrappingModes { NoWrap = 0, Normal = 1 }
    public enum AtlasPopulationMode { Static = 0, Dynamic = 1 }

    public abstract class TMP_Text : MonoBehaviour
    {
        private string m_text = "";

        public string text { get => m_text; set => m_text = value ?? ""; }
        public TMP_FontAsset? font { get; set; }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public bool enableWordWrapping
        {
            get => textWrappingMode != TextWrappingModes.NoWrap;
            set => textWrappingMode = value ? TextWrappingModes.Normal : TextWrappingModes.NoWrap;
        }
        public TextOverflowModes overflowMode { get; set; }
        public float lineSpacing { get; set; }
        public int maxVisibleCharacters { get; set; } = 99999;
        public RectTransform rectTransform => (RectTransform)transform;

        public void SetText(string sourceText) => m_text = sourceText ?? "";

        /// <summary>
        /// Width is the character count times half the font size, and height is the font size. For
        /// example, 10 characters at 20 points give 100 × 20. TextMeshPro measures the font's
        /// glyphs instead.
        /// </summary>
        public Vector2 GetPreferredValues(string text) => new Vector2(text.Length * fontSize * 0.5f, fontSize);

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
        }

        protected void OnEnable()
        {
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TMP_FontAsset : ScriptableObject
    {
        public FaceInfo faceInfo { get; set; }
        public Material material { get; } = new Material();

        public static TMP_FontAsset CreateFontAsset(Font font, int samplingPointSize, int atlasPadding, GlyphRenderMode renderMode,
            int atlasWidth, int atlasHeight, AtlasPopulationMode atlasPopulationMode, bool enableMultiAtlasSupport) =>
            new TMP_FontAsset { name = font.name, faceInfo = new FaceInfo { lineHeight = samplingPointSize * 1.2f } };
    }

    public static class ShaderUtilities
    {
        public static int ID_GlowColor = 1;
        public static int ID_GlowPower = 2;
    }
}
