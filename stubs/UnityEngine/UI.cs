// Stand-in for Unity's uGUI Text: it stores what is set on it; nothing is drawn.
namespace UnityEngine
{
    public enum HorizontalWrapMode { Wrap, Overflow }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        private string m_text = "";

        public string text { get => m_text; set => m_text = value ?? ""; }
        public Font? font { get; set; }
        public int fontSize { get; set; } = 14;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
        public HorizontalWrapMode horizontalOverflow { get; set; } = HorizontalWrapMode.Wrap;

        protected void OnEnable()
        {
        }
    }
}
