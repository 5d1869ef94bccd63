/*
 * Base for pooled tile sprites that also serve as tile info: a subclass calls Configure to apply a
 * config's type and navmesh danger, and SetTitleDescription to fill the info text.
 */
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
        private int[] defaultAreas;
        GameObject PoolableObject.gameObject { get => gameObject; }
        Transform TileInfo.transform { get => transform; }

        protected virtual void Awake()
        {
            // Starts hidden until EnableObject is called, with no info text.
            gameObject.SetActive(false);
            infoTitle = null;
            infoDescription = null;
        }

        protected void Configure(TileSpriteConfig _config)
        {
            config = _config;
            type = _config.type;

            // Without danger the modifier is only switched off, and the volume areas keep whatever
            // they were last set to.
            navModifier?.gameObject.SetActive(_config.dangerousToMoveThrough);
            // For enemy-only danger, every volume under the modifier, including its own, moves to
            // the "Enemy Danger" area.
            // Otherwise each volume gets back the area it had when first configured.
            if(_config.dangerousToMoveThrough && navModifier != null)
            {
                var volumes = navModifier.GetComponentsInChildren<NavMeshModifierVolume>();
                // Captured once, on the first dangerous configure, so later configures can restore
                // the original areas after Enemy Danger overwrote them; volumes beyond the
                // recorded count keep their current area.
                if(defaultAreas == null)
                    defaultAreas = System.Array.ConvertAll(volumes, v => v.area);
                for(int i = 0; i < volumes.Length; i++)
                    volumes[i].area = _config.onlyDangerousForEnemies ? NavMesh.GetAreaFromName("Enemy Danger")
                        : (i < defaultAreas.Length ? defaultAreas[i] : volumes[i].area);
            }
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
