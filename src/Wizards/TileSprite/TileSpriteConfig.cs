/*
 * Asset describing how a tile sprite looks and behaves: base and extra sprites, tint, pulse,
 * visibility and navigation flags. It lazily builds and caches MaterialPropertyBlocks, one for the
 * base sprite and one per override sprite, with texture and _HiddenAlpha written only when a block
 * is created. Each GetProperties call rewrites the cached block's _Color from the current time and
 * fade, so all callers share and update the same block.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Wizards.TileSprite
{
    [CreateAssetMenu]
    public class TileSpriteConfig : ScriptableObject
    {
        public TileSpriteType type;
        public Sprite sprite;
        public Sprite[] extraSprites;

        [ColorUsage(true, true)]
        public Color color;

        [Tooltip("Scale sprite while fading in")]
        public float fadeScale = 1f;

        [ColorUsage(true, true)]
        public Color pulseColor = Color.white;
        /// <summary>
        /// Zero or below, including the default of -1, turns the colour pulse off.
        /// </summary>
        public float pulseTime = -1;

        [Tooltip("Used to set dangerous or trigger info panel without being visible")]
        public bool invisible;
        [Tooltip("Appears over a wall instead of on the ground")]
        public bool vertical;
        [Range(0,1)]
        public float hiddenAlpha;

        [Header("Animation")]
        [Tooltip("Time to rotate a full cirlce, 0 = don't rotate")]
        public float rotateTime;

        [Header("Info Panel (optional)")]
        public string infoTitle;
        [TextArea]
        public string infoDescription;

        [Header("Text+Sprite (optional)")]
        public bool textAndSprite;

        [Header("Navigation")]
        public bool dangerousToMoveThrough;
        public bool onlyDangerousForEnemies;

        private MaterialPropertyBlock properties;
        private Dictionary<Sprite, MaterialPropertyBlock> overrideProperties;

        /// <summary>
        /// The hidden material is chosen only for a visible tile whose hiddenAlpha is above 0.
        /// </summary>
        public bool UseHiddenShader => !invisible && hiddenAlpha > 0f;

        /// <summary>
        /// Index 0 maps to sprite, and indices 1 to extraSprites.Length map to extraSprites[index -
        /// 1]. Out-of-range indices log an error and fall back to sprite, and a null extraSprites
        /// logs an error even for index 0.
        /// </summary>
        public Sprite GetIndexedSprite(int _spriteIndex)
        {
            if (extraSprites == null)
            {
                Dev.LogError("TileSprite", name, ": Cannot get indexed sprite, no extra sprites set");
                return sprite;
            }

            if (_spriteIndex < 0 || _spriteIndex > extraSprites.Length)
            {
                Dev.LogError("TileSprite", name, ": Invalid sprite index:", _spriteIndex);
                return sprite;
            }

            if (_spriteIndex == 0)
                return sprite;

            return extraSprites[_spriteIndex - 1];
        }

        public MaterialPropertyBlock GetIndexedSpriteProperties(int _spriteIndex, float _fadeIn = 1)
        {
            // Index 0 passes no override, so it uses the base block without going through
            // GetIndexedSprite.
            return GetProperties(_spriteIndex == 0 ? null : GetIndexedSprite(_spriteIndex), _fadeIn);
        }

        public MaterialPropertyBlock GetProperties(Sprite _spriteOverride = null, float _fadeIn = 1, Color? _colorOverride = null)
        {
            MaterialPropertyBlock prop;

            if (_spriteOverride != null)
            {
                prop = GetOverrideProperties(_spriteOverride);
            }
            else
            {
                if (properties == null)
                {
                    properties = new MaterialPropertyBlock();
                    // Texture and hidden alpha are written only when the block is first built, so
                    // later edits to hiddenAlpha or sprite do not reach it.
                    properties.SetFloat("_HiddenAlpha", hiddenAlpha);
                    properties.SetTexture("_MainTex", sprite.texture);
                }

                prop = properties;
            }

            SetColor(prop, Mathf.Clamp01(_fadeIn));

            return prop; 
        }

        MaterialPropertyBlock GetOverrideProperties(Sprite _spriteOverride)
        {
            if (overrideProperties == null)
            {
                overrideProperties = new Dictionary<Sprite, MaterialPropertyBlock>();
            }

            // Each distinct override sprite gets its own cached block, keyed by that sprite.
            if (!overrideProperties.ContainsKey(_spriteOverride))
            {
                MaterialPropertyBlock newProp = new MaterialPropertyBlock();
                newProp.SetFloat("_HiddenAlpha", hiddenAlpha);
                newProp.SetTexture("_MainTex", _spriteOverride.texture);

                overrideProperties.Add(_spriteOverride, newProp);
            }

            return overrideProperties[_spriteOverride];
        }

        void SetColor(MaterialPropertyBlock _prop, float _fadeIn)
        {

            Color outColor = color;

            if (pulseTime > 0)
            {
                float pulseTargetTime = Time.time % pulseTime;
                // The sine completes one cycle every pulseTime. Example: pulseTime 2 at Time.time
                // 0.5 gives 0.5 / 2 = 0.25 of a cycle, and the sine of a quarter turn is 1, the
                // peak that is passed to Dev.Remap before blending toward pulseColor.
                float pulseSin = Mathf.Sin(pulseTargetTime / pulseTime * 2f * Mathf.PI);
                float pulseFraction = Dev.Remap(pulseSin, -1, 1, 0, 1);

                outColor = Color.Lerp(color, pulseColor, pulseFraction);
            }

            // The fade is clamped to 0 to 1 before scaling alpha. Example: alpha 0.8 with _fadeIn
            // 0.5 gives 0.4.
            outColor.a *= _fadeIn;

            _prop.SetColor("_Color", outColor);
        }


    }
}
