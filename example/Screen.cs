using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    // "The screen": the text of the active, visible UI, one `name: text` line per text, input field,
    // slider and sprite image, in creation order.
    public static class ScreenText
    {
        static string last = string.Empty;

        // Visible: active, and no CanvasGroup on the object or above it at alpha 0. While the fade
        // cover (UIFade) is fully opaque nothing else is seen.
        public static bool Visible(GameObject go)
        {
            if (!go || !go.activeInHierarchy)
            {
                return false;
            }
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                CanvasGroup cg = t.GetComponent<CanvasGroup>();
                if (cg != null && cg.alpha <= 0f)
                {
                    return false;
                }
            }
            return !Covered();
        }

        static bool Covered()
        {
            return UIFade.instance && UIFade.instance.gameObject.activeInHierarchy && UIFade.instance.GetComponent<CanvasGroup>().alpha >= 1f;
        }

        public static List<string> Lines()
        {
            List<string> lines = new List<string>();
            if (Covered())
            {
                lines.Add("(faded out)");
                return lines;
            }
            foreach (Component c in UnityEngine.Object.FindObjectsOfType<Component>())
            {
                string text = Show(c);
                if (text != null && Visible(c.gameObject))
                {
                    lines.Add(Name(c.gameObject) + ": " + text.Replace("\n", "\n    "));
                }
            }
            return lines;
        }

        static string Show(Component c)
        {
            switch (c)
            {
                case TMP_Text t:
                    return t.enabled && !string.IsNullOrEmpty(t.text) ? Plain(t.text) : null;
                case TMP_InputField f:
                    return "[" + (f.contentType == TMP_InputField.ContentType.Password ? new string('*', f.text.Length) : f.text) + "]";
                case Slider s:
                    return s.value.ToString("0.##");
                case Image i:
                    return i.enabled && i.sprite != null ? "[" + i.sprite.name + "]" + (i.fillAmount < 1f ? " " + Mathf.RoundToInt(i.fillAmount * 100f) + "%" : string.Empty) : null;
            }
            return null;
        }

        // Links become {index text}; other rich-text tags are left out.
        static string Plain(string text)
        {
            int index = 0;
            text = Regex.Replace(text, "<link[^>]*>(.*?)</link>", m => "{" + index++ + " " + m.Groups[1].Value + "}");
            return Regex.Replace(text, "<[^<>]*>", string.Empty);
        }

        // A text inside a clickable object (a button's label) goes by that object's name.
        static string Name(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                if (t.GetComponent<IPointerClickHandler>() != null)
                {
                    return t.name;
                }
            }
            return go.name;
        }

        public static void Print()
        {
            last = string.Join("\n", Lines());
            Console.WriteLine("--- screen (" + Time.unscaledTime.ToString("0.0") + " s) ---\n" + last);
        }

        public static void PrintIfChanged()
        {
            if (string.Join("\n", Lines()) != last)
            {
                Print();
            }
        }
    }
}
