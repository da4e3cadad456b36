/*
 * Makes a timed random shake offset: Shake sets a shared countdown, and each frame Update writes a
 * new jittered ShakePosition until the countdown runs out, then resets it to zero.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    private static float _ShakeDuration;
    public float shakeAmount = 0.7f;
    public float decreaseFactor = 1.0f;
    private Vector3 originalPos;

    public static Vector3 ShakePosition;

    public static void Shake(float seconds = 0.6f)
    {
        _ShakeDuration = seconds;
    }

    // Update is called once per frame
    void Update()
    {
        if (_ShakeDuration > 0)
        {
            ShakePosition = Random.insideUnitSphere * shakeAmount;
            _ShakeDuration -= Time.deltaTime * decreaseFactor;
        }
        else
        {
            // The last decrement can leave the countdown below zero, so it is reset to exactly
            // zero.
            _ShakeDuration = 0f;
            ShakePosition = Vector3.zero;
        }

    }
}
