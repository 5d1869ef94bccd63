/*
 * Draws a number as text above a tile, optionally with a sprite renderer, for the count displays
 * placed by TileSpriteManager. Configure sets visibility, color, fade and material from a
 * TileSpriteConfig. ShowTile positions, orients and fills the text, and LateUpdate flips the text
 * toward the camera every frame.
 */
using UnityEngine;
using TMPro;

namespace Wizards.TileSprite
{
    public class TileText : TileSpriteBase
    {
        /// <summary>
        /// Vertical lift added to the placement position in ShowTile.
        /// </summary>
        public float height;

        [Header("Sprite Configuration")]
        public Renderer spriteRenderer;
        public Transform rotationBase;
        public Material defaultMaterial;
        public Material hiddenMaterial;

        TextMeshPro textMesh;

        protected override void Awake()
        {
            base.Awake();

            // Requires a TextMeshPro in the children; when no rotationBase is assigned, the text's
            // own transform is the one flipped.
            textMesh = GetComponentInChildren<TextMeshPro>();
            if(rotationBase == null)
            {
                rotationBase = textMesh.transform;
            }
        }

        void LateUpdate()
        {
            // A negative dot product means the camera looks against the marker's forward; then
            // rotationBase turns half a turn about Y, otherwise it is reset.
            bool isFacingCamera = Vector3.Dot(Camera.main.transform.forward, transform.forward) < 0.0f;
            rotationBase.localRotation = isFacingCamera ? Quaternion.Euler(0.0f, 180.0f, 0.0f) : Quaternion.identity;
        }

        public void Configure(TileSpriteConfig _config, float _fadeIn = 1.0f)
        {
            base.Configure(_config);

            // Photo mode hides text and sprite just as an invisible config does.
            bool isInvisible = _config.invisible || Managers.UI.photoMode;
            textMesh.enabled = !isInvisible;
            Color color = _config.color;
            // Only alpha is scaled: an alpha of 0.8 with _fadeIn 0.5 gives 0.4.
            color.a = color.a * _fadeIn;
            textMesh.color = color;
            if(spriteRenderer != null)
            {
                spriteRenderer.enabled = !isInvisible;
                spriteRenderer.sharedMaterial = _config.UseHiddenShader ? hiddenMaterial : defaultMaterial;
                spriteRenderer.SetPropertyBlock(_config.GetProperties());
            }
        }

        public void ShowTile(GridPosition _position, GridPosition _facingPosition, string _text, string _infoTitle = null, string _infoDescription = null)
        {
            ShowTile(_position.AsVector3(), _facingPosition.AsVector3(), _text, _infoTitle, _infoDescription);
        }

        public void ShowTile(Vector3 _position, Vector3 _facingPosition, string _text, string _infoTitle = null, string _infoDescription = null)
        {
            transform.position = _position + new Vector3(0f, height, 0f);

            if(config.rotateTime > 0f)
            {
                // Spin follows global time, so markers with the same rotateTime share one angle:
                // with rotateTime 4 and Time.time 5 the angle is 90 degrees.
                float rotation = ((Time.time % config.rotateTime) / config.rotateTime) * 360f;
                transform.rotation = Quaternion.Euler(0f, rotation, 0f);
            }
            else if(_facingPosition != Dev.nullVector)
            {
                // Flattening the target to the marker's height makes LookAt turn only about Y.
                _facingPosition.y = transform.position.y;
                transform.LookAt(_facingPosition);
            }
            else
            {
                transform.rotation = Quaternion.identity;
            }

            
            textMesh.text = _text;

            SetTitleDescription(_infoTitle, _infoDescription);
        }
    }
}
