/*
 * Bouncing projectile ability. The aim direction is raycast against walls and doors and reflected
 * at each hit to build pathPoints. Sphere casts along each segment then collect targets together
 * with their distance along the path. Previewing draws one beam per segment, highlights the
 * targets and previews damage, and FixedUpdate clears the preview one tick after previews stop
 * being signalled. Firing rebuilds the path and target list from the user's position and hands
 * copies to a spawned GhostSkullObject, which applies the hits as it travels.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wizards.People;

[CreateAssetMenu(menuName = "Abilities/GhostShot")]
public class GhostShot : WizardPreciseAbility {
    
    public GameObject wideProjectilePrefab;
    public GameObject previewBeamPrefab;
    public float projectileRadius;
    public float wideProjectileRadius;

    // number of bounces; real beams = 1 + bounces
    public int bounceCount;

    /// <summary>
    /// Parallel lists: distancesToTargets[i] is the path distance at which targetsToHighlight[i] is
    /// hit. A target can appear twice if its hits are far enough apart.
    /// </summary>
    List<TargetableObject> targetsToHighlight = new List<TargetableObject>();
    List<float> distancesToTargets = new List<float>();
    List<Vector3> pathPoints = new List<Vector3>();

    /// <summary>
    /// Each preview call raises needPreviewSignal; FixedUpdate moves it into needPreviewState,
    /// giving one tick of grace before the preview is cleared.
    /// </summary>
    bool needPreviewSignal;
    bool needPreviewState;

    List<LineRenderer> previewBeams = new List<LineRenderer>();
    public Material highlightMaterial;
    /// <summary>
    /// Minimum gap in path distance for a second hit on the same target to count.
    /// </summary>
    public float doubleHitSeparationNeeded;

    public bool penetratesArmour;

    public override bool CanTargetPositionFrom(Vector3 _targetPosition, GridPosition _fromPosition)
    {
        // Ghost Shot you can target anything, really, for creative reasons
        return true;
    }

    /// <summary>
    /// pathPoints[0] is the muzzle point above the source tile. Each pass adds one point, so there
    /// are at most bounceCount + 2 points. Each segment is cast up to the full range from its own
    /// start. Example: with bounceCount 1 and two wall hits, there are 3 points; a first miss gives
    /// 2 points and stops.
    /// </summary>
    private void SetBounceAndEndPoints(Vector3 _targetPosition, GridPosition _sourcePosition)
    {
        pathPoints.Clear();
        pathPoints.Add(_sourcePosition.AsVector3() + Dev.bulletOffset);

        Vector3 dir = Dev.Flatten(_targetPosition - _sourcePosition.AsVector3()).normalized;

        for (int i = 0; i <= bounceCount; i++)
        {
            if (Physics.Raycast(pathPoints[i], dir, out RaycastHit hit, range, (int)Layers.WallsAndDoors))
            {
                pathPoints.Add(hit.point);

                // The reflected direction is flattened again, as the first aim direction was.
                dir = Dev.Flatten(Vector3.Reflect(dir, hit.normal));
            }
            else
            {
                pathPoints.Add(pathPoints[i] + dir * range);
                // we've hit the range and done no hits, end here
                return;
            }
        }
    }

    /// <summary>
    /// Reuses the pathPoints left by the last SetBounceAndEndPoints call; the bounce path is not
    /// recomputed here.
    /// </summary>
    protected override void NotifyTargets(Vector3 _position)
    {
        ClearAllHighlights();
        BuildTargetsList(_position, user.gridPosition);

        foreach (TargetableObject target in targetsToHighlight)
        {
            base.NotifyTargets(target.gridPosition);
        }
    }
    public override void WizardPreviewUseOnPosition(UnityEngine.Vector3 _targetPosition, GridPosition _sourcePosition)
    {

        // Previewing happens only while this is the selected ability.
        if (user.SelectedAbility == this)
        {
            ClearAllHighlights();

            SetBounceAndEndPoints(_targetPosition, _sourcePosition);

            BuildTargetsList(_targetPosition, _sourcePosition);

            Dev.Log("GhostBounceDouble", targetsToHighlight);

            CreatePreviewBeams();
            SignalAbilityUsePreview();
            foreach (TargetableObject target in targetsToHighlight)
            {
                SetHighlightOnObject(target.gameObject, true);
                target.PreviewDamageAndKnockback(damage, knockback, _sourcePosition, ignoresArmour, false);

                SignalRetaliationPreviewForAttackOn(target);
            }

            // Keeps FixedUpdate from clearing this preview on its next tick.
            needPreviewSignal = true;
        }
    }

    float GetRadius()
    {
        if(user.HasSpecialPerk("GhostSkullWidth"))
        {
            return wideProjectileRadius;
        }
        return projectileRadius;
    }
    /// <summary>
    /// Walks the segments in order, adding distanceSoFar so each distance is measured along the
    /// whole bounced path. Example: with segments 4 and 6 long, a hit 2 units into the second
    /// segment records 6.
    /// </summary>
    void BuildTargetsList(Vector3 _targetPosition, GridPosition _sourcePosition)
    {
        float radius = GetRadius();
        
        ClearTargetsList();
        float distanceSoFar = 0;
        for (int i = 1; i < pathPoints.Count; i++)
        {
            // preview raycast along path
            Vector3 side = (pathPoints[i] - pathPoints[i - 1]);
            RaycastHit[] hits = Physics.SphereCastAll(pathPoints[i - 1],
                                                   radius,
                                                   side,
                                                   side.magnitude,
                                                   (int)Layers.Targets);
            foreach (RaycastHit hit in hits)
            {
                AddTargetToList(hit, distanceSoFar, radius);
            }
            distanceSoFar += Vector3.Distance(pathPoints[i], pathPoints[i - 1]);
        }
        Dev.Log("GhostRepeatNo", "BuildTargetsList", targetsToHighlight);
    }

    private void AddTargetToList(RaycastHit _hit, float _startingDistance, float _radius)
    {
        // GetComponentInParent maps hits on child colliders to the owning object; the user is
        // skipped.
        TargetableObject target = _hit.collider.gameObject.GetComponentInParent<TargetableObject>();

        if (target != null && target as Wizard != user)
        {
            bool alreadyHitThis = false;

            float distance = _hit.distance + _startingDistance;
            int index = targetsToHighlight.IndexOf(target);
            if(index != -1)
            {
                float distanceToLastHit = distancesToTargets[index];
                // IndexOf finds the first entry, so the new hit is compared with that earliest
                // distance. With a separation of 1, hits at 3.0 and 3.4 keep one entry, but 3.0
                // and 9.0 keep two.
                if (Mathf.Abs(distance - distanceToLastHit) < doubleHitSeparationNeeded)
                {
                    alreadyHitThis = true;
                }
            }

            // hit each possible enemy only once
            if (!alreadyHitThis)
            {
                targetsToHighlight.Add(target);
                distancesToTargets.Add(distance);
            }
        }
    }
    protected override void StartAction(Vector3 _position)
    {
        Dev.Log("GhostRepeatNo", "StartAction, positio is", _position);

        base.StartAction(_position);

        PlayImmediateSound();
        user.InstantFacePosition(_position);
        TriggerAnimation();



    }

    protected override void GameplayEffect(Vector3 _position)
    {
        base.GameplayEffect(_position);

        PlayUseSound();
        CreateMuzzleFlash();

        HidePreviewBeams();

        user.InstantFacePosition(_position);

        // The path and targets are rebuilt from the user's actual position at fire time instead of
        // from the preview state.
        SetBounceAndEndPoints(_position, user.gridPosition);
        BuildTargetsList(_position, user.gridPosition);

        Vector3 beamStartPosition = user.transform.position + Dev.bulletOffset;

        var prefabToUse = projectilePrefab;

        if (user.HasSpecialPerk("GhostSkullWidth"))
        {
            prefabToUse = wideProjectilePrefab;
        }

        var proj = Instantiate(prefabToUse,
                                     beamStartPosition,
                                     user.transform.rotation,
                                     Managers.Level.levelContainer);
        GhostSkullObject ghostProj = proj.GetComponent<GhostSkullObject>();

        ghostProj.owner = user;
        ghostProj.damage = damage;
        ghostProj.knockback = knockback;
        ghostProj.penetratesArmour = penetratesArmour;

        // Copies are passed because ClearAllHighlights empties these lists at the end of this
        // method.
        ghostProj.peopleToHit = new List<TargetableObject>(targetsToHighlight);
        ghostProj.distancesOfTargets = new List<float>(distancesToTargets);
        ghostProj.pathPoints = new List<Vector3>(pathPoints);
        ghostProj.dizzying = user.HasSpecialPerk("GhostSkullDizzy");
        ghostProj.impactSound = impactSound;

        // count the number of enemies hit
        if (targetsToHighlight.Count > 0)
        {
            // Entries that cast to Enemy are counted, so a target listed twice counts twice.
            var donePeople = targetsToHighlight.Select(t => t as Enemy).ExcludeNull();
            Managers.Message.SendMessage("GhostShotHits", donePeople.Count().ToString());
        }

        ClearAllHighlights();
    }

    void SetHighlightOnObject(GameObject _obj, bool _highlight)
    {
        if (_obj != null)
        {
            Dev.HighlightObject(_obj, highlightMaterial, _highlight);
        }

    }
    public override void FixedUpdate()
    {
        base.FixedUpdate();
        // Deselecting either the ability or the wizard drops the preview state at once.
        if (user.SelectedAbility != this || Managers.Control.GetSelectedWizard() != user)
        {
            needPreviewState = false;
        }
        Dev.Log("PreviewTooMuch", "needPreviewState", needPreviewState);
        if (!needPreviewState)
        {
            ClearAllHighlights();
            HidePreviewBeams();




        }
        needPreviewState = needPreviewSignal;
        needPreviewSignal = false;
    }

    void CreatePreviewBeams()
    {
        if (pathPoints.Count < 2)
        {
            HidePreviewBeams();
            return;
        }

        // Beam i-1 draws the segment from point i-1 to point i. Beams are created as needed and
        // reused; spares left from a longer earlier path are deactivated below.
        for (int i = 1; i < pathPoints.Count; i++)
        {
            if (previewBeams.Count < i)
            {
                previewBeams.Add(Instantiate(previewBeamPrefab).GetComponent<LineRenderer>());
            }

            LineRenderer beam = previewBeams[i - 1];

            beam.transform.position = pathPoints[i - 1];

            beam.SetPosition(0, pathPoints[i - 1]);
            beam.SetPosition(1, pathPoints[i]);
            beam.gameObject.SetActive(true);
        }
        for (int i = pathPoints.Count - 1; i < previewBeams.Count; i++)
        {
            previewBeams[i].gameObject.SetActive(false);
        }
    }

    void HidePreviewBeams()
    {
        for (int i = 0; i < previewBeams.Count; i++)
        {
            previewBeams[i].gameObject.SetActive(false);
        }
    }
    public override void HighlightPositionsTargetableWithAbility()
    {
    }
    void ClearAllHighlights()
    {
        foreach (TargetableObject target in targetsToHighlight)
        {
            if (target != null)
            {
                SetHighlightOnObject(target.gameObject, false);
            }
        }
        ClearTargetsList();
    }
    void ClearTargetsList()
    {
        Dev.Log("GhostRepeatNo", "clearing list");
        targetsToHighlight.Clear();
        distancesToTargets.Clear();
    }

    /// <summary>
    /// Preview beams are separate scene objects, so they are destroyed here, along with the
    /// highlights.
    /// </summary>
    protected void OnDestroy()
    {
        for (int i = 0; i < previewBeams.Count; i++)
        {
            if (previewBeams[i] != null)
            {
                previewBeams[i].gameObject.SetActive(false);
                Destroy(previewBeams[i].gameObject);
            }
        }
        previewBeams.Clear();
        ClearAllHighlights();
    }
}
