// Stand-in for the text package's UI text (TMP_Text, TextMeshProUGUI): keeps its string.
using System;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [UnityEngine.SerializeField] string m_text = "";

        public virtual string text { get { return m_text; } set { m_text = value; } }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
