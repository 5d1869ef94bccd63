/*
 * A breakable window that registers in Lists.Windows while enabled and breaks only once. Breaking
 * swaps whole renderers for broken ones. Collider removal is a separate flag that, once set on any
 * break call, stays set. BreakFrom also spawns directional effects, or falls back to child
 * particles and a glass sound, and changes the time scale on the first break. Both flags are saved
 * outside the level editor and applied again after loading.
 */
using UnityEngine;
using Wizards.LevelBuilding;

namespace Wizards.Interactive
{
    public class Window : MonoBehaviour, SaveSystem.ISaveableComponent
    {
        public enum WindowEffect
        {
            glass,
            plastic,
            wood
        }
        public Collider glassCollider;
        public bool interior = false;
        public bool broken { get; private set; }
        public bool colliderRemoved { get; private set; }
        /// <summary>
        /// Half a unit along forward, midway between gridPosition and otherSide.
        /// </summary>
        private Vector3 WindowCenter { get { return transform.position + (transform.forward * 0.5f); } }

        public GridPosition gridPosition { get { return transform.position.AsGridPosition(); } }
        public GridPosition otherSide { get { return (transform.position + transform.forward).AsGridPosition(); } }

        protected virtual void OnEnable()
        {
            Lists.Windows.Add(this);
        }

        protected virtual void OnDisable()
        {
            Lists.Windows.Remove(this);
        }

        void Awake()
        {
            if (glassCollider == null)
            {
                // Falls back to a Collider on the same GameObject when none is assigned.
                glassCollider = GetComponent<Collider>();
            }
        }

        public void BreakImmediate(bool _removeCollider = false)
        {
            // Once removed, the collider stays removed, and a window only breaks once.
            colliderRemoved = colliderRemoved || _removeCollider;

            if (!broken)
            {
                broken = true;
                SwapModels();
            }
            // Runs even for an already broken window, so a later call with _removeCollider true
            // still disables the collider.
            if (colliderRemoved && glassCollider.enabled)
            {
                glassCollider.enabled = false;
            }
        }

        public virtual void BreakFrom(Vector3 _fromPosition, bool _removeCollider = false)
        {
            colliderRemoved = colliderRemoved || _removeCollider;

            if (!broken)
            {
                broken = true;
                SwapModels();

                ArtTile artTile = GetComponentInChildren<ArtTile>();
                if (artTile != null && artTile.GetMuzzle() != null)
                {
                    // True when the source lies on the forward side. With forward +z, centre z 5.5
                    // and source z 7, the flattened difference is -1.5 along z, so the dot product
                    // is -1.5 < 0 and the effect is mirrored.
                    bool mirrored = Vector3.Dot(Dev.Flatten(WindowCenter - _fromPosition), Dev.Flatten(transform.forward)) < 0f;
                    Managers.Effects.CreateWindowBreakEffect(artTile.windowType, artTile.GetMuzzle(), mirrored);
                }
                else
                {
                    Dev.LogWarning("Window", "Window", name, "art prefab", artTile == null ? "<no art prefab>" : artTile.prefabName, "doesn't have a muzzle, cannot spawn PFX/SFX");

                    gameObject.GetComponentsInChildren<Wizards.Effects.OneShotParticleEffect>().ForEach((_pfx) =>
                    {
                        _pfx.Play();
                    });
                    Managers.Sound.PlaySound(Managers.Sound.glassBreakSound, transform.position);
                }


                // Inside the first-break block, so only the first break changes the time scale.
                Managers.Time.ChangeTimeScale(0.2f, 0.5f, 0.8f, 0f);
            }
            if (colliderRemoved && glassCollider.enabled)
            {
                glassCollider.enabled = false;
            }
        }

        private void SwapModels()
        {
            System.Array.ForEach(gameObject.GetComponentsInChildren<Renderer>(),
                renderer =>
                {
                    if (renderer.gameObject.CompareTag("WindowWhole"))
                    {
                        renderer.enabled = false;
                    }
                    else if (renderer.gameObject.CompareTag("WindowBroken"))
                    {
                        renderer.enabled = true;
                    }
                }
            );
            // Also disables the collider when colliderRemoved is set. This matters after loading,
            // when no Break method runs.
            if (colliderRemoved)
            {
                glassCollider.enabled = false;
            }
        }

        public void FinishLoadingData()
        {
            // LoadData has already set both flags. Only a broken window reapplies its models, and
            // SwapModels handles the collider.
            if (broken)
            {
                SwapModels();
            }
        }


        public void LoadData(SaveSystem.DataBlock data)
        {
            broken = data.GetBoolValueOrDefault("broken", false);
            colliderRemoved = data.GetBoolValueOrDefault("colliderRemoved", false);
        }

        public void SaveData(SaveSystem.IDataBlockRecorder writer)
        {
            // In the level editor nothing is written, so the window loads unbroken with its
            // collider, since both flags default to false.
            if (!Managers.Save.inLevelEditor)
            {
                writer.WriteComment("Window");
                writer.WriteData("broken", broken);
                writer.WriteData("colliderRemoved", colliderRemoved);
            }
        }
    }
}
