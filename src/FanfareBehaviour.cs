/*
 * A floating score popup that rises at a fixed speed through its Rigidbody and shows "+value". It
 * faces the camera, hides along with the UI, and destroys itself above a fixed height.
 */
using UnityEngine;
using TMPro;

public class FanfareBehaviour : MonoBehaviour
{
    float speed = 4f;
    float cullHeight = 20f;

    public AudioClip sound;

    public TextMeshProUGUI textMesh;

    void Start()
    {
        gameObject.GetComponent<Rigidbody>().velocity = Vector3.up * speed;
    }

    public void SetValue(int _value)
    {
        textMesh.text = "+" + _value.ToString();
    }

    void Update()
    {
        textMesh.enabled = Managers.UI.on;
        transform.LookAt(Managers.Camera.camera.transform.position);
        if (transform.position.y > cullHeight)
        {
            Destroy(gameObject);
        }
    }
}
