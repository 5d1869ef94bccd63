/*
 * Quits the application when Escape is pressed on the current keyboard, using the Input System. It
 * does nothing when no keyboard is present.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class EscToQuit : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        if (Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
            Application.Quit();
    }
}
