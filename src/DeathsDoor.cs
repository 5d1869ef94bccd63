/*
 * Places a portal object on a wall the caster can see, and previews it while aiming. FindWall
 * raycasts from the caster toward the aim point and accepts only a wall whose visible face, half a
 * unit along its forward axis, is reached first by the same collider. The portal is placed at the
 * wall's centre, or one unit forward when the caster is nearer the visible face, and turned to
 * look at that face. The preview object and beam persist only while preview calls keep arriving
 * between fixed steps, and PositionGrabbedByDeathsDoor lets other code find an extra-range door at
 * a cell.
 */
using UnityEngine;
using Wizards;

[CreateAssetMenu(menuName = "Abilities/Death's Door")]
public class DeathsDoor : WizardPreciseAbility
{
	public Material highlightMaterial;

	public GameObject deathDoorPrefab;
 
	GameObject myDoor;

	public GameObject previewPrefab;
	GameObject previewObject;
	bool needPreviewSignal = false;
	bool needPreviewState = false;
	LineRenderer previewBeam;
	public GameObject previewBeamPrefab;

	public GameObject wallcheckerPositive;
	public GameObject wallcheckerNegative;

	/// <summary>
	/// Scans every door under the level container and returns the first one flagged extraRange at
	/// the given cell; otherwise the out value is null.
	/// </summary>
	public static bool PositionGrabbedByDeathsDoor(GridPosition _position, out DeathsDoorObject _grabbingDoor)
	{
		foreach (DeathsDoorObject _door in Managers.Level.levelContainer.GetComponentsInChildren<DeathsDoorObject>())
		{
			if (_door.extraRange && _door.gridPosition == _position)
			{
				_grabbingDoor = _door;
				return true;
			}
		}
		_grabbingDoor = null;
		return false;
	}

	/// <summary>
	/// Fails when no acceptable wall is found or when the portal cell on that wall lies in a
	/// corridor; pointHit is where the ray meets the wall's visible face.
	/// </summary>
	public bool CanTargetPositionFrom(Vector3 _targetPosition, GridPosition _fromPosition, out Vector3 pointHit)
	{
		GameObject wall = FindWall(_fromPosition, _targetPosition, out pointHit);
		if (wall == null)
		{
			return false;
		}

		if (Dev.PositionIsInCorridor(GetGridPositionForPortalOnWall(wall, _fromPosition)))
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// A distance up to range + 0.1 counts as in range; with range 5, 5.08 passes.
	/// </summary>
	bool InRange(Vector3 from, Vector3 to)
	{
		return Vector3.Distance(from, to) <= (range + 0.1f);
	}

	public override bool CanTargetPositionFrom(Vector3 _targetPosition, GridPosition _fromPosition)
	{
		Vector3 pointHit;
		return CanTargetPositionFrom(_targetPosition, _fromPosition, out pointHit);
	}

	GameObject FindWall(GridPosition from, Vector3 to)
	{
		Vector3 point;
		return FindWall(from, to, out point);
	}

	GameObject FindWall(GridPosition from, Vector3 to, out Vector3 positionHit)
	{
		Vector3 start = from.AsVector3() + Dev.bulletOffset;
		Vector3 raisedTarget = to + Dev.bulletOffset;

		RaycastHit _hit;
		// The ray runs from the raised source toward the raised target on the walls-and-doors
		// mask; hits on doors are then rejected by the "Walls" layer check.
		bool hit = Physics.Raycast(start, (raisedTarget - start), out _hit, Dev.maxDistanceInALevel, (int)Layers.WallsAndDoors);
		positionHit = _hit.point;
		if (!hit)
		{
			return null;
		}
		if (_hit.transform.gameObject.layer != LayerMask.NameToLayer("Walls"))
		{
			return null;	
		}

		// A second ray aimed at the wall's visible face must strike the same collider; a different
		// collider in between means a second wall, and that target is refused.
		Vector3 visualWall = GetVisualPositionOfWall(_hit.collider.gameObject) + Dev.bulletOffset;
		RaycastHit _hitVisual;
		if (Physics.Raycast(start, (visualWall - start), out _hitVisual, Dev.maxDistanceInALevel, (int)Layers.WallsAndDoors))
		{
			if (_hitVisual.collider == _hit.collider)
			{
				positionHit = _hitVisual.point;
			}
			else 
			{
				//visible wall should be right in front.  If you've hit "another wall" then there are two walls and it's fucked
				return null;
			}
		}
		else 
		{
			return null;
		}

		return _hit.collider.gameObject;
	}

	protected override void GameplayEffect(Vector3 _position)
	{
		base.GameplayEffect(_position);
		// The door is parented to the level container and told whether the range perk applies
		// before being aligned from the caster's current cell.
		myDoor = Instantiate(deathDoorPrefab, Vector3.zero, Quaternion.identity, Managers.Level.levelContainer);
		myDoor.GetComponent<DeathsDoorObject>().JustCreated(user.HasSpecialPerk("DeathsDoorRange"));
		AlignPortalWithWall(myDoor, user.gridPosition, _position);
	}

	Vector3 GetVisualPositionOfWall(GameObject wall)
	{
		return wall.transform.position + wall.transform.forward * .5f;
	}

	Vector3 GetGridPositionForPortalOnWall(GameObject wall, GridPosition from)
	{
		//wall visual offset is 0.5f forward from centre of wall
		Vector3 visual = GetVisualPositionOfWall(wall);
		Vector3 grid = wall.transform.position;
		if (Vector3.Distance(from.AsVector3(), grid) > Vector3.Distance(from.AsVector3(), visual))
		{
			grid = wall.transform.position + wall.transform.forward;
		}

		return grid;
	}

	void AlignPortalWithWall(GameObject portal, GridPosition from, Vector3 to)
	{
		//align door with wall
		GameObject wall = FindWall(from, to);

		portal.transform.position = GetGridPositionForPortalOnWall(wall, from);
		portal.transform.LookAt(GetVisualPositionOfWall(wall));
	}

	/// <summary>
	/// Empty so that no targetable cells are highlighted for this ability.
	/// </summary>
	public override void HighlightPositionsTargetableWithAbility()
	{
	}

	public override void CommitAbility(Vector3 _position)
	{
		//we dont' actually take the _Position - because we will have already committed the door
		//and _Position will be somewhere inside or near the door
		//both end up being committed..
		base.CommitAbility(_position);
	}

	protected override void StartAction(Vector3 _position)
	{
		base.StartAction(_position);
		DestroyPreview();
		TriggerAnimation();
	}

	/// <summary>
	/// Only runs while this ability is selected; the preview object is reused across calls, and
	/// setting needPreviewSignal keeps it alive through the next FixedUpdate.
	/// </summary>
	public override void WizardPreviewUseOnPosition(Vector3 _targetPosition, GridPosition _sourcePosition)
	{
		if (user.SelectedAbility == this)
		{
			Vector3 pointHit;
			if (CanTargetPositionFrom(_targetPosition, _sourcePosition, out pointHit))
			{
				if (previewObject == null)
				{
					previewObject = Instantiate(previewPrefab, Vector3.zero, Quaternion.identity, Managers.Level.levelContainer);
				}
				AlignPortalWithWall(previewObject, _sourcePosition, _targetPosition);

				CreateBeamBetween(_sourcePosition.AsVector3(), pointHit);
				needPreviewSignal = true;
			}
			else 
			{
				DestroyPreview();
			}
		}
	}

	/// <summary>
	/// Handshake for the preview: needPreviewState holds whether a preview call arrived since the
	/// previous fixed step, and the preview is destroyed on a step that finds it false. Deselecting
	/// the ability or the wizard forces it false, so the preview goes at once.
	/// </summary>
	public override void FixedUpdate()
	{
		base.FixedUpdate();

		if (user.SelectedAbility != this || Managers.Control.GetSelectedWizard() != user)
		{
			needPreviewState = false;
		}
		if (!needPreviewState)
		{
			if (previewObject != null)
			{
				DestroyPreview();
			}
		}
		needPreviewState = needPreviewSignal;
		needPreviewSignal = false;
	}

	void DestroyPreview()
	{
		if (previewObject != null)
		{
			Destroy(previewObject);
		}
		if (previewBeam != null)
		{
			Destroy(previewBeam.gameObject);
		}
	}

	/// <summary>
	/// Only the start is raised by bulletOffset, because the end point is already a hit on the
	/// raised ray.
	/// </summary>
	void CreateBeamBetween(Vector3 _from, Vector3 _to)
	{
		//this is Dev.CreateBeamBetween but i needed the beam stuff so i can destform it

		if (previewBeam == null)
		{
			previewBeam = Dev.InstantiateOrPool(previewBeamPrefab, _from, Quaternion.identity).GetComponent<LineRenderer>();
		}
		previewBeam.enabled = true;

		previewBeam.SetPosition(0, _from + Dev.bulletOffset);
		previewBeam.SetPosition(1, _to);
	}

	protected void OnDestroy()
	{
		DestroyPreview();
	}
}
