// Stand-in for TextMesh Pro's TMP_Text and TextMeshProUGUI (Unity package com.unity.textmeshpro):
// the text is kept as given, rich-text tags included; no layout or rendering.
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
