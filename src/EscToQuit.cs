using UnityEngine;
using UnityEngine.InputSystem;

public class EscToQuit : MonoBehaviour
{
    void Start()
    {
        
    }

    /// <summary>
    /// Keyboard.current is null when no keyboard is present.
    /// </summary>
    void Update()
    {
        // Application.Quit has no effect in the editor.
        if (Keyboard.current.escapeKey.wasPressedThisFrame)
            Application.Quit();
    }
}
