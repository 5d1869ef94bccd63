/*
 * AreaShield protects ground tiles within a square range of its own tile, provided no wall or door
 * lies between, and only while it is active. ShieldDrone builds on it. After Configure sets a
 * target and an owner, FlyToTarget moves the drone onto the target. From then on, LateUpdate keeps
 * it on the target and, on every frame it is not moving, lays pooled edge colliders and beams
 * along the border of the shielded area. Update switches the shield off while moving or while the
 * target is off the ground, and sends the drone back to its owner once the target is gone or dead;
 * the predicted queue action also sends it back. Target and owner are saved as instance ids and
 * resolved in FinishLoadingData.
 */
using UnityEngine;
using Wizards.Animation;
using Wizards.People;
using Wizards.AI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Wizards.Interactive;
using Wizards.SaveSystem;

namespace Wizards.Interactive
{
	/// <summary>
	/// Area shield that follows a person.
	/// </summary>
	public class AreaShield : ActiveObject
	{
		/// <summary>
		/// How many tiles around the drone is protected.
		/// </summary>
		public int shieldRange;

		/// <summary>
		/// Whether the shield is currently active.
		/// </summary>
		[System.NonSerialized]
		public bool active;


		public override int InitialArmour { get { return 0; } }
		public override int stability { get { return 0; } }


		/// <summary>
		/// Gets whether this drone is shielding a given grid position.
		/// </summary>
		public bool ContainsPosition(GridPosition _testPosition)
		{
			if (active)
			{
				// A square test: with shieldRange 2 at tile (5,5), tile (7,3) passes both axis
				// checks and tile (8,5) fails; ground and wall checks follow.
				if (Mathf.Abs(gridPosition.x - _testPosition.x) <= shieldRange)
				{
					if (Mathf.Abs(gridPosition.z - _testPosition.z) <= shieldRange)
					{
						if (Dev.PositionIsOnGround(_testPosition))
						{
							return Dev.NoWallsOrDoorsBetween(gridPosition, _testPosition);
						}
					}
				}
			}

			return false;
		}


		public void GetShieldedPositions(HashSet<GridPosition> _shieldedPositions)
		{
			// The caller's set is cleared and reused, so no new set is made per call.
			_shieldedPositions.Clear();

			// Scans the (2·range+1)² square, 9 tiles for range 1, and each tile is still filtered
			// by ContainsPosition.
			for (int _x = gridPosition.x - shieldRange; _x <= gridPosition.x + shieldRange; ++_x)
			{
				for (int _z = gridPosition.z - shieldRange; _z <= gridPosition.z + shieldRange; ++_z)
				{
					GridPosition _position = new GridPosition(_x, _z);
					if (ContainsPosition(_position))
					{
						_shieldedPositions.Add(_position);
					}
				}
			}
		}
	}
}
namespace Wizards.Interactive
{
	public class ShieldDrone : AreaShield
	{
		public GameObject colliderPrefab;
		private HashSet<GridPosition> shieldedPositions = new HashSet<GridPosition>();
		/// <summary>
		/// myColliders and myBeams grow together and are indexed in step, so entry i of each marks
		/// the same shield edge.
		/// </summary>
		private List<GameObject> myColliders = new List<GameObject>();
		public ShieldDroneBeam beamPrefab;
		private List<ShieldDroneBeam> myBeams = new List<ShieldDroneBeam>();
		public float delayBeforeMoving = 0.7f;
		public float moveSpeed;
		public float moveTime;
		public AnimationCurve moveCurve;
		private PersonAnimator myAnimator;
		/// <summary>
		/// Persons of these class names are never ranked as targets.
		/// </summary>
		private static readonly List<string> ignoreClassNames = new List<string>() { "Reactor Chaser" };

		private Person target;
		private Person owner;

		private bool moving;	// Will be set false when movement is complete.

		public AudioClip deactivateSound;
		public AudioClip activateSound;
		public AudioClip travelSound;
		public AudioClip collectSound;


		/// <summary>
		/// Heuristic to determine whether a position contains a viable target for the drone to attach to.
		/// </summary>
		public static int RankTargetAtPosition(GridPosition _targetPosition, Person _owner)
		{
			// A score of 0 means unusable; higher scores are better targets.
			if (Lists.ShieldDrones.Any(_drone => _drone.gridPosition == _targetPosition))
			{
				// Can't move to where a drone already was because it will collide with the arriving one.
				return 0;
			}

			Person _person = Dev.SolidTargetAtPosition(_targetPosition) as Person;
			if (_person != null && !ignoreClassNames.Contains(_person.classSO.className))
			{
				if (_owner.GetFriendlyTargetsList().Contains(_person))
				{
					// Cost dominates and health breaks ties: cost 3 with 4 health scores 296 and
					// beats cost 2 with 1 health at 199; the owner, when not a friendly target,
					// scores only 1.
					return _person.classSO.placementCost * 100 - _person.currentHealth;
				}
				else if (_person == _owner)
				{
					return 1;
				}
			}
			return 0;
		}


		public override Vector3 ActionButtonPosition { get { return transform.position + Vector3.up; } }


		protected override void OnEnable()
		{
			base.OnEnable();
			Lists.ShieldDrones.Add(this);
		}


		protected override void OnDisable()
		{
			base.OnDisable();
			Lists.ShieldDrones.Remove(this);
		}


		protected override void Awake()
		{
			base.Awake();
			myAnimator = new PersonAnimator(GetComponentInChildren<Animator>());
		}


		/// <summary>
		/// The colliders and beams are instantiated without a parent, so they must be destroyed
		/// here along with the drone.
		/// </summary>
		private void OnDestroy()
		{
			foreach (GameObject _collider in myColliders)
			{
				if (_collider != null)
				{
					_collider.SetActive(false);
					Destroy(_collider);
				}
			}
			myColliders.Clear();

			foreach (ShieldDroneBeam _beam in myBeams)
			{
				if (_beam != null)
				{
					_beam.gameObject.SetActive(false);
					Destroy(_beam.gameObject);
				}
			}
			myBeams.Clear();
		}


		public virtual void Configure(Person _target, Person _owner)
		{
			target = _target;
			owner = _owner;
			// Reset so that FlyToTarget is allowed to start.
			moving = false;
			myAnimator.SetTrigger("spawn");
		}


		public void FlyToTarget()
		{
			// Prevents two movement coroutines from driving the transform at once.
			if (moving)
			{
				Dev.LogError("ShieldDrone", "Cannot FlyToTarget, already moving");
				return;
			}
			StartCoroutine(FlyToTargetRoutine());
		}


		private IEnumerator FlyToTargetRoutine()
		{
			moving = true;

			// Look at target
			Vector3 _pos = target.transform.position;
			// Y is flattened so the drone turns only about the vertical axis.
			_pos.y = transform.position.y;
			transform.LookAt(_pos);
			// Reserves turn time for the pause before moving plus 0.1 s.
			Managers.Turn.UnitIsActingFor(delayBeforeMoving + 0.1f);

			// Remember where we started from.
			Vector3 _originalPosition = transform.position;
			float _secondsMoving = 0;

			// Compared by grid tile; on the same tile the flight is skipped.
			if (transform.position.AsGridPosition() != target.transform.position.AsGridPosition())
			{
				yield return new WaitForSeconds(delayBeforeMoving);
				myAnimator.SetBool("run", true);
				Managers.Sound.PlaySound(travelSound, transform.position);

				while (moving)
				{
					_secondsMoving += Time.deltaTime;
					// With moveTime 0.5, after 0.25 s t is 0.5 and the curve picks how far along
					// the line the drone is; the clamp lands the final frame exactly at t = 1, and
					// the end point is the target's current position each frame.
					float _t = Mathf.Clamp01(_secondsMoving / moveTime);

					transform.position = Vector3.Lerp(_originalPosition, target.transform.position, moveCurve.Evaluate(_t));

					if (_t >= 1)
					{
						moving = false;
						myAnimator.SetBool("run", false);
					}

					// Tells the turn manager every frame that a unit is still acting during the
					// flight.
					Managers.Turn.UnitIsActingSignal();
					yield return null;
				}
			}
			else
			{
				// No time needed to fly to the same position.
				moving = false;
			}

			Managers.Sound.PlaySound(activateSound, transform.position);
		}


		IEnumerator ReturnToOwnerRoutine()
		{
			// Setting moving stops Update from starting this routine again and stops LateUpdate
			// from snapping back to the target.
			moving = true;

			// With no living owner the drone skips the flight and despawns where it is.
			if (owner != null && owner.Alive())
			{
				bool _movingToOwner = transform.position.AsGridPosition() != owner.transform.position.AsGridPosition();

				Managers.Sound.PlaySound(deactivateSound, transform.position);

				// Hides every edge collider and beam at once, so the shield vanishes as soon as
				// the recall starts.
				for (int i = 0; i < myColliders.Count; ++i)
				{
					myColliders[i].SetActive(false);
					myBeams[i].gameObject.SetActive(false);
				}

				if (_movingToOwner)
				{
					myAnimator.SetBool("run", true);
					transform.LookAt(owner.transform.position);

					Vector3 _originalPosition = transform.position;
					float _secondsMoving = 0;

					Managers.Sound.PlaySound(travelSound, transform.position);
					while (_movingToOwner)
					{
						_secondsMoving += Time.deltaTime;
						float _t = Mathf.Clamp01(_secondsMoving / moveTime);

						transform.position = Vector3.Lerp(_originalPosition, owner.transform.position, moveCurve.Evaluate(_t));

						if (_t >= 1)
						{
							_movingToOwner = false;
							myAnimator.SetBool("run", false);
						}

						Managers.Turn.UnitIsActingSignal();
						yield return null;
					}
				}
			}

			myAnimator.SetTrigger("despawn");
			myAnimator.SetTrigger("interrupt");
			Managers.Sound.PlaySound(collectSound, transform.position);

			// Reserves 1.25 s, a little longer than the 1.2 s wait before the object is removed.
			Managers.Turn.UnitIsActingFor(1.25f); // Extra time on top of destroying coroutine.
			yield return new WaitForSeconds(1.2f);
			gameObject.SetActive(false);
			Destroy(gameObject);
		}


		protected override void Update()
		{
			base.Update();
			// The shield is active only when not moving and, if there is a target, only while that
			// target is on the ground.
			active = !moving;

			if (target != null)
			{
				if (!target.IAmOnGround())
				{
					active = false;
				}
			}

			// When the person disappears, automatically return to owner.
			if (!moving)
			{
				// Because ReturnToOwnerRoutine sets moving at once, this recall starts only once.
				if (target == null || !target.Alive())
				{
					StartCoroutine(ReturnToOwnerRoutine());
				}
			}
		}


		void LateUpdate()
		{
			if (!moving)
			{
				// Snaps onto the target whenever the ground distance exceeds 0.01, turning to face
				// it and playing the run animation that frame.
				if (target != null && target.Alive() && Dev.GroundDistance(transform.position, target.transform.position) > 0.01f)
				{
					Vector3 _pos = target.transform.position;
					_pos.y = transform.position.y;
					transform.LookAt(_pos);

					transform.position = target.transform.position;
					myAnimator.SetBool("run", true);
				}
				else
				{
					myAnimator.SetBool("run", false);
				}

				// Shield objects are placed only while the drone is not moving.
				PlaceShieldObjects();
			}
		}


		private void PlaceShieldObjects()
		{
			GetShieldedPositions(shieldedPositions);

			int _nextColliderIndex = 0;
			// Each cardinal neighbour outside the set, with no wall or door between, is a border
			// edge; for example, a range-0 drone alone on open ground gets 4 edges. Each edge gets
			// one collider at the tile facing the neighbour and one beam from 1.8 above the drone
			// to the edge midpoint.
			foreach (GridPosition _shieldedPosition in shieldedPositions)
			{
				foreach (GridPosition _direction in Dev.cardinalDirections)
				{
					GridPosition _neighbour = _shieldedPosition + _direction;
					if (!shieldedPositions.Contains(_neighbour) && Dev.NoWallsOrDoorsBetween(_shieldedPosition, _neighbour))
					{
						// The pools grow only when a frame needs more edges than any earlier
						// frame, and they never shrink.
						if (myColliders.Count <= _nextColliderIndex)
						{
							myColliders.Add(Instantiate(colliderPrefab));
							myBeams.Add(Instantiate(beamPrefab));
						}

						myColliders[_nextColliderIndex].transform.position = _shieldedPosition.AsVector3();
						myColliders[_nextColliderIndex].transform.LookAt(_neighbour.AsVector3());
						myColliders[_nextColliderIndex].SetActive(true);

						myBeams[_nextColliderIndex].PlaceLine(transform.position + Vector3.up * 1.8f, (_shieldedPosition.AsVector3() + _neighbour.AsVector3()) / 2.0f);
						myBeams[_nextColliderIndex].gameObject.SetActive(true);
						++_nextColliderIndex;
					}
				}
			}

			// Pooled objects left over from a larger earlier shield are hidden rather than
			// destroyed.
			for (int i = _nextColliderIndex; i < myColliders.Count; ++i)
			{
				myColliders[i].SetActive(false);
				myBeams[i].gameObject.SetActive(false);
			}
		}


		/// <summary>
		/// Gets a queue entry to perform this drone's action next turn (when the owner moves).
		/// Spawning the queue entry has no side-effects. The caller should spawn several and choose one to use
		/// because it's good for players to be able to switch targets after seeing how things play out.
		/// </summary>
		/// <returns>The predicted action.</returns>
		public IActionQueueEntry GetPredictedAction()
		{
			return new PredictedActionQueueEntry(this);
		}


		/// <summary>
		/// Holds only the drone reference, so making one has no effect until PerformAction runs.
		/// </summary>
		private struct PredictedActionQueueEntry : IActionQueueEntry
		{
			private readonly ShieldDrone drone;


			public PredictedActionQueueEntry(ShieldDrone _drone)
			{
				drone = _drone;
			}


			public bool PerformAction()
			{
				// A destroyed or missing drone counts as done so the queue can carry on.
				if (drone != null && drone.gameObject != null)
				{
					return drone.PerformPredictedAction();
				}
				return true;
			}
		}


		/// <summary>
		/// Performs the action that this drone predicted it would perform.
		/// The drone is set to return to its owner.
		/// </summary>
		/// <returns>true if the action completed.</returns>
		private bool PerformPredictedAction()
		{
			// Returns true at once; the return flight then runs on as a coroutine.
			StartCoroutine(ReturnToOwnerRoutine());
			return true;
		}


		public override void SaveData(IDataBlockRecorder writer)
		{
			base.SaveData(writer);
			writer.WriteComment("ShieldDrone");
			// No key is written for a missing target or owner; LoadData then falls back to -1.
			if (target != null)
			{
				writer.WriteData("target", target.InstanceID);
			}
			if (owner != null)
			{
				writer.WriteData("owner", owner.InstanceID);
			}
		}


		/// <summary>
		/// These hold the saved ids from LoadData until FinishLoadingData turns them into persons.
		/// </summary>
		private int loadedTargetID = -1;
		private int loadedOwnerID = -1;

		public override void LoadData(DataBlock data)
		{
			base.LoadData(data);
			loadedTargetID = data.GetIntValueOrDefault("target", -1);
			loadedOwnerID = data.GetIntValueOrDefault("owner", -1);
		}


		public override void FinishLoadingData()
		{
			base.FinishLoadingData();
			target = Lists.GetPersonByInstanceID(loadedTargetID);
			owner = Lists.GetPersonByInstanceID(loadedOwnerID);

			// Rebuilds the edge colliders and beams right after loading instead of waiting for
			// LateUpdate.
			PlaceShieldObjects();
		}
	}
}
