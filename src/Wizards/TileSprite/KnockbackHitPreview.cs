/*
 * Places a pooled damage number at a world point facing a target point; each LateUpdate then turns
 * its rotating child so the text points back toward the camera, within maxAngle of it.
 */
using UnityEngine;

using TMPro;

namespace Wizards.TileSprite
{
    public class KnockbackHitPreview : MonoBehaviour, PoolableObject
    {
        public float maxAngle;
        public Transform rotationRoot;
        public TextMeshProUGUI text;

        public PoolableObject createdFrom { get; set; }
        GameObject PoolableObject.gameObject { get => gameObject; }

        public void Place(Vector3 _position, Vector3 _facing, int _damage)
        {
            transform.position = _position;
            transform.LookAt(_facing);
            // Clears any flip or clamp left on the child from earlier frames, since LateUpdate
            // builds on its current rotation.
            rotationRoot.localRotation = Quaternion.identity;
            text.text = _damage.ToString();
        }

        void LateUpdate()
        {
            // Check for flip
            if(Vector3.Dot(rotationRoot.forward, Managers.Camera.ForwardFlat) > 0)
                rotationRoot.Rotate(0, 180, 0);

            // Clamp max angle
            Vector3 toCamera = (Managers.Camera.Position - rotationRoot.transform.position).normalized;
            float angle = Vector3.Angle(rotationRoot.forward, toCamera);
            if(angle <= maxAngle) return;

            Quaternion wanted = Quaternion.LookRotation(toCamera);
            // Turns only by the excess, so the angle ends exactly at maxAngle: with maxAngle 30
            // and angle 50 it rotates 20 degrees toward the camera.
            rotationRoot.rotation = Quaternion.RotateTowards(rotationRoot.rotation, wanted, angle - maxAngle);
        }

        public void DisableObject() => gameObject.SetActive(false);
        public void EnableObject() => gameObject.SetActive(true);
    }
}
