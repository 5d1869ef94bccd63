/*
 * Both Unity callbacks are empty, so attaching this component adds no behaviour of its own.
 */
using UnityEngine;

public class DontRemoveWhenReplacingArt : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
