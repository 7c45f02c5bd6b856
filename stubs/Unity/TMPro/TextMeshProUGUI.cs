// Stand-in for TextMesh Pro's UI text: a UI Graphic holding its text. Nothing is drawn.
using UnityEngine.UI;

namespace TMPro
{
    public class TextMeshProUGUI : Graphic
    {
        public string text { get; set; }
        public bool richText { get; set; } = true;
    }
}
