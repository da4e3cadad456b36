// Stand-in for TextMesh Pro's TMP_TextUtilities (Unity package com.unity.textmeshpro). A plain
// stand-in, kept minimal: there is no text layout to hit-test, so FindIntersectingLink answers the
// link index that the example program has put under the pointer for that text with the extra
// method SetLinkUnderPointer (-1 clears it), else -1.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public static class TMP_TextUtilities
    {
        static readonly Dictionary<TMP_Text, int> linkUnderPointer = new Dictionary<TMP_Text, int>();

        public static void SetLinkUnderPointer(TMP_Text text, int linkIndex)
        {
            if (linkIndex < 0)
            {
                linkUnderPointer.Remove(text);
            }
            else
            {
                linkUnderPointer[text] = linkIndex;
            }
        }

        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            int index;
            return linkUnderPointer.TryGetValue(text, out index) ? index : -1;
        }
    }
}
