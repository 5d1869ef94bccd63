/*
 * Flips a UI element's local Z rotation by 180 degrees whenever its world Z angle lies strictly
 * between 90 and 270, so the element never sits upside down on screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class KeepTextUpright : MonoBehaviour
{
    RectTransform rectTra;

    void Start()
    {
        rectTra = GetComponent<RectTransform>();
    }

    void Update()
    {
        Dev.Log("labelRotate", rectTra.rotation.eulerAngles.z);
        if (rectTra.rotation.eulerAngles.z > 90 && rectTra.rotation.eulerAngles.z < 270)
        {
            // Example: local Z 200 gives (200 + 180) % 360 = 20; the modulo keeps the result in 0
            // to 360.
            float newZ = (rectTra.localRotation.eulerAngles.z + 180) % 360;
            Dev.Log("labelRotate", "current local", rectTra.localRotation.eulerAngles.z);
            Dev.Log("labelRotate", "newZ", newZ);
            rectTra.localRotation = Quaternion.Euler(0, 0, newZ);
            Dev.Log("labelRotate", "current local after", rectTra.localRotation.eulerAngles.z);
            Dev.Log("labelRotate", "Rotated, now at:", rectTra.rotation.eulerAngles.z);
        }
    }
}
