using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Shared helpers, mostly extension methods on Unity and system types.
/// </summary>
public static class Extensions
{
    /// <summary>
    /// Input is released or blocked together with the enabled state; alpha changes only when given.
    /// </summary>
    public static void setEnabled(this CanvasGroup cg, bool enabled, float? alpha = null)
    {
        cg.interactable = enabled;
        cg.blocksRaycasts = enabled;
        if (alpha.HasValue)
        {
            cg.alpha = alpha.Value;
        }
    }

    /// <summary>
    /// SetParent keeps the world transform, so local scale and position are reset to fit the new
    /// parent.
    /// </summary>
    public static void setParent(this Transform t, Transform parent)
    {
        t.SetParent(parent);
        t.localScale = Vector3.one;
        t.localPosition = Vector3.zero;
    }

    public static bool IsApprox(this float a, float b, float tolerance)
    {
        return Mathf.Abs(a - b) <= tolerance;
    }

    public static bool IsApprox(this Vector3 a, Vector3 b, float tolerance)
    {
        return Vector3.Distance(a, b) <= tolerance;
    }

    /// <summary>
    /// Every channel, alpha included, must lie within tolerance.
    /// </summary>
    public static bool isApprox(this Color a, Color b, float tolerance)
    {
        return Mathf.Abs(a.r - b.r) <= tolerance &&
               Mathf.Abs(a.g - b.g) <= tolerance &&
               Mathf.Abs(a.b - b.b) <= tolerance &&
               Mathf.Abs(a.a - b.a) <= tolerance;
    }

    /// <summary>
    /// The tolerance is an angle in degrees.
    /// </summary>
    public static bool isApprox(this Quaternion a, Quaternion b, float tolerance)
    {
        return Quaternion.Angle(a, b) <= tolerance;
    }

    public static bool isNear(this Vector3 a, Vector3 b, float range)
    {
        return Vector3.Distance(a, b) <= range;
    }

    /// <summary>
    /// Maps value linearly from [fromMin, fromMax] onto [toMin, toMax]. Values outside the range
    /// are extrapolated, so callers clamp first.
    /// </summary>
    public static float ScaleRange(this float value, float fromMin, float fromMax, float toMin, float toMax)
    {
        return toMin + (value - fromMin) * (toMax - toMin) / (fromMax - fromMin);
    }

    public static float ScaleRange(this int value, float fromMin, float fromMax, float toMin, float toMax)
    {
        return ScaleRange((float)value, fromMin, fromMax, toMin, toMax);
    }

    public static Vector3 OnlyXZ(this Vector3 v, float y = 0)
    {
        return new Vector3(v.x, y, v.z);
    }

    /// <summary>
    /// "x,y,z" with at most the given number of decimals, read back by parseLittleVector3. It holds
    /// none of the protocol separators (':', '^', '|', '~', ';').
    /// </summary>
    public static string toLittleString(this Vector3 v, int decimals = 2)
    {
        string format = decimals > 0 ? "0." + new string('#', decimals) : "0";
        return v.x.ToString(format, CultureInfo.InvariantCulture) + "," +
               v.y.ToString(format, CultureInfo.InvariantCulture) + "," +
               v.z.ToString(format, CultureInfo.InvariantCulture);
    }

    public static Vector3 parseLittleVector3(this string s)
    {
        string[] parts = s.Split(',');
        return new Vector3(
            float.Parse(parts[0], CultureInfo.InvariantCulture),
            float.Parse(parts[1], CultureInfo.InvariantCulture),
            float.Parse(parts[2], CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// "RRGGBB" in hex, for TextMeshPro colour tags such as &lt;#RRGGBB&gt;.
    /// </summary>
    public static string ToRGB(this Color c)
    {
        return toByte(c.r).ToString("X2") + toByte(c.g).ToString("X2") + toByte(c.b).ToString("X2");
    }

    private static int toByte(float channel)
    {
        return Mathf.RoundToInt(Mathf.Clamp(channel, 0f, 1f) * 255f);
    }

    public static int parseInt(this bool b)
    {
        return b ? 1 : 0;
    }

    public static WaitForSeconds WaitFor(this float seconds)
    {
        return new WaitForSeconds(seconds);
    }

    public static Vector3 Random(this Bounds b)
    {
        return new Vector3(
            UnityEngine.Random.Range(b.min.x, b.max.x),
            UnityEngine.Random.Range(b.min.y, b.max.y),
            UnityEngine.Random.Range(b.min.z, b.max.z));
    }

    public static bool ContainsXZ(this Bounds b, Vector3 p)
    {
        return p.x >= b.min.x && p.x <= b.max.x && p.z >= b.min.z && p.z <= b.max.z;
    }

    /// <summary>
    /// Writes value over the first free (-1) entry and returns its index, or -1 when none is free.
    /// </summary>
    public static int replaceNextFree(this List<int> list, int value)
    {
        int index = list.IndexOf(-1);
        if (index != -1)
        {
            list[index] = value;
        }
        return index;
    }

    public static void SetLayerRecursively(GameObject go, int layer)
    {
        go.layer = layer;
        foreach (Transform child in go.transform)
        {
            SetLayerRecursively(child.gameObject, layer);
        }
    }

    public static string Truncate(this string s, int maxLength)
    {
        if (string.IsNullOrEmpty(s) || s.Length <= maxLength)
        {
            return s;
        }
        return s.Substring(0, maxLength);
    }

    public static bool Contains(this LayerMask mask, int layer)
    {
        return (mask.value & (1 << layer)) != 0;
    }
}
