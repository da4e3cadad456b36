using UnityEngine;

public class ParticleFX : MonoBehaviour
{
    public void scaleTo(float _scale)
    {
        throw new System.NotImplementedException();
    }
}
