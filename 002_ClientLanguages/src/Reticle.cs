using UnityEngine;

public class Reticle : MonoBehaviour
{
    public Vector3 position;

    public void animate(Vector3 _position, int _materialID, float _seconds)
    {
        throw new System.NotImplementedException();
    }

    public void destroy()
    {
        throw new System.NotImplementedException();
    }
}
