using UnityEngine;
using TMPro;

/// <summary>
/// A bar that floats over a target in the world, such as a health bar. The target is a Component
/// (a unit) and the parent stands in when there is none; the bar follows it on screen for the given
/// seconds and is then destroyed.
/// </summary>
public class FloatingEnergyBar : MonoBehaviour
{
    public EnergyBar bar;
    public TextMeshProUGUI tx;

    Transform target;
    Vector3 offset;
    float endTime;

    public void show(IDamageable target, Vector3 offset, float fill, Color color, float time, Vector2 size, string text, Transform parent)
    {
        Component c = target as Component;
        this.target = c ? c.transform : parent;
        this.offset = offset;
        endTime = Time.unscaledTime + time;
        bar.bar.color = color;
        bar.setCurrentFill(fill);
        RectTransform rt = bar.transform as RectTransform;
        if (rt) rt.sizeDelta = size;
        tx.text = text ?? string.Empty;
        place();
    }

    void place()
    {
        if (!target) return;
        Vector3 world = target.position + offset;
        Camera cam = Camera.main;
        if (cam)
        {
            Vector3 v = cam.WorldToViewportPoint(world);
            world = new Vector3(v.x * Screen.width, v.y * Screen.height, 0f);
        }
        transform.position = world;
    }

    void Update()
    {
        place();
        if (Time.unscaledTime >= endTime) Destroy(gameObject);
    }
}
