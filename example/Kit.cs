using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example
{
    // Building blocks for scenes: UI objects, buttons, and the generic filling of inspector fields.
    public static class Kit
    {
        static int depth;

        public static GameObject UI(string name, Transform parent, params Type[] components)
        {
            Type[] types = new Type[components.Length + 1];
            types[0] = typeof(RectTransform);
            components.CopyTo(types, 1);
            GameObject go = new GameObject(name, types);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            return go;
        }

        public static T Add<T>(string name, Transform parent) where T : Component
        {
            return UI(name, parent, typeof(T)).GetComponent<T>();
        }

        public static TextMeshProUGUI Text(string name, Transform parent, string text)
        {
            TextMeshProUGUI t = Add<TextMeshProUGUI>(name, parent);
            t.text = text;
            return t;
        }

        // A window: a UI object with its CanvasGroup and the script.
        public static T Window<T>(string name, Transform parent = null) where T : MonoBehaviour
        {
            return UI(name, parent, typeof(CanvasGroup), typeof(T)).GetComponent<T>();
        }

        // A button whose label is its text: a click sends RunFunction(message) to target.
        public static UIButton Button(string name, Transform parent, GameObject target, string message, string label)
        {
            UIButton b = Add<UIButton>(name, parent);
            b.target = target;
            b.message = message;
            b.highlight = b.gameObject.AddComponent<Image>();
            b.tx = b.highlightTx = Text("label", b.transform, label);
            b.highlightColor = new Color(1f, 0.85f, 0.4f, 1f);
            b.clickedColor = new Color(0.4f, 0.8f, 1f, 1f);
            b.disabledColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
            return b;
        }

        public static T Asset<T>(string name) where T : Object, new()
        {
            return new T { name = name };
        }

        // Every null serialized field of script gets an object named after the field: a child (under
        // parent, else the script's object) with that component, a new asset, or an empty list.
        public static T Fill<T>(T script, Transform parent = null) where T : MonoBehaviour
        {
            parent = parent ?? script.transform;
            for (Type t = script.GetType(); t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField), false);
                    if (serialized && !f.IsDefined(typeof(NonSerializedAttribute), false) && f.GetValue(script) == null)
                    {
                        object made = Make(f.FieldType, f.Name, parent, script.gameObject);
                        if (made != null)
                        {
                            f.SetValue(script, made);
                        }
                    }
                }
            }
            return script;
        }

        static object Make(Type type, string name, Transform parent, GameObject owner)
        {
            if (type == typeof(GameObject))
            {
                return UI(name, parent);
            }
            if (type == typeof(Transform) || type == typeof(RectTransform))
            {
                return UI(name, parent).transform;
            }
            if (type == typeof(UIButton))
            {
                return Button(name, parent, owner, null, name);
            }
            if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
            {
                Component c = UI(name, parent, type).GetComponent(type);
                if (c is MonoBehaviour mb && depth < 3)
                {
                    depth++;
                    Fill(mb);
                    depth--;
                }
                return c;
            }
            if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
            {
                Object o = (Object)Activator.CreateInstance(type);
                o.name = name;
                return o;
            }
            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }
    }
}

namespace Example
{
    // The listener that a scene wires to an input field's "On Value Changed" and "On Submit" (the
    // TMP_InputField stand-in has no UnityEvent); the `type` command calls the first, `key Return` on the
    // focused field the second.
    public class InputListener : UnityEngine.MonoBehaviour
    {
        public System.Action onValueChanged;
        public System.Action onSubmit;
    }
}
