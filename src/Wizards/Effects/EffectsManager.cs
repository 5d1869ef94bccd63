/*
 * Creates the game's visual and audio hit feedback. It spawns pooled or instantiated particle
 * prefabs at grid or object positions, and picks blood or spark effects by comparing damage with
 * armour. It looks up window and door break effects in serialized lists, builds beam line
 * renderers, and drives the rewind smear post-processing effect. Awake creates the shared PFX
 * container before Start preloads pooled prefabs into it. A single coroutine handle makes a new
 * rewind request restart the effect instead of running alongside it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.Rendering.PostProcessing;
using Wizards.People;
using Wizards.Interactive;
using Door = Wizards.Interactive.Door;

namespace Wizards.Effects
{
    public class EffectsManager : MonoBehaviour
    {
        [Header("One Shot PFX")]
        public GameObject           bloodSpray;
        public GameObject           bloodImpactWizards;
        public GameObject           sparkSpray;
        public GameObject           manaGainEffect;
        public GameObject           illusionVanishEffect;
        public GameObject           teleportInEffect;
        public GameObject           knockIntoWallEffect;

        [Header("Lines")]
        [FormerlySerializedAs("pathPreview")]
        public GameObject           meleePathPreview;
        public GameObject           shotgunPathPreview;
        public GameObject           medicPathPreview;
        public GameObject           movePreview;
        public GameObject           enemyMovePreview;
        public GameObject           chaserForeseeMove;
        public GameObject           chaserForeseeAttack;
        public GameObject           chaserForeseeAttackOverlap;
        public GameObject           chaserReactiveMove;
        public GameObject           chaserReactiveAttack;

  
        /// <summary>
        /// rewindTime is in unscaled seconds; rewindCurve is sampled over 0 to 1 across that time
        /// to give the smear blend.
        /// </summary>
        [Header("Rewind")]
        public float                rewindTime;
        public AnimationCurve       rewindCurve;

        /// <summary>
        /// Pairs a window break type with its particle prefab and sound; GetWindowConfig returns
        /// the first entry whose type matches.
        /// </summary>
        [System.Serializable]
        public struct WindowConfig
        {
            public Window.WindowEffect  type;
            public GameObject           particlePrefab;
            public AudioClip        soundEffect;
        }

        [Header("Window Break")]
        public List<WindowConfig> windowConfigs;

        /// <summary>
        /// Pairs a door break type with its particle prefab and sound; GetDoorConfig returns the
        /// first entry whose type matches.
        /// </summary>
        [System.Serializable]
        public struct DoorConfig
        {
            public Door.DoorEffect  type;
            public GameObject       particlePrefab;
            public AudioClip        soundEffect;
        }

        [Header ("Door Break")]
        public List<DoorConfig> doorConfigs;

        public GameObject           mildfirePrefab;
        public GameObject           lineOfSightBeamPrefab;

        /// <summary>
        /// Filled on the first PlayRewindEffect call that finds a RewindSmear in the main camera's
        /// post-process profile, then reused.
        /// </summary>
        private RewindSmear         rewindSettings;
        private Coroutine           rewindCoroutine;

        public Transform            pfxContainer { get; private set; }
        public AudioClip landingSound;
        public GameObject landingPFX;

        private void Awake()
        {
            // Created in Awake so the container already exists when Start, here or elsewhere,
            // preloads or spawns effects into it.
            GameObject pfxContainerObject = new GameObject("PFX Container");
            pfxContainer = pfxContainerObject.transform;
        }

        private void Start()
        {
            // Preloads the listed prefabs into the pool under the PFX container, if they are
            // poolable, so the first hits don't have to create them.
            Managers.Pool.PreloadIfPoolable(teleportInEffect, pfxContainer);
            Managers.Pool.PreloadIfPoolable(bloodSpray, pfxContainer);
            Managers.Pool.PreloadIfPoolable(sparkSpray, pfxContainer);
            Managers.Pool.PreloadIfPoolable(manaGainEffect, pfxContainer);
            Managers.Pool.PreloadIfPoolable(illusionVanishEffect, pfxContainer);
            Managers.Pool.PreloadIfPoolable(knockIntoWallEffect, pfxContainer);
            Managers.Pool.PreloadIfPoolable(meleePathPreview, pfxContainer);
            Managers.Pool.PreloadIfPoolable(shotgunPathPreview, pfxContainer);
        }

        public void CreateTeleportInEffect(GridPosition position)
        {
            Dev.InstantiateOrPool(teleportInEffect, position.AsVector3(), Quaternion.identity);
        }

        /// <summary>
        /// Armour sparks are handled first whenever the victim has armour. Blood and the flesh
        /// sound follow only when damage exceeds current armour. For example, 3 damage against 2
        /// armour gives sparks and blood, while 2 damage against 2 armour gives sparks only.
        /// </summary>
        public void CreateBulletImpactOnPersonFromSource(TargetableObject _victim, Vector3 _origin, int _damage)
        {
            // Spawn sparks or not
            CreateArmourImpactIfRelevant(_victim, _origin, _damage);

            // we only care about effect when it takes damage
            if (_damage > _victim.currentArmour)
            {
                // Wizards get their own blood impact prefab; every other victim uses bloodSpray.
                if (_victim is Wizard)
                {
                    CreateOnTargettableObjectFromSource(bloodImpactWizards, _victim, _origin);
                }
                else
                {
                    CreateOnTargettableObjectFromSource(bloodSpray, _victim, _origin);
                }
                Managers.Sound.PlaySound(Managers.Sound.bulletHitFlesh, _victim.transform.position, SoundType.Gameplay);
            }
        }

        public void CreateMildfireAtPosition(GridPosition _targetPosition)
        {
            // A fire is created only if no MildfireTile is already at that position, so igniting a
            // burning tile again spawns nothing and notifies no mana.
            MildfireTile existingFire = Dev.ListMemberAtPosition(_targetPosition, Lists.MildfireTiles);
            if (existingFire == null)
            {
                Instantiate(mildfirePrefab, _targetPosition.AsVector3(), Quaternion.identity, Managers.Level.levelContainer);

                // Every burnable mana is told about the new ignition, and each one decides whether
                // the position affects it.
                foreach (BurnableMana mana in Lists.BurnableMana)
                {
                    mana.PositionWasIgnited(_targetPosition);
                }
            }
        }

        public void CreateEnemyLandingEffectAt(GridPosition _position)
        {
            Managers.Sound.PlaySound(landingSound, SoundType.Gameplay);
            Instantiate(landingPFX, _position.AsVector3(), Quaternion.identity, Managers.Level.levelContainer);
        }


        /// <summary>
        /// Sparks appear whenever armour is above zero, whatever the damage. The hit sound switches
        /// to the brittle clip when the victim is a Person with the "Globbed" condition.
        /// </summary>
        public void CreateArmourImpactIfRelevant(TargetableObject _victim, Vector3 _origin, int _damage)
        {
            // we only care about effect when it has armour
            if (_victim.currentArmour > 0)
            {
                CreateOnTargettableObjectFromSource(sparkSpray, _victim, _origin);

                // sound effect
                AudioClip soundToUse = Managers.Sound.bulletHitArmour;
                Person otherPerson = _victim as Person;
                if (otherPerson != null && otherPerson.conditions.HasCondition("Globbed"))
                {
                    soundToUse = Managers.Sound.bulletHitBrittle;
                }

                Managers.Sound.PlaySound(soundToUse, _victim.transform.position, SoundType.Gameplay);
            }
        }

        public GameObject CreateWallImpactOnObject(ActiveObject _object, GridPosition _facing)
        {
            // Create an effect, and point it so that it pops out from the wall
            // We don't care about the damage because it's not going away
            Vector3 position    = Dev.RoundVector(_object.transform.position);
            GameObject effect   = Dev.InstantiateOrPool(knockIntoWallEffect, position, Quaternion.identity);
            Vector3 target      = _facing.AsVector3().WithChangedY(position.y);
            effect.transform.LookAt(target);
            return effect;
        }

        /// <summary>
        /// Linear search over windowConfigs. With no match it returns default(WindowConfig), whose
        /// prefab and sound are null.
        /// </summary>
        private WindowConfig GetWindowConfig(Window.WindowEffect _type)
        {
            foreach (WindowConfig config in windowConfigs)
            {
                if (config.type == _type)
                {
                    return config;
                }
            }
            return default(WindowConfig);
        }

        /// <summary>
        /// Linear search over doorConfigs. With no match it returns default(DoorConfig), whose
        /// prefab and sound are null.
        /// </summary>
        private DoorConfig GetDoorConfig(Door.DoorEffect _type)
        {
            foreach (DoorConfig config in doorConfigs)
            {
                if (config.type == _type)
                {
                    return config;
                }
            }
            return default(DoorConfig);
        }

        public void CreateWindowBreakEffect(Window.WindowEffect _type, Transform _transform, bool _flip)
        {
            WindowConfig config = GetWindowConfig(_type);

            Managers.Sound.PlaySound(config.soundEffect, _transform.position, SoundType.Gameplay);

            GameObject particleEffect = Dev.InstantiateOrPool(config.particlePrefab, _transform);
            if (_flip)
            {
                // The flip turns the effect 180 degrees about world up after it is spawned under
                // the window's transform, so it bursts out of the other side.
                particleEffect.transform.Rotate(0f, 180f, 0f, Space.World);
            }
        }

        /// <summary>
        /// Works the same way as the window version, using the door configs.
        /// </summary>
        public void CreateDoorBreakEffect(Door.DoorEffect _type, Transform _transform, bool _flip)
        {
            DoorConfig config = GetDoorConfig(_type);

            Managers.Sound.PlaySound(config.soundEffect, _transform.position, SoundType.Gameplay);

            GameObject particleEffect = Dev.InstantiateOrPool(config.particlePrefab, _transform);
            if (_flip)
            {
                particleEffect.transform.Rotate(0f, 180f, 0f, Space.World);
            }
        }


        /// <summary>
        /// Both the spawn point and the look target are raised by Dev.bulletOffset, so the effect
        /// aims level from the rounded victim cell toward the shot's origin.
        /// </summary>
        public GameObject CreateOnTargettableObjectFromSource(GameObject _prefab, TargetableObject _obj, Vector3 _origin)
        {
            // Create an effect, and point it at the hit location
            Vector3 position = Dev.RoundVector(_obj.transform.position) + Dev.bulletOffset;
            GameObject effect = Dev.InstantiateOrPool(_prefab, position, Quaternion.identity);
            effect.transform.LookAt(_origin + Dev.bulletOffset);
            return effect;
        }

        
        public GameObject CreateAsChildOf(GameObject _prefab, Transform _parent)
        {
            return Dev.InstantiateOrPool(_prefab, _parent);
        }

        /// <summary>
        /// World rotation and position are set after parenting, so they override wherever the spawn
        /// under the parent placed the effect.
        /// </summary>
        public GameObject CreateAsChildOf(GameObject _prefab, Transform _parent, Vector3 _position, Quaternion _rotation)
        {
            GameObject effect = Dev.InstantiateOrPool(_prefab, _parent);
            effect.transform.rotation = _rotation;
            effect.transform.position = _position;
            return effect;
        }

        /// <summary>
        /// Returns the LineRenderer for the beam, not the entire instantiated object
        /// </summary>
        public LineRenderer CreateBeamFromGameObjectToPosition(GameObject _beamPrefab, GameObject _sourceObject, Vector3 _position)
        {
            // The beam object is instantiated, not pooled, as a child of the source object.
            GameObject beamObject           = Instantiate(_beamPrefab, _sourceObject.transform);
            LineRenderer result             = beamObject.GetComponent<LineRenderer>();
            Dev.CopyTransformFromAndTo(_sourceObject.transform, result.transform, true);
            result.enabled                  = true;
            
            // The five points sit at 0, 25, 50, 75 and 100 percent of the way from source to
            // target. A source at (0,0,0) and a target at (4,0,0) give points at x = 0, 1, 2, 3
            // and 4.
            result.positionCount    = 5;
            result.SetPosition(0, _sourceObject.transform.position);
            result.SetPosition(1, Vector3.Lerp(_sourceObject.transform.position, _position, 0.25f));
            result.SetPosition(2, Vector3.Lerp(_sourceObject.transform.position, _position, 0.5f));
            result.SetPosition(3, Vector3.Lerp(_sourceObject.transform.position, _position, 0.75f));
            result.SetPosition(4, _position);

            return result;
        }

        /// <summary>
        /// Creates the beam as a child of the source and hands both transforms and offsets to
        /// BeamEffect.SetTargets, which takes over the end points.
        /// </summary>
        public BeamEffect CreateBeamTrackingGameObjectPositions(GameObject _beamPrefab, Transform _source,
                                                                    Transform _target, Vector3 _sourceOffset, Vector3 _targetOffset)
        {
            GameObject beamObject       = Instantiate(_beamPrefab, _source);
            BeamEffect result           = beamObject.GetComponent<BeamEffect>();
            Dev.CopyTransformFromAndTo(_source, result.transform, true);
            result.enabled              = true;
            result.SetTargets(_source, _target, _sourceOffset, _targetOffset);
            return result;
        }

        /// <summary>
        /// Like the two-transform version, but passes a fixed world end point to
        /// SetTargetAndEndPosition.
        /// </summary>
        public BeamEffect CreateBeamTrackingGameObjectAndPosition(GameObject _beamPrefab, Transform _source, Vector3 _sourceOffset, Vector3 _position)
        {
            GameObject beamObject = Instantiate(_beamPrefab, _source);
            BeamEffect result = beamObject.GetComponent<BeamEffect>();
            Dev.CopyTransformFromAndTo(_source, result.transform, true);
            result.enabled = true;
            result.SetTargetAndEndPosition(_source, _sourceOffset, _position);
            return result;
        }

        /// <summary>
        /// Finds the smear settings once, then starts or restarts the rewind routine, and logs an
        /// error naming the scene when the settings can't be found.
        /// </summary>
        public void PlayRewindEffect()
        {
            if (rewindSettings == null)
            {
                PostProcessVolume mainCameraPostProcessing  = Camera.main.GetComponent<PostProcessVolume>();

                if (    mainCameraPostProcessing != null
                    &&  mainCameraPostProcessing.profile.TryGetSettings(out RewindSmear rewindFound) )
                {
                    rewindSettings  = rewindFound;
                }
            }

            if (rewindSettings != null)
            {
                // The earlier run is stopped first, so a repeated rewind starts from zero instead
                // of two routines overriding the same settings.
                if (rewindCoroutine != null)
                {
                    StopCoroutine(rewindCoroutine);
                }
                rewindCoroutine     = StartCoroutine(RewindEffectRoutine());
            }
            else
            {
                Dev.LogError("Effects", "No Rewind Smear effect in scene:", SceneManager.GetActiveScene().name);
            }
        }

        IEnumerator RewindEffectRoutine()
        {
            rewindSettings.enabled.Override(true);
            // Unscaled delta time keeps the effect running while time is slowed or paused. With
            // rewindTime 0.5, at a timer of 0.25 the blend is the curve's value at 0.5.
            for (float _timer = 0f; _timer < rewindTime; _timer+= Time.unscaledDeltaTime)
            {
                float blend = rewindCurve.Evaluate(_timer/rewindTime);
                rewindSettings.blend.Override(blend);
                rewindSettings.time.Override(_timer);
                yield return null;
            }
            // The smear is switched off and the handle cleared at the end, so the next request has
            // nothing to stop.
            rewindSettings.enabled.Override(false);
            rewindCoroutine     = null;
        }
    }
}
