using UnityEngine;
using UnityEngine.AI;

namespace Wizards.TileSprite
{
    public abstract class TileSpriteBase : MonoBehaviour, PoolableObject, TileInfo
    {
        public TileSpriteType type;
        public NavMeshModifierVolume navModifier;

        public TileSpriteConfig config { get; private set; }
        public string infoTitle { get; private set; }
        public string infoDescription { get; private set; }

        public PoolableObject createdFrom { get; set; }
        GameObject PoolableObject.gameObject { get => gameObject; }
        Transform TileInfo.transform { get => transform; }

        protected virtual void Awake()
        {
            // Pooled tiles start hidden until EnableObject is called.
            gameObject.SetActive(false);
            infoTitle = null;
            infoDescription = null;
        }

        /// <summary>
        /// The config's type overwrites any type set in the inspector.
        /// </summary>
        protected void Configure(TileSpriteConfig _config)
        {
            config = _config;
            type = _config.type;

            // The modifier is active only when the tile is dangerous to cross; a tile without a
            // modifier skips this.
            navModifier?.gameObject.SetActive(_config.dangerousToMoveThrough);
            // For enemy-only danger, every volume under the modifier, including its own, moves to
            // the "Enemy Danger" area.
            if(_config.dangerousToMoveThrough && _config.onlyDangerousForEnemies)
                navModifier?.GetComponentsInChildren<NavMeshModifierVolume>().ForEach(v => v.area = NavMesh.GetAreaFromName("Enemy Danger"));
        }

        protected void SetTitleDescription(string _title, string _description)
        {
            infoTitle = _title;
            infoDescription = _description;
        }

        public void EnableObject() => gameObject.SetActive(true);
        public void DisableObject() => gameObject.SetActive(false);
    }
}
