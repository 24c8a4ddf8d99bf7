// Stand-in for TextMesh Pro (TMPro.TMP_Text, TextMeshProUGUI): text components that hold their text;
// nothing renders. TMP_Text is abstract as in TMPro; TextMeshProUGUI is the UI component a scene holds.
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [UnityEngine.SerializeField] protected string m_text = "";

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? ""; }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
