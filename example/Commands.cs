/*
 * Turns one typed line into simulated UI and input events. The first word picks the action, the
 * second names a scene object, and the rest of the line stays whole as a third word. Objects are
 * looked up by name through Find, which accepts only visible objects not blocked by a CanvasGroup
 * or the fade cover, and prints why a lookup failed. Pointer events go straight to the handler
 * interfaces on the found object, while keys and mouse buttons go through Input.SetKey so the
 * game's own polling sees them. linkText remembers the last text given a link, so that the next
 * `link` can clear it.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Example
{
    // The typed commands that act on the scene; run on the main thread (Terminal posts them).
    public static class Commands
    {
        /// <summary>
        /// The text whose link under the pointer was set last. It is reset to -1 before another
        /// text gets a link, so at most one text has a link under the pointer.
        /// </summary>
        static TMP_Text linkText;

        public static void Execute(string line)
        {
            // Splits into at most three words, so rest keeps its inner spaces. For example, `type
            // chatInput hello there` gives name "chatInput" and rest "hello there".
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
                        // The text is set and the field focused, then the InputListener's
                        // onValueChanged is called directly, so code wired to value changes runs
                        // as if the user had typed.
                        field.text = rest;
                        field.ActivateInputField();
                        field.GetComponent<InputListener>()?.onValueChanged?.Invoke();
                    }
                    break;
                case "slide":
                    UnityEngine.UI.Slider slider = Find<UnityEngine.UI.Slider>(name);
                    // Parsed with the invariant culture, so the decimal point is '.'. If the value
                    // is not a number, the slider is left unchanged and no message is printed.
                    if (slider != null && float.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float value))
                    {
                        slider.value = value;
                    }
                    break;
                case "key":
                    if (Enum.TryParse(name, true, out KeyCode key))
                    {
                        Press(key);
                        // For Return, the focused field's submit listener is also invoked at once,
                        // within this command.
                        if (key == KeyCode.Return)
                        {
                            Submit();
                        }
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
                        // The previous text's link is cleared first. Then the chosen link index is
                        // set on this text and the left mouse button is pressed.
                        if (linkText)
                        {
                            TMP_TextUtilities.SetLinkUnderPointer(linkText, -1);
                        }
                        linkText = text;
                        TMP_TextUtilities.SetLinkUnderPointer(text, index);
                        Press(KeyCode.Mouse0);
                    }
                    break;
                case "clickat":
                    ClickAt(name, rest);
                    break;
                case "units":
                    foreach (UnitHuman u in UnityEngine.Object.FindObjectsOfType<UnitHuman>())
                    {
                        // Units whose CUID is still -1 are skipped. Each line gives x and z with
                        // one decimal, then the unit's state.
                        if (u.CUID != -1)
                        {
                            Vector3 p = u.position;
                            Console.WriteLine("unit " + u.CUID + (u.isLocalPlayer ? " (you)" : u is UnitPlayer ? " (player)" : "") + " at " + p.x.ToString("0.0") + " " + p.z.ToString("0.0") + " " + u.state);
                        }
                    }
                    foreach (ItemIcon i in GameController.ItemsByUID.Values)
                    {
                        // Entries whose icon has been destroyed test false through Unity's bool
                        // conversion and are skipped.
                        if (i)
                        {
                            Vector3 p = i.transform.position;
                            Console.WriteLine("item " + i.UID + " " + i.name + " at " + p.x.ToString("0.0") + " " + p.z.ToString("0.0"));
                        }
                    }
                    break;
                case "drag":
                    Drag(name, rest);
                    break;
                case "screen":
                    ScreenText.Print();
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    Console.WriteLine("error: unknown command " + words[0] + " (click, clickat, units, drag, type, slide, key, link, enter, exit, frames, wait, screen, quit)");
                    break;
            }
        }

        static PointerEventData Pointer()
        {
            return new PointerEventData(EventSystem.current);
        }

        // Return on the focused input field runs what the scene wires to its submit.
        static void Submit()
        {
            foreach (TMP_InputField field in UnityEngine.Object.FindObjectsOfType<TMP_InputField>())
            {
                if (field.isFocused)
                {
                    field.GetComponent<InputListener>()?.onSubmit?.Invoke();
                }
            }
        }

        // `clickat X Z [right|grenade]`: the mouse moves to where the level's ground point (X, 0, Z) is on the
        // screen and clicks there: the left button (fire at a unit there, else turn), the right one (walk there),
        // or the left one while G is held (throw a grenade there).
        static void ClickAt(string x, string rest)
        {
            // X arrives as the command's second word and Z as the first word of rest. Any third
            // word other than `right` or `grenade` means the left button.
            string[] more = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            System.Globalization.CultureInfo c = System.Globalization.CultureInfo.InvariantCulture;
            if (more.Length == 0 || !float.TryParse(x, System.Globalization.NumberStyles.Float, c, out float wx)
                || !float.TryParse(more[0], System.Globalization.NumberStyles.Float, c, out float wz) || Camera.main == null)
            {
                Console.WriteLine("error: clickat X Z [right|grenade]");
                return;
            }
            Vector3 v = Camera.main.WorldToViewportPoint(new Vector3(wx, 0f, wz));
            // Viewport coordinates run from 0 to 1, so they are scaled by the screen size. On an
            // 800×600 screen, viewport (0.5, 0.25) puts the mouse at (400, 150).
            Input.mousePosition = new Vector3(v.x * Screen.width, v.y * Screen.height, 0f);
            string how = more.Length > 1 ? more[1] : "left";
            if (how == "grenade")
            {
                Press(KeyCode.G);
            }
            Press(how == "right" ? KeyCode.Mouse1 : KeyCode.Mouse0);
        }

        // `drag SLOT TARGET`: drags the icon in SLOT (an inventory or quick-bar slot) onto the slot TARGET, or
        // with TARGET `ground` off the UI (the item is dropped where the mouse points in the level).
        static void Drag(string from, string to)
        {
            UISlot slot = Find<UISlot>(from);
            if (slot == null || !slot.icon)
            {
                Console.WriteLine(slot == null ? "error: drag SLOT TARGET|ground" : "error: " + from + " holds no icon");
                return;
            }
            UIIcon icon = slot.icon;
            // `ground` has no drop target. Any other TARGET must be found, or the drag is
            // abandoned before the icon is touched, since Find has already printed why.
            IDropHandler target = to == "ground" ? null : Find<IDropHandler>(to);
            if (to != "ground" && target == null)
            {
                return;
            }
            PointerEventData pointer = Pointer();
            // The steps follow a real drag: begin, drop on the target, end. pointerOverGameObject
            // is true during OnEndDrag only when a target took the drop, so a ground drag looks to
            // the icon like a release off the UI. It is reset to false afterwards.
            icon.OnBeginDrag(pointer);
            target?.OnDrop(pointer);
            EventSystem.current.pointerOverGameObject = target != null;
            icon.OnEndDrag(pointer);
            EventSystem.current.pointerOverGameObject = false;
        }

        // The key is down in the next frame and up in the one after.
        static void Press(KeyCode key)
        {
            Input.SetKey(key, true);
            Input.SetKey(key, false);
        }

        // The first visible object of that name with a T (NAME#N: the Nth), or an error line. A CanvasGroup that
        // does not block raycasts (on it or above it), or the raised fade cover, stops the pointer.
        static T Find<T>(string name) where T : class
        {
            int skip = 0;
            int mark = name.LastIndexOf('#');
            // NAME#N picks the Nth match counting from 1. For example, `inventorySlot3#2` sets
            // skip to 1, so the first matching object is passed over. A '#' at index 0 or a
            // non-number after it leaves the name as it is.
            if (mark > 0 && int.TryParse(name.Substring(mark + 1), out int nth))
            {
                skip = nth - 1;
                name = name.Substring(0, mark);
            }
            // Each object of that name that fails overwrites this message, so it describes the
            // last one seen. With no object of that name, this first message is printed.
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
                    // Only objects that have T and are visible and reachable count toward skip.
                    if (skip-- > 0)
                    {
                        continue;
                    }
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
            // Walks from t itself up to the root. A CanvasGroup with blocksRaycasts off on any of
            // them, including t's own, makes t unreachable.
            for (; t != null; t = t.parent)
            {
                CanvasGroup cg = t.GetComponent<CanvasGroup>();
                if (cg != null && !cg.blocksRaycasts)
                {
                    return false;
                }
            }
            // The raised fade cover blocks everything while its CanvasGroup blocks raycasts.
            // Without a UIFade instance, nothing covers.
            CanvasGroup cover = UIFade.instance ? UIFade.instance.GetComponent<CanvasGroup>() : null;
            return cover == null || !cover.blocksRaycasts;
        }

        static void Deliver<T>(string name, Action<T> deliver) where T : class
        {
            T first = Find<T>(name);
            if (first != null)
            {
                // Every component of type T on the found object receives the event, not only the
                // first one Find returned.
                foreach (T handler in ((Component)(object)first).GetComponents<T>())
                {
                    deliver(handler);
                }
            }
        }
    }
}
