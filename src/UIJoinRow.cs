/*
 * Empty behaviour: Start and Update have no body.
 */
using UnityEngine;

public class UIJoinRow : MonoBehaviour
{
    private void Start()
    {
        
    }

    private void Update()
    {
        
    }

}
