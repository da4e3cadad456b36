using UnityEngine;

/// <summary>
/// The ground marker of the local player's target: material 0 marks a move, 1 a grenade throw. It
/// follows position until destroyed, or for the given seconds when they are above zero.
/// </summary>
public class Reticle : MonoBehaviour
{
    public Vector3 position;
    public int materialID;

    private float destroyTime = -1;

    public void animate(Vector3 _position, int _materialID, float _seconds)
    {
        position = _position;
        materialID = _materialID;
        transform.position = _position;
        destroyTime = _seconds > 0 ? Time.unscaledTime + _seconds : -1;
    }

    void Update()
    {
        transform.position = position;
        if (destroyTime != -1 && Time.unscaledTime > destroyTime)
        {
            destroy();
        }
    }

    public void destroy()
    {
        Destroy(gameObject);
    }
}
