using UnityEngine;
using TMPro;

/// <summary>
/// Text that floats over a target in the world. The target is a Component (a Transform is one) or a
/// Vector3, and the parent stands in when there is none. The text follows the target plus offset on
/// screen, rises and fades, and is then destroyed.
/// </summary>
public class TextScrolling : MonoBehaviour
{
    public TextMeshProUGUI tx;
    public float lifeTime = 1.5f;
    public float riseSpeed = 40f;

    object target;
    Vector3 offset;
    Color color;
    float startTime;
    Vector3 lastWorld;

    public void setText(object target, Vector3 offset, string text, float scale, Color color, Transform parent)
    {
        this.target = target ?? parent;
        this.offset = offset;
        this.color = color;
        startTime = Time.unscaledTime;
        if (!tx) tx = GetComponentInChildren<TextMeshProUGUI>();
        tx.text = text;
        tx.color = color;
        transform.localScale = Vector3.one * scale;
        place(0f);
    }

    Vector3 worldPosition()
    {
        if (target is Vector3) lastWorld = (Vector3)target;
        Component c = target as Component;
        if (c) lastWorld = c.transform.position;
        return lastWorld;
    }

    void place(float age)
    {
        Vector3 world = worldPosition() + offset;
        Camera cam = Camera.main;
        Vector3 screen = world;
        if (cam)
        {
            Vector3 v = cam.WorldToViewportPoint(world);
            screen = new Vector3(v.x * Screen.width, v.y * Screen.height, 0f);
        }
        transform.position = screen + Vector3.up * riseSpeed * age;
    }

    void Update()
    {
        float age = Time.unscaledTime - startTime;
        place(age);
        Color c = color;
        c.a = color.a * (1f - Mathf.Clamp01(age / lifeTime));
        tx.color = c;
        if (age >= lifeTime) Destroy(gameObject);
    }
}
