// Stand-in for TextMeshPro's UI text component (TextMeshPro, not rebuilt).
namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text = "";
        public void SetText(string value) => text = value;
    }
}
