// Stand-in for TextMesh Pro's TMP_InputField (Unity package com.unity.textmeshpro): keeps its text and
// content type; ActivateInputField gives it the focus (one focused field at a time), which the
// example program reads through isFocused to know where typed text goes.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public enum ContentType
        {
            Standard,
            EmailAddress,
            Password
        }

        static TMP_InputField focused;

        public string text { get; set; } = string.Empty;

        public ContentType contentType { get; set; }

        public bool isFocused
        {
            get { return focused == this && IsActive(); }
        }

        public void ActivateInputField()
        {
            focused = this;
        }
    }
}
