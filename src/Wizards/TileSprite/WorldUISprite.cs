/*
 * Shows a tile marker as a UI Image on the world-space UI canvas, converting the marker's world
 * position plus height to a screen point each LateUpdate to keep the icon above it. The Image is
 * created on the first Configure and reused by later configurations of the same pooled instance.
 * EnableObject and DisableObject switch the icon along with the object. Awake deactivates the
 * object so a new instance stays hidden until EnableObject.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Wizards.TileSprite
{
    public class WorldUISprite : MonoBehaviour, PoolableObject, TileInfo
    {
        public float     height;
        public TileSpriteType  type;
        public GameObject      iconPrefab;
        public TileSpriteConfig config        { get; private set; }
        /// <summary>
        /// Reads through config, so it throws a NullReferenceException if used before Configure.
        /// </summary>
        public Sprite          sprite        { get { return config.sprite; } }
        public string          infoTitle     { get; private set; }
        public string          infoDescription { get; private set; }

        #region Poolable
        public PoolableObject createdFrom { get; set; }
        #endregion

        private Image icon;

        void Awake()
        {
            gameObject.SetActive(false);
            icon = null;
            infoTitle = null;
            infoDescription = null;
        }

        public void Configure(TileSpriteConfig _config)
        {
            config = _config;
            type = _config.type;

            // Only the first Configure instantiates the icon; Configure must come before
            // EnableObject for the icon to be switched on with the object.
            if(icon == null)
            {
                icon = Instantiate(iconPrefab, Managers.UI.worldSpaceUI).GetComponent<Image>();
            }
            icon.sprite = config.sprite;
            icon.color = config.color;
        }

        public void ShowTile(GridPosition _position, string _infoTitle = null, string _infoDescription = null)
        {
            ShowTile(_position.AsVector3(), _infoTitle, _infoDescription);
        }

        public void ShowTile(Vector3 _position, string _infoTitle = null, string _infoDescription = null)
        {
            transform.position = _position;
            transform.rotation = Quaternion.identity;
            
            // Stored as given; the manager has already replaced empty values with config defaults.
            infoTitle = _infoTitle;
            infoDescription = _infoDescription;
        }

        void LateUpdate()
        {
            if(icon != null)
                icon.transform.position = Managers.Camera.camera.WorldToScreenPoint(this.transform.position + Vector3.up * height);
        }

        #region Poolable Methods
        #region TileInfo
        Transform TileInfo.transform { get { return this.transform; } }
        #endregion // TileInfo

        #region PoolableObject
        GameObject PoolableObject.gameObject { get { return this.gameObject; } }

        public void EnableObject()
        {
            gameObject.SetActive(true);
            if(icon != null)
                icon.gameObject.SetActive(true);
        }

        public void DisableObject()
        {
            if(icon != null)
            {
                icon.gameObject.SetActive(false);
            }
            this.gameObject.SetActive(false);
        }
        #endregion // PoolableObject
        #endregion // Poolable Methods
    }
}
