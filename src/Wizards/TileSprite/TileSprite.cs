/*
 * Places and styles a sprite tile in the world from a TileSpriteConfig. Configure sets renderer
 * visibility, material and property block, picking the texture either by override sprite or by
 * index. ShowTile then positions, rotates, scales and labels the tile. HasInfo treats a tile as
 * having info only when both its title and its description are non-empty.
 */
using UnityEngine;
using Wizards.Controls;

namespace Wizards.TileSprite
{
    public static class TileInfoExtensions
    {
        /// <summary>
        /// Whether this tile has info and should be displayed
        /// </summary>
        public static bool HasInfo(this TileInfo _info) => 
            !string.IsNullOrEmpty(_info.infoTitle) && 
            !string.IsNullOrEmpty(_info.infoDescription);
    }

    public class TileSprite : TileSpriteBase
    {
        /// <summary>
        /// Follows spriteIndex, which Configure with a sprite override resets to 0, so in that case
        /// this returns the config's base sprite and not the override.
        /// </summary>
        public Sprite sprite => config.GetIndexedSprite(spriteIndex);

        public float height;
        public Material defaultMaterial;
        public Material hiddenMaterial;

        private Renderer[] renderers;
        
        private int spriteIndex;

        protected override void Awake()
        {
            base.Awake();
            // Renderers are gathered once here, and Configure only touches these.
            renderers = GetComponentsInChildren<Renderer>();

            spriteIndex = 0;
        }
        
        public void Configure(TileSpriteConfig _config, Sprite _spriteOverride = null, float _fadeIn = 1)
        {
            ConfigureInternal(_config);

            spriteIndex = 0;
            foreach (Renderer r in renderers)
            {
                r.SetPropertyBlock(_config.GetProperties(_spriteOverride, _fadeIn));
            }
        }

        public void Configure(TileSpriteConfig _config, int _spriteIndex, float _fadeIn = 1)
        {
            ConfigureInternal(_config);

            spriteIndex = _spriteIndex;
            foreach (Renderer r in renderers)
            {
                r.SetPropertyBlock(_config.GetIndexedSpriteProperties(spriteIndex, _fadeIn));
            }
        }

        void ConfigureInternal(TileSpriteConfig _config)
        {
            base.Configure(_config);

            foreach (Renderer r in renderers)
            {
                // Photo mode hides every tile renderer, as well as tiles configured as invisible.
                bool invisible = _config.invisible || Managers.UI.photoMode;

                r.enabled = !invisible;

                r.sharedMaterial = _config.UseHiddenShader ? hiddenMaterial : defaultMaterial;
            }
        }

        public void ShowTile(GridPosition _position, GridPosition _facingPosition, string _infoTitle = null, string _infoDescription = null, float _scale = 1f)
        {
            ShowTile(_position.AsVector3(), _facingPosition.AsVector3(), _infoTitle, _infoDescription, _scale);
        }
        
        public void ShowTile(Vector3 _position, Vector3 _facingPosition, string _infoTitle = null, string _infoDescription = null, float _scale = 1f)
        {
            transform.position = _position + new Vector3(0f, height, 0f);

            if (config.rotateTime > 0)
            {
                // Spinning takes priority over facing. Example: rotateTime 4 at Time.time 10 gives
                // 2 / 4 = 0.5, a yaw of 180 degrees.
                float proportionRotated = (Time.time % config.rotateTime) / config.rotateTime;
                transform.rotation = Quaternion.Euler(0, proportionRotated * 360, 0);
            }
            else if (_facingPosition != Dev.nullVector)
            {
                // The facing point is moved to the tile's own height so LookAt turns the tile only
                // about the vertical axis.
                _facingPosition.y = transform.position.y;
                transform.LookAt(_facingPosition);
            }
            else
            {
                transform.rotation = Quaternion.identity;
            }

            // Only x and z are scaled; the y scale stays 1.
            transform.localScale = new Vector3(_scale, 1, _scale);

            SetTitleDescription(_infoTitle, _infoDescription);
        }



    }
}
