/*
 * Single-width breachable door. used doubles as both broken and open. The door is registered in
 * Lists.Doors while enabled. Breaching is allowed only from two fixed tiles on opposite sides and
 * opposite ends of the doorway. Breaking runs UsedBy, which swaps the intact models for broken
 * ones, turns off collision, rebuilds the nav mesh, recalculates sealed rooms and jolts the
 * camera. Each frame Update shows or hides the two breach preview objects depending on editor or
 * game mode, photo mode and sealed rooms. After loading, a broken door redoes only the model swap.
 */
using System.Linq;
using UnityEngine;
using Wizards.Effects;
using Wizards.LevelBuilding;

namespace Wizards.Interactive
{
	public class Door : Interactible, IDoor
	{
		public enum DoorEffect { metal, wood, plastic }
		/// <summary>
		/// Cached in Awake; UsedBy turns it off when the door breaks.
		/// </summary>
		BoxCollider collider;
		public bool broken { get { return used; } }
		public int Width { get { return 1; } }
		public bool IsOpen { get { return used; } }
		/// <summary>
		/// The tile one step along forward, on the far side of the doorway.
		/// </summary>
		public GridPosition OtherSide { get { return (transform.position + transform.forward).AsGridPosition(); } }
		public GridPosition Right { get { return transform.right.AsGridPosition(); } }
		public Vector3 DoorWayPosition { get { return transform.position + transform.forward * 0.5f; } }
		/// <summary>
		/// For a door at the origin facing +z with right +x, the breach vector is (-1,0,0). The
		/// opposite vector is (0,0,1)+(1,0,0) = (1,0,1), the diagonally opposite corner.
		/// </summary>
		public GridPosition BreachFromPosition { get { return (transform.position - transform.right).AsGridPosition(); } }
		public GridPosition OppositeBreachPosition { get { return OtherSide + transform.right.AsGridPosition(); } }
		
		public GameObject breachPreview;
		public GameObject oppositeBreachPreview;
		
		protected override void Awake()
		{
			base.Awake();
			collider = GetComponent<BoxCollider>();
		}
		
		private void Update()
		{
			// In the level editor, only the near-side preview is shown.
			if (Mode.LevelEditor())
			{
				breachPreview.SetActive(true);
				oppositeBreachPreview.SetActive(false);
			}
			else if (Mode.Game() && !Managers.UI.photoMode)
			{
				// The near preview hides once broken, or when the door tile lies in a sealed room
				// that is not a corridor. The far preview checks only OtherSide.
				breachPreview.SetActive(!broken && (!Managers.Rooms.PositionIsInSealedRoom(gridPosition) || Dev.PositionIsInCorridor(gridPosition)));
				oppositeBreachPreview.SetActive(!broken && !Managers.Rooms.PositionIsInSealedRoom(OtherSide));
			}
			else
			{
				breachPreview.SetActive(false);
				oppositeBreachPreview.SetActive(false);
			}
		}
		
		public bool BreakThroughDoor(GridPosition _currentPosition, GridPosition _nextPosition)
		{
			if (broken)
			{
				return false;
			}
			// Breaks only when this door lies between the two steps, and then plays effects from
			// the mover's current tile.
			if (this.IsBetweenPositions(_currentPosition, _nextPosition))
			{
				BreakFromPosition(_currentPosition, true);
				return true;
			}
			return false;
		}
		
		public override bool GiveWizardOurAbilityIfTheyCanUseUsFromHere(Wizards.People.Wizard wizard, GridPosition position)
		{
			if (base.GiveWizardOurAbilityIfTheyCanUseUsFromHere(wizard, position))
			{
				// On success the wizard turns to face the door at once.
				wizard.InstantFacePosition(transform.position);
				return true;
			}
			return false;
		}
		 
		public override bool CanTargetPositionFrom(GridPosition targetPosition, GridPosition fromPosition)
		{
			if (!used)
			{
				// Only the door tile and OtherSide are valid targets, and only while the door is
				// intact.
				if (targetPosition == gridPosition || targetPosition == OtherSide)
				{
					return InteractingIsAllowedFromAndTo(fromPosition, targetPosition);
				}
			}
			return false;
		}
		
		public override bool InteractingIsAllowedFromAndTo(GridPosition _fromPosition, GridPosition _targetPosition)
		{
			// The target is ignored. Standing on BreachFromPosition needs the door tile free of
			// solid targets, and standing on OppositeBreachPosition needs OtherSide free. Any
			// other tile fails.
			if (_fromPosition == BreachFromPosition)
			{
				return Dev.SolidTargetAtPosition(gridPosition, false) == null;
			}
			else if (_fromPosition == OppositeBreachPosition)
			{
				return Dev.SolidTargetAtPosition(OtherSide, false) == null;
			}
			return false;
		}
		
		public GridPosition GetPostBreachPosition(Vector3 _userPosition)
		{
			// Returns whichever of the door tile and OtherSide is nearer on the ground. A tie goes
			// to OtherSide because the comparison is strict.
			return
			(
				Dev.GroundDistance(_userPosition, transform.position) < Dev.GroundDistance(_userPosition, OtherSide.AsVector3())
				?  transform.position.AsGridPosition()
				: OtherSide
			);
		}
		
		protected override void OnEnable()
		{
			base.OnEnable();
			Lists.Doors.Add(this);
		}
		
		protected override void OnDisable()
		{
			base.OnDisable();
			Lists.Doors.Remove(this);
		}
		
		public void TriggerBreachFX(GridPosition _position)
		{
			// Only the first child effect tagged BreachFX is used; without one, nothing plays.
			OneShotParticleEffect _fx = GetComponentsInChildren<OneShotParticleEffect>().FirstOrDefault(p => p.gameObject.CompareTag("BreachFX"));
			if (_fx != null)
			{
				// When the breach point is nearer OtherSide, the effect moves there and turns 180
				// degrees to face back through the door.
				bool _breachSideOtherSide = Vector3.Distance(OtherSide.AsVector3(), _position.AsVector3()) < Vector3.Distance(transform.position, _position.AsVector3());
				if (_breachSideOtherSide)
				{
					_fx.transform.position = OtherSide.AsVector3();
					_fx.transform.Rotate(0, 180, 0);
				}
				_fx.Play();
			}
		}
		
		public override void UsedBy(Wizards.People.Person person)
		{
			// Breaking an already broken door does nothing, so effects and rebuilds run once.
			if (!broken)
			{
				base.UsedBy(person);
				SwapModels();
				collider.enabled = false;
				// The nav mesh is rebuilt before sealed rooms are recalculated.
				Dev.RebuildNavMesh();
				Managers.Rooms.RecalculateSealedRooms();
				Managers.Camera.BreachJolt(-transform.forward);
			}
		}

		public void BreakFromPosition(GridPosition _position, bool _playEffects = false)
		{
			if (!broken)
			{
				// A break caused by movement has no user, so null is passed on to the base.
				UsedBy(null);
				if (_playEffects)
				{
					ArtTile _artTile = GetComponentInChildren<ArtTile>();
					// The break effect needs a child ArtTile with a muzzle; without one the door
					// breaks with no effect.
					if (_artTile != null && _artTile.GetMuzzle() != null)
					{
						bool _breachSideOtherSide = Vector3.Distance(OtherSide.AsVector3(), _position.AsVector3()) < Vector3.Distance(transform.position, _position.AsVector3());
						Managers.Effects.CreateDoorBreakEffect(_artTile.doorType, _artTile.GetMuzzle(), _breachSideOtherSide);
					}
				}
			}
		}
		
		/// <summary>
		/// Renderers tagged DoorWhole are hidden and those tagged DoorBroken are shown; others stay
		/// as they are. All colliders, including those on this object, are disabled.
		/// </summary>
		void SwapModels()
		{
			System.Array.ForEach(GetComponentsInChildren<Renderer>(), _renderer =>
			{
				if (_renderer.gameObject.CompareTag("DoorWhole"))
				{
					_renderer.enabled = false;
				}
				else if (_renderer.gameObject.CompareTag("DoorBroken"))
				{
					_renderer.enabled = true;
				}
			});
			System.Array.ForEach(GetComponentsInChildren<Collider>(), _collider =>
			{
				_collider.enabled = false;
			});
		}

		public override void FinishLoadingData()
		{
			base.FinishLoadingData();
			// Loading restores used without calling UsedBy, so the broken models have to be
			// swapped here.
			if (broken)
				SwapModels();
		}
	}
}
