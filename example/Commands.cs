using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Example
{
    // The typed commands that act on the scene; run on the main thread (Terminal posts them).
    public static class Commands
    {
        static TMP_Text linkText;

        public static void Execute(string line)
        {
            string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            string name = words.Length > 1 ? words[1] : string.Empty;
            string rest = words.Length > 2 ? words[2] : string.Empty;
            switch (words[0])
            {
                case "click":
                    Deliver<IPointerClickHandler>(name, h => h.OnPointerClick(Pointer()));
                    break;
                case "enter":
                    Deliver<IPointerEnterHandler>(name, h => h.OnPointerEnter(Pointer()));
                    break;
                case "exit":
                    Deliver<IPointerExitHandler>(name, h => h.OnPointerExit(Pointer()));
                    break;
                case "type":
                    TMP_InputField field = Find<TMP_InputField>(name);
                    if (field != null)
                    {
                        field.text = rest;
                        field.ActivateInputField();
                        field.GetComponent<InputListener>()?.onValueChanged?.Invoke();
                    }
                    break;
                case "slide":
                    UnityEngine.UI.Slider slider = Find<UnityEngine.UI.Slider>(name);
                    if (slider != null && float.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float value))
                    {
                        slider.value = value;
                    }
                    break;
                case "key":
                    if (Enum.TryParse(name, true, out KeyCode key))
                    {
                        Press(key);
                    }
                    else
                    {
                        Console.WriteLine("error: no key " + name);
                    }
                    break;
                case "link":
                    TMP_Text text = Find<TMP_Text>(name);
                    if (text != null && int.TryParse(rest, out int index))
                    {
                        if (linkText)
                        {
                            TMP_TextUtilities.SetLinkUnderPointer(linkText, -1);
                        }
                        linkText = text;
                        TMP_TextUtilities.SetLinkUnderPointer(text, index);
                        Press(KeyCode.Mouse0);
                    }
                    break;
                case "screen":
                    ScreenText.Print();
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    Console.WriteLine("error: unknown command " + words[0] + " (click, type, slide, key, link, enter, exit, frames, wait, screen, quit)");
                    break;
            }
        }

        static PointerEventData Pointer()
        {
            return new PointerEventData(EventSystem.current);
        }

        // The key is down in the next frame and up in the one after.
        static void Press(KeyCode key)
        {
            Input.SetKey(key, true);
            Input.SetKey(key, false);
        }

        // The first visible object of that name with a T, or an error line. A CanvasGroup that does
        // not block raycasts (on it or above it), or the raised fade cover, stops the pointer.
        static T Find<T>(string name) where T : class
        {
            string problem = "error: no active object named " + name;
            foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
            {
                if (t.name != name)
                {
                    continue;
                }
                if (t.GetComponent<T>() == null)
                {
                    problem = "error: " + name + " has no " + typeof(T).Name;
                }
                else if (ScreenText.Visible(t.gameObject) && Reachable(t))
                {
                    return t.GetComponent<T>();
                }
                else
                {
                    problem = "error: " + name + " is hidden or covered now";
                }
            }
            Console.WriteLine(problem);
            return null;
        }

        static bool Reachable(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                CanvasGroup cg = t.GetComponent<CanvasGroup>();
                if (cg != null && !cg.blocksRaycasts)
                {
                    return false;
                }
            }
            CanvasGroup cover = UIFade.instance ? UIFade.instance.GetComponent<CanvasGroup>() : null;
            return cover == null || !cover.blocksRaycasts;
        }

        static void Deliver<T>(string name, Action<T> deliver) where T : class
        {
            T first = Find<T>(name);
            if (first != null)
            {
                foreach (T handler in ((Component)(object)first).GetComponents<T>())
                {
                    deliver(handler);
                }
            }
        }
    }
}
