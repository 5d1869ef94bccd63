/*
 * Tile information with a transform, a sprite config, and a title and a description for display.
 */
using UnityEngine;

namespace Wizards.TileSprite
{
    public interface TileInfo
    {
        Transform transform { get; }
        TileSpriteConfig config { get; }
        string infoTitle { get; }
        string infoDescription { get; }
    }
}
