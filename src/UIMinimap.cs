/*
 * Start is empty, so this component does no work at runtime.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMinimap : MonoBehaviour
{
    private Shader unlitShader;

    private void Start()
    {
        
    }

}
