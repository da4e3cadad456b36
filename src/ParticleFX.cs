using UnityEngine;

/// <summary>
/// A spawned effect: scaled to its size, gone after its lifetime.
/// </summary>
public class ParticleFX : MonoBehaviour
{
    public float lifetime = 2f;

    private float endTime = -1;

    public void scaleTo(float _scale)
    {
        transform.localScale = Vector3.one * _scale;
    }

    void Update()
    {
        if (endTime == -1)
        {
            endTime = Time.unscaledTime + lifetime;
        }
        else if (Time.unscaledTime > endTime)
        {
            Destroy(gameObject);
        }
    }
}
