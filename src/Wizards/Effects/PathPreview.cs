/*
 * Draws a navmesh path between two grid positions as a line renderer, with an optional sprite at
 * the end turned toward an ability target. Callers must call Show every frame: outside the foresee
 * phase, LateUpdate hides any preview not shown this frame. The path is recomputed only when
 * start, end or target changes. Alpha fades in from the moment the path was cached. During the
 * foresee phase it fades out from when that phase was first seen, and the preview hides once alpha
 * drops below 0.05.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace Wizards.Effects
{
    public class PathPreview : MonoBehaviour, PoolableObject
    {
        /// <summary>
        /// In world units; longer path segments are split into pieces no longer than this so the
        /// line has evenly spaced points.
        /// </summary>
        private static readonly float       maxSegmentLength    = 1f;

        public LineRenderer                 line;
        /// <summary>
        /// NullGridPosition in these fields means nothing is cached, so the next Show always
        /// rebuilds the line.
        /// </summary>
        private GridPosition                cachedStart;
        private GridPosition                cachedEnd;
        private GridPosition                cachedAbilityTarget;
        private float                       cachedTime;
        /// <summary>
        /// -1 means no fade-out has started yet.
        /// </summary>
        private float                       fadeOutStartTime;

        /// <summary>
        /// Time.frameCount of the last Show; LateUpdate compares it with the current frame to spot
        /// a preview nobody drew this frame.
        /// </summary>
        private int                         lastFrame;

        public GameObject                   spritePrefab;
        private GameObject                  sprite;
        private SpriteRenderer              spriteImage;

        public Vector3                      positionToFace      { get; private set; }

        [Header("Fade In")]
        public AnimationCurve               fadeInCurve         = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        public float                        fadeInTime          = 1f;

        public float                        fadeOutTime         = 1f;

        public float                        height;             // how high over the grid the preview sits
        public float                        endCutOff;          // If the end is this close to the next-to-last corner, cut it off

        [Tooltip("Reverse line, useful for aligning tiled textures")]
        public bool                         reverseLine         = false;

        List<Vector3>                       linePositions;
        Color                               spriteColor;

        /// <summary>
        /// The line gradient's original alpha keys; each fade scales these originals, not the
        /// current values, so repeated fades don't compound.
        /// </summary>
        float[]                             lineAlphas;
        /// <summary>
        /// The last alpha applied, so SetAlpha can skip rebuilding the gradient when nothing
        /// changed.
        /// </summary>
        float                               oldAlpha;

        public PoolableObject               createdFrom         { get; set; }
        GameObject                          PoolableObject.gameObject   { get   { return gameObject; } }

        private void Awake()
        {
            linePositions   = new List<Vector3>();

            ClearCache();
            lastFrame       = -1;

            if (spritePrefab != null)
            {
                // The end sprite is created once per preview and kept as its child, then shown or
                // hidden instead of recreated.
                sprite  = Instantiate(spritePrefab);
                sprite.transform.SetParent(transform);
                spriteImage                     = sprite.GetComponentInChildren<SpriteRenderer>();
                spriteColor                     = spriteImage.color;
            }

            lineAlphas  = new float[line.colorGradient.alphaKeys.Length];
            for (int i = 0; i < lineAlphas.Length; i++)
            {
                lineAlphas[i]   = line.colorGradient.alphaKeys[i].alpha;
            }

            oldAlpha            = 1f;
            fadeOutStartTime    = -1f;
        }

        private void LateUpdate()
        {
            // Alpha fade experiment
            float alpha = 0f;
            if (Managers.Turn.IsForeseePhase())
            {
                if (fadeOutStartTime < 0f)
                {
                    fadeOutStartTime    = Time.realtimeSinceStartup;
                }
                // With fadeOutTime 1 and the default linear curve, alpha is 0.5 half a second into
                // the phase and falls below 0.05 after 0.95 seconds, when the preview hides.
                alpha = fadeInCurve.Evaluate(1f - Mathf.Clamp01((Time.realtimeSinceStartup - fadeOutStartTime) / fadeOutTime));
                if (alpha < 0.05f)
                {
                    Hide();
                }
            }
            else
            {
                // Reset so that the next foresee phase starts a fresh fade-out.
                fadeOutStartTime    = -1f;

                // If it hasn't been drawn this frame, get rid of it
                if (lastFrame < Time.frameCount)
                {
                    Hide();
                }

                // Hovering the foresee button forces full opacity, skipping the fade-in.
                if (Managers.Turn.foreseeButtonHover)
                {
                    alpha   = 1f;
                }
                else
                {
                    alpha = fadeInCurve.Evaluate(Mathf.Clamp01((Time.realtimeSinceStartup - cachedTime) / fadeInTime));
                }
            }

            SetAlpha(alpha);

            // The sprite sits 0.01 above the line's height at the path end. It is only rotated
            // when the target differs from the end, because LookRotation needs a nonzero
            // direction.
            if (sprite != null && sprite.activeInHierarchy && cachedAbilityTarget != GridPosition.NullGridPosition)
            {
                sprite.transform.position   = cachedEnd.AsVector3() + Vector3.up * (height + 0.01f);
                if (cachedAbilityTarget != cachedEnd)
                {
                    sprite.transform.rotation = Quaternion.LookRotation(cachedAbilityTarget.AsVector3() - cachedEnd.AsVector3(), Vector3.up);
                }
            }
        }

        void SetAlpha(float _newAlpha)
        {
            // Values of 0.95 or more snap to 1, so 0.97 becomes fully opaque. An unchanged alpha
            // returns early and skips the gradient rebuild.
            if (_newAlpha >= 0.95f) _newAlpha = 1f;
            if (Mathf.Approximately(_newAlpha, oldAlpha))
            {
                return;
            }

            if (spriteImage != null)
            {
                spriteImage.color   = spriteColor.WithChangedAlpha(_newAlpha);
            }

            // The new gradient keeps the line's colour keys and key times, and scales each
            // original alpha; a key of 0.8 at alpha 0.5 becomes 0.4.
            Gradient        gradient    = new Gradient();
            GradientAlphaKey[] alphaKeys  = new GradientAlphaKey[lineAlphas.Length];
            for (int i = 0; i < lineAlphas.Length; i++)
            {
                alphaKeys[i]             = new GradientAlphaKey(lineAlphas[i] * _newAlpha, line.colorGradient.alphaKeys[i].time);
            }
            gradient.SetKeys(line.colorGradient.colorKeys, alphaKeys);
            line.colorGradient  = gradient;

            oldAlpha            = _newAlpha;
        }

        public void Show(GridPosition _start, GridPosition _end, GridPosition _abilityTarget, 
                            bool _ignoreDanger = true, bool _instant = false, bool _ignoreEnemyDanger = true)
        {
            // Only the three positions are compared; changing just the danger flags reuses the
            // cached line.
            if (    _start != cachedStart
                ||  _end != cachedEnd
                ||  _abilityTarget != cachedAbilityTarget
            )
            {
                CreateAndCacheLine(_start, _end, _abilityTarget, _ignoreDanger, _ignoreEnemyDanger);
            }

            line.enabled    = true;
            if (sprite != null && cachedAbilityTarget != GridPosition.NullGridPosition)
            {
                sprite.SetActive(true);
            }
            lastFrame       = Time.frameCount;

            // Backdating cachedTime by fadeInTime makes the fade-in count as already complete.
            if (_instant)
            {
                cachedTime  = Time.realtimeSinceStartup - fadeInTime;
            }
        }

        public void Hide()
        {
            line.enabled    = false;
            if (sprite != null)
            {
                sprite.SetActive(false);
            }
            ClearCache();
        }

        void ClearCache()
        {
            cachedStart             = GridPosition.NullGridPosition;
            cachedEnd               = GridPosition.NullGridPosition;
            cachedAbilityTarget     = GridPosition.NullGridPosition;
            cachedTime              = -1f;
            positionToFace          = Dev.nullVector;
        }

        void CreateAndCacheLine(   GridPosition _start, GridPosition _end, GridPosition _abilityTarget,
                                    bool _ignoreDanger, bool _ignoreEnemyDanger)
        {
            cachedStart             = _start;
            cachedEnd               = _end;
            cachedAbilityTarget     = _abilityTarget;
            // The fade-in timer starts from the moment a new path is cached.
            cachedTime              = Time.realtimeSinceStartup;

            // When start and end match, the line gets zero points and positionToFace keeps its
            // cleared value.
            if (_start != _end)
            {
                NavMeshPath path = Dev.FindPathFromAndTo(_start.AsVector3(), _end.AsVector3(), _ignoreDanger, _ignoreEnemyDanger);

                // The second corner is the first waypoint after the start, so it gives the
                // direction to face; a path without one falls back to the end cell.
                if (path.corners.Length >= 2)
                {
                    positionToFace   = path.corners[1];
                }
                else
                {
                    positionToFace = _end.AsVector3();
                }

                linePositions.Clear();
                Vector3 previous        = Dev.nullVector;
                Vector3[] corners       = path.corners;

                for (int i = 0; i < corners.Length; i++)
                {
                    // A corner closer than endCutOff to the end is moved endCutOff from the end
                    // toward the previous corner. With the end at (5,0,0), endCutOff 0.5, and the
                    // previous corner at (3,0,0), a corner at (4.8,0,0) becomes (4.5,0,0). The
                    // edited corner is also what the next step measures from.
                    if (i > 0 && Vector3.Distance(corners[i], _end.AsVector3()) < endCutOff)
                    {
                        corners[i] = Vector3.MoveTowards(_end.AsVector3(), corners[i - 1], endCutOff);
                    }

                    // For the first corner, previous is still the null vector, so the i > 0 check
                    // keeps that distance from being used.
                    float distance          = Vector3.Distance(previous, corners[i]);
                    if (i > 0 && distance > maxSegmentLength)
                    {
                        // divide the current segment into segments smaller than the max
                        int smallSegments   = Mathf.CeilToInt(distance / maxSegmentLength);
                        for (int j = 1; j <= smallSegments; j++)
                        {
                            linePositions.Add(Vector3.Lerp(previous, corners[i], (float)j / (float)smallSegments) + Vector3.up * height);
                        }
                    }
                    else
                    {
                        linePositions.Add(corners[i] + Vector3.up * height);
                    }
                    previous            = corners[i];
                }

                if (reverseLine)
                {
                    // The points are reversed only after the whole path is built, so splitting and
                    // cut-off still work from start to end.
                    linePositions.Reverse();
                }

                line.positionCount  = linePositions.Count;
                line.SetPositions(linePositions.ToArray());
            }
            else
            {
                line.positionCount = 0;
            }
        }

        /// <summary>
        /// Pool hooks: on spawn the cache is cleared and lastFrame reset so a reused preview
        /// rebuilds on its first Show. On return it is hidden before being deactivated.
        /// </summary>
        public void EnableObject()
        {
            gameObject.SetActive(true);
            ClearCache();
            lastFrame       = -1;
        }

        public void DisableObject()
        {
            Hide();
            gameObject.SetActive(false);
        }
    }
}
