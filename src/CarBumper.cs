/*
 * Bumper trigger whose isEnabled flag CarController switches by travel direction.
 */
using UnityEngine;

public class CarBumper : MonoBehaviour
{
    public bool isEnabled;

    private void OnTriggerEnter(Collider col)
    {
        if (!this.isEnabled)
            return;
    }
}
