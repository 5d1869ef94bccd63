/*
 * Runs a reinforcement door that releases units from a prefab queue, one queue entry per turn,
 * until it is sealed, blocked, locked or out of spawns. A null entry in spawnQueue means the door
 * waits that turn. StartOfLevel rebuilds the queue from the difficulty options, or reorders it for
 * friendly finale doors. Update runs every frame: it refreshes whether any wizard has been seen,
 * the door lights, the count sprite, the blocked-reinforcement tally and the preview ghost of the
 * next unit. SpawnEnemyIfPossible, reached through PerformAction, consumes entries and advances
 * nextSpawnIndex. SaveData and LoadData store the queue by prefab name together with the spawn
 * progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;
using Wizards.AI;
using Wizards.Dialog.Speech;
using Wizards.People;
using Wizards.SaveSystem;
using Wizards.TileSprite;
namespace Wizards.Interactive
{
	public class EnemyDoor : Interactible, IActionQueueEntry, InfoPanelMouseOver{

		/// <summary>
		/// Sealing is the inherited used flag, so a door counts as sealed once it has been used.
		/// </summary>
		public bool IsSealed 
		{
			get { return used; }
		}

		/// <summary>
		/// Unsealable doors, friendly doors and doors that are already sealed cannot be sealed.
		/// </summary>
		public bool CanBeSealed 
		{
			get { return !unsealable && !spawnFriendly && !used; }
		}

		[FormerlySerializedAs("totalEnemiesToSpawn")]
		public int totalEnemiesToSpawnInNormalMode = 3;
		/// <summary>
		/// -1 means no hard-mode value was set. StartOfLevel replaces it with Math.Min(99, normal *
		/// 3), so a normal count of 3 gives 9 and a normal count of 40 gives 99.
		/// </summary>
		public int totalEnemiesToSpawnInHardMode = -1;
		
		public int TotalEnemiesToSpawn
		{
			get {
				// Friendly doors ignore the reinforcement difficulty option. Other doors use the
				// hard-mode total only under the increased option, and only when the level does
				// not ignore difficulty.
				if (spawnFriendly)
				{
					return totalEnemiesToSpawnInNormalMode;
				}
				if(Managers.Options.reinforcementTotal == Difficulty.ReinforcementTotal.increased && !IgnoreReinforcementDifficulty)
				{
					return totalEnemiesToSpawnInHardMode;
				}
				return totalEnemiesToSpawnInNormalMode;
            }
		}
		
		[Header("Enemy Door")]
		public bool unsealable;
		public bool spawnFriendly;
		public bool useBlinkOutOrder;
		/// <summary>
		/// Index into spawnQueue. IncrementSpawnIndex wraps it back to zero at the end of the
		/// queue.
		/// </summary>
		protected int nextSpawnIndex;
		/// <summary>
		/// Counts real spawns and also spawns skipped because the door was blocked, so both use up
		/// the door's total.
		/// </summary>
		protected int enemiesSpawnedSoFar;
		/// <summary>
		/// Set once this door has used its action for the turn. Only ResetSpawnFlag clears it.
		/// </summary>
		private bool spawnedThisTurn;
		private Animator doorAnimator;
		/// <summary>
		/// Last light state applied to the tagged children. UpdateActiveLight toggles them only
		/// when the state changes.
		/// </summary>
		private bool currentActive;
		public GameObject sealedEffectsPrefab;
		protected GameObject mySealedEffects;
		public Material previewMaterial;
		private DoorPreview preview;
		/// <summary>
		/// Stays false until some wizard is SeenByAI. Until then WillSpawnEnemy is false and
		/// SpawnEnemyIfPossible does nothing.
		/// </summary>
		private bool anyWizardSeen;
		/// <summary>
		/// Running total of remaining spawns reported as blocked. It is added to and subtracted
		/// from in PreventReinforcements.
		/// </summary>
		public int reinforcementsPreventedCount { get; private set; }

		[Header("Runtime Config")]
		public List<PrefabSaveBehaviour> spawnQueue;
		public bool AnyEnemiesLeftToSpawn => EnemiesLeftToSpawn > 0;
		protected int EnemiesLeftToSpawn => TotalEnemiesToSpawn - enemiesSpawnedSoFar;
		/// <summary>
		/// Clamped at zero because EnemiesLeftToSpawn goes negative when more have spawned than the
		/// current total allows.
		/// </summary>
		public int EnemiesBlocked => IsSealed && !spawnFriendly
			? Mathf.Max(0, EnemiesLeftToSpawn)
			: 0;
		private bool IgnoreReinforcementDifficulty => Managers.Level.ignoreReinforcementDifficulty;

		public bool locked;
		private bool CanCheckSpawn => ShowCount && !spawnedThisTurn;
		protected bool ShowCount => CanSpawnMore;
		/// <summary>
		/// A null entry at the current index is a waiting turn, so the door shows as active only
		/// when a real unit is next, a wizard has been seen and nothing blocks the tile.
		/// </summary>
		public bool WillSpawnEnemy => CanSpawnMore && spawnQueue[nextSpawnIndex] != null && anyWizardSeen && !IsBlocked();
		public bool CanSpawnMore => !IsSealed && spawnQueue.HasIndex(nextSpawnIndex) && !InSealedRoom() && !locked && AnyEnemiesLeftToSpawn;
		/// <summary>
		/// Uses Unity's object truth test, so both null and destroyed prefabs give null.
		/// </summary>
		public Person NextSpawn => AnyEnemiesLeftToSpawn && spawnQueue.HasIndex(nextSpawnIndex) && spawnQueue[nextSpawnIndex]
			? spawnQueue[nextSpawnIndex].GetComponent<Person>()
			: null;

		private Transform spriteAnchor;
		private bool reinforcementsPrevented;


		private void Start()
		{
			// The blink out order is applied only when spawnFriendly and useBlinkOutOrder are both
			// set. Any other combination with the flag on is just logged.
			if (useBlinkOutOrder && !spawnFriendly) {
				Dev.LogError("EnemyDoor", "Config error: useBlinkOutOrder=true but spawnFriendly=false, will NOT use blink out order");
			}
			anyWizardSeen = false;
			// anyWizardSeen is false here, so WillSpawnEnemy is false and currentActive starts
			// true. This mismatch makes the next call apply the inactive light state to the tagged
			// children.
			currentActive = !WillSpawnEnemy;
			UpdateActiveLight();

			if (unsealable) {
				Array.ForEach(GetComponentsInChildren<Renderer>(), _renderer => {
					if (_renderer.gameObject.CompareTag("DoorWhole")) {
						_renderer.enabled = false;
					}
				});
			}

			// If several children carry the tag, the last one found wins. If none do,
			// ShowCountAboveDoor falls back to a default offset above the door.
			Array.ForEach(GetComponentsInChildren<Transform>(), _transform => {
				if (_transform.gameObject.CompareTag("SpriteAnchor")) {
					spriteAnchor = _transform;
					Dev.DestroyChildren(spriteAnchor);
				} // note could be none
			});
}

		public void StartOfLevel()
		{
			reinforcementsPrevented = false;
			reinforcementsPreventedCount = 0;
			if(totalEnemiesToSpawnInHardMode == -1)
			{
				totalEnemiesToSpawnInHardMode = Math.Min(99, totalEnemiesToSpawnInNormalMode * 3);
            }
			// The queue is copied before clearing because each branch below rebuilds spawnQueue
			// from this copy.
			var oldSpawnQueue = new List<PrefabSaveBehaviour>(spawnQueue);
			spawnQueue.Clear();
			if (spawnFriendly && useBlinkOutOrder) {
				spawnQueue = GenerateFinaleSpawnQueue(oldSpawnQueue);
			}
			else if (!spawnFriendly && Managers.Options.reinforcementArrival == Difficulty.ReinforcementArrival.later &&
				!IgnoreReinforcementDifficulty)
			{
				// Under later arrival one leading wait turn is added, delaying every spawn by a
				// turn: [A, null, B] becomes [null, A, null, B].
				spawnQueue.Add(null);
				spawnQueue.AddRange(oldSpawnQueue);	
			}
			else
			{
				// Under earlier arrival, the first null in each run of nulls is dropped and the
				// flag resets at every real entry. [null, null, A, null, B] becomes [null, A, B].
				// In the other modes every null is kept.
				var prefabSaveBehaviourCheck = false;
				foreach (var spawn in oldSpawnQueue)
				{
					if (spawn == null)
					{
						if (!spawnFriendly && Managers.Options.reinforcementArrival == Difficulty.ReinforcementArrival.earlier &&
							!IgnoreReinforcementDifficulty && !prefabSaveBehaviourCheck)
						{
							prefabSaveBehaviourCheck = true;
						}
						else
						{
							spawnQueue.Add(null);
						}
					}
					else
					{
						prefabSaveBehaviourCheck = false;
						spawnQueue.Add(spawn);
					}
				}
			}
		}
		
		
		
		
		/// <summary>
		/// With no blink out order recorded, the list is shuffled in place and returned as is.
		/// Otherwise non-wizard entries keep their slots. Each wizard slot takes the next wizard
		/// from BlinkOutOrder if that wizard is still unplaced, else the first unplaced wizard. For
		/// queue [W1, X, W2] and order [W2, W3], the result is [W2, X, W1].
		/// </summary>
		private static List<PrefabSaveBehaviour> GenerateFinaleSpawnQueue(List<PrefabSaveBehaviour> _oldSpawnQueue) {
			Dev.Log("SpawnListShuffle", "GenerateFinaleSpawnQueue");
			if (Managers.Progress.BlinkOutOrder == null || Managers.Progress.BlinkOutOrder.Count < 1) {
				Dev.Log("SpawnListShuffle", "Pre shuffle, 0 is", _oldSpawnQueue[0]);
				Dev.ShuffleList(_oldSpawnQueue);
				Dev.Log("SpawnListShuffle", "Shuffled list, 0 is", _oldSpawnQueue[0]);
				return _oldSpawnQueue;
			}

			var remainingWizards = _oldSpawnQueue.Select(prefab => GetWizardName(prefab)).Where(c => c != CharacterNames.None).ToList();
			 
			var newQueue = new List<PrefabSaveBehaviour>(_oldSpawnQueue.Count);
			var blinkOutIndex = 0;
			foreach (var prefab in _oldSpawnQueue) {
				if (GetWizardName(prefab) == CharacterNames.None) {
					newQueue.Add(prefab);
					continue;
				}
				var found = false;
				if (blinkOutIndex < Managers.Progress.BlinkOutOrder.Count)
				{
					var nextWizard = Managers.Progress.BlinkOutOrder[blinkOutIndex];
					blinkOutIndex++;
					if (remainingWizards.Contains(nextWizard))
					{
						found = true;
						newQueue.Add(GetWizardPrefab(nextWizard));
						remainingWizards.Remove(nextWizard);
					}
				}
				if (!found && remainingWizards.Count > 0)
				{
					newQueue.Add(GetWizardPrefab(remainingWizards[0]));
					remainingWizards.RemoveAt(0);
				}
			}
			return newQueue;
		}
		/// <summary>
		/// Returns None for null entries and for prefabs without a Wizard component.
		/// </summary>
		private static CharacterNames GetWizardName(PrefabSaveBehaviour _prefab)
		{
			if (_prefab != null) {
				var component = _prefab.GetComponent<Wizard>();
				if (component != null) {
					return component.classSO.character;
				}
			}
			return CharacterNames.None;
		}
		/// <summary>
		/// Returns the first saveable prefab whose Wizard has this character, or null if there is
		/// none.
		/// </summary>
		private static PrefabSaveBehaviour GetWizardPrefab(CharacterNames _character)
		{
			return Managers.Save.saveablesList.FirstOrDefault(_prefab => {
				var component = _prefab.GetComponent<Wizard>();
				return component != null && component.classSO.character == _character;
			});
		}
		/// <summary>
		/// The ghost is deactivated first because Unity's Destroy only takes effect at the end of
		/// the frame.
		/// </summary>
		protected void DestroyPreview() {
			if (preview != null) {
				preview.gameObject.SetActive(false);
				Destroy(preview.gameObject);
				preview = null;
			}
		}
		private bool InSealedRoom() => Managers.Rooms.PositionIsInSealedRoom(transform.position);

		/// <summary>
		/// Counts the consecutive null entries from the current index without wrapping. For [null,
		/// null, A] at index 0 the result is 2. It is 0 when a unit is next.
		/// </summary>
		protected int TurnsUntilNextSpawn()
		{
			var index = nextSpawnIndex;
			var nextSpawnInTurns = 0;
			while (index < spawnQueue.Count && spawnQueue[index] == null) {
				nextSpawnInTurns++;
				index++;
			}
			return nextSpawnInTurns;
		}
		protected virtual void ShowCountAboveDoor()
		{
			Vector3 location;
			if (spriteAnchor == null) {
				location = transform.TransformPoint(TileSpriteManager.DefaultVerticalOffset);
			}
			else {
				location = spriteAnchor.position;
			}

			// The number shows remaining spawns when a unit is next, otherwise the turns left
			// until the next arrival.
			if (ShowCount) {
				var countToShow = spawnQueue[nextSpawnIndex] != null ? EnemiesLeftToSpawn : TurnsUntilNextSpawn();
				Managers.TileSprite.PlaceTileCount(GetTileSpriteType(), countToShow, location, location + transform.forward);
			} else {
				Managers.TileSprite.PlaceTileSprite(GetTileSpriteType(), location, location + transform.forward);
			}

		}

		protected virtual void Update()
		{
			// Not refreshed while a turn preview is active, so previewing moves cannot change
			// whether the door activates.
			if (!Managers.Turn.ActivePreview()) {
				anyWizardSeen = Lists.Wizards.Any(_wiz => _wiz.SeenByAI);
			}
			UpdateActiveLight();

			// Only unsealed doors placed directly under the level container that still have spawns
			// left are processed. Every other door loses its ghost.
			if (!IsSealed && transform.parent == Managers.Level.levelContainer && AnyEnemiesLeftToSpawn) {

				if (!spawnFriendly) {
					// Called every frame, but PreventReinforcements only acts when the blocked
					// state changes.
					PreventReinforcements(IsBlocked());
					if (!IsBlocked()) {
						ShowCountAboveDoor();
					}
				}

				// Once the door has spawned during the enemy turn, the ghost is not shown again
				// until the next turn.
				var delayUntilNextTurn = Managers.Turn.IsEnemyTurn() && spawnedThisTurn;
				if (WillSpawnEnemy && !delayUntilNextTurn) {
					var nextSpawnPerson = spawnQueue[nextSpawnIndex].GetComponent<Person>();
					// The ghost is rebuilt only when the class of the next unit changes, not every
					// frame.
					if (preview == null || preview.classSO != nextSpawnPerson.classSO) {
						DestroyPreview();
						preview = CreatePreviewGhost(nextSpawnPerson);
					}
				} else {
					DestroyPreview();
				}
			} else {
				DestroyPreview();
			}
		}
		/// <summary>
		/// The person is instantiated as a child of the door and converted into a preview with the
		/// preview material.
		/// </summary>
		protected virtual DoorPreview CreatePreviewGhost(Person _person) => DoorPreview.CreateFromPerson(Instantiate(_person, transform), previewMaterial, true);
		private TileSpriteType GetTileSpriteType() => WillSpawnEnemy ? TileSpriteType.SealDoorActive : TileSpriteType.SealDoorInactive;

		public virtual void ShowInfoPanel()
		{
			if (!IsSealed && transform.parent == Managers.Level.levelContainer && AnyEnemiesLeftToSpawn) {
				var color = Managers.TileSprite.GetConfigForType(GetTileSpriteType()).color.WithChangedAlpha(1f);
				if (spawnFriendly) {
					if (WillSpawnEnemy) {
						Managers.UI.ShowInfoPanel("Nice Door", "Something about this one seems pleasant.");
					}
				} else if(locked) {
					Managers.UI.ShowInfoPanel("Ominous Door", "No enemies are planning to come through this door... yet.");
                }
				else {
					var titleText = "Reinforcement Door";
					if (unsealable) {
						titleText = "Unsealable " + titleText;
					}
					if(IsBlocked()) {
						Managers.UI.ShowInfoPanel(titleText, "This door is blocked, no reinforcements can enter.");
                    } else if (unsealable) {
						Managers.UI.ShowInfoPanel(titleText, "This door cannot be sealed.");
					} else {
						Managers.UI.ShowInfoPanel(titleText, "Seal this door to stop reinforcements.");
					}
				}

				// The arrival line is shown only when the door is unblocked. It names the next
				// unit, or the number of turns until it arrives when a wait entry is next.
				if (ShowCount && !spawnFriendly) {
					Managers.UI.infoPanel.statusItems.ShowStatusItem("Remaining:", EnemiesLeftToSpawn.ToString(), color);
					if (!IsBlocked()) {
						if (spawnQueue[nextSpawnIndex] != null) {
							Managers.UI.infoPanel.statusItems.ShowStatusItem("Next Turn:", NextEnemyName(), color);
						} else {
							Managers.UI.infoPanel.statusItems.ShowStatusItem("Arrival:", Dev.CountStringPluralised(TurnsUntilNextSpawn(), "Turn"), color);
						}
					}
				}
			}
		}

		protected string NextEnemyName() => WillSpawnEnemy ? spawnQueue[nextSpawnIndex].GetComponent<Person>().classSO.className : "nothing";

		/// <summary>
		/// Remaining spawns are counted as prevented before the base use runs.
		/// </summary>
		public override void UsedBy(Person person) {
			PreventReinforcements(true);
			base.UsedBy(person);
		}

		/// <summary>
		/// Effects are created only once per door. Instant mode, used when loading, skips the
		/// particle playback.
		/// </summary>
		public void TriggerSealedEffects(bool instant)
		{
			if (mySealedEffects == null) {
				mySealedEffects = Instantiate(sealedEffectsPrefab, transform);
				mySealedEffects.GetComponent<Animator>().SetBool("instant", instant);
				if (!instant) {
					foreach (var particle in mySealedEffects.GetComponentsInChildren<ParticleSystem>()) {
						particle.Play();
					}
				}
			}
		}

		/// <summary>
		/// The door is blocked by mildfire on its tile or by cover that is not throwable. Throwable
		/// cover is pushed aside at spawn time instead.
		/// </summary>
		public bool IsBlocked() => Lists.MildfireTiles.Any(tile => tile.gridPosition == gridPosition) || (Dev.ThrowableCoverAt(gridPosition) == null && Dev.TheresCoverAt(gridPosition));

		public int ExpectedRemainingEnemies() {
			if (IsSealed) {
				return 0;
			}
			return EnemiesLeftToSpawn;
		}

		/// <summary>
		/// Blocking sends the remaining count and unblocking sends its negative, so listeners net
		/// out. With 4 left, blocking sends "4" and unblocking sends "-4", as long as the count has
		/// not changed in between.
		/// </summary>
		private void PreventReinforcements(bool _prevent) {
			if(reinforcementsPrevented != _prevent) {
				if(_prevent) {
					Managers.Message.SendMessage("ReinforcementBlocked", EnemiesLeftToSpawn.ToString());
					reinforcementsPreventedCount += EnemiesLeftToSpawn;
				} else {
					Managers.Message.SendMessage("ReinforcementBlocked", (-EnemiesLeftToSpawn).ToString());
					reinforcementsPreventedCount -= EnemiesLeftToSpawn;
				}
				reinforcementsPrevented = _prevent;
			}
		}
		
		/// <summary>
		/// Registers the door in the global list while enabled, so other systems can find it.
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();
			Lists.EnemyDoors.Add(this);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			Lists.EnemyDoors.Remove(this);
			DestroyPreview();
		}

		
		
		
		/// <summary>
		/// Clears the per-turn flag so SpawnEnemyIfPossible can act again.
		/// </summary>
		public void ResetSpawnFlag() => spawnedThisTurn = false;

		protected void IncrementSpawnIndex()
		{
			// Wraps to the start of the queue: with 3 entries, index 2 becomes 0.
			var newIndex = (nextSpawnIndex + 1) % spawnQueue.Count;
			nextSpawnIndex = newIndex;
		}

		public bool PerformAction() => SpawnEnemyIfPossible();

		/// <summary>
		/// Returns true when the door has nothing to do. A wait entry or a blocked tile still uses
		/// up the turn and advances the index. A blocked spawn also counts toward the total.
		/// </summary>
		public bool SpawnEnemyIfPossible() {
			if (CanCheckSpawn && anyWizardSeen) {
				var nextSpawn = spawnQueue[nextSpawnIndex];
				if (nextSpawn == null) {
					IncrementSpawnIndex();
					Dev.Log("DoorSpawn", "spawnQueue empty item, nothing spawned");
					spawnedThisTurn = true;
					return true;
				}

				if (IsBlocked()) {
					IncrementSpawnIndex();
					enemiesSpawnedSoFar++;
					Dev.Log("DoorSpawn", "spawn blocked by cover, skipping spawn");
					spawnedThisTurn = true;
					return true;
				}

				return SpawnEnemyWhenPositionAvailable();

			}
			return true;
		}

		/// <summary>
		/// Returns false without setting spawnedThisTurn while another unit is acting or after
		/// pushing cover away, so a later call can try the spawn again.
		/// </summary>
		private bool SpawnEnemyWhenPositionAvailable() {
			if (Managers.Turn.GetUnitIsActing()) {
				return false;
			}

			var cover = Dev.ThrowableCoverAt(gridPosition);
			if (cover != null) {
				PlanSpawnAnimation();
				// The throwable cover is knocked one tile along the door's forward direction with
				// zero damage.
				cover.TakeDamageAndKnockback(0, 1, cover.gridPosition + transform.forward.AsGridPosition(), null);
				return false;
			}

			ActuallySpawnEnemy();
			spawnedThisTurn = true;
			return true;
		}

		/// <summary>
		/// Returns null without advancing the index when no path is found. The caller still marks
		/// the turn as used.
		/// </summary>
		protected virtual Person ActuallySpawnEnemy() {
			var path = GetMovementPath();
			if (path != null && path.Count > 0) {
				Dev.Log("DoorSpawn", "spawnQueue.HasIndex");
				PlanSpawnAnimation();
				var spawnedPerson = Instantiate(spawnQueue[nextSpawnIndex]).GetComponent<Person>();
				Managers.Level.SetObjectsContainer(spawnedPerson.gameObject);
				spawnedPerson.isReinforcement = true;
				spawnedPerson.transform.position = PathTools.GetStart(path);
				spawnedPerson.StartOfLevel();
				if (spawnedPerson is Enemy enemy) {
					Managers.Turn.PrepareSpawnedEnemy(enemy);
					// look ahead to where enemy should move next, if we need to revise the path back to the door
					enemy.transform.position = PathTools.GetEnd(path);
					var moveToAfterArrival = enemy.GetDesiredMovePosition();
					enemy.transform.position = PathTools.GetStart(path);
					if (moveToAfterArrival != GridPosition.NullGridPosition) {
						// the enemy could move off the end of the path beyond our current marker,
						// explicitly generate a new path that will go from the door to the next move position
						path = GetMovementPath(true);
						enemy.ForceCustomPath(path, null);
						enemy.moveToPositionOnArrive = moveToAfterArrival;
					} else {
						enemy.ForceCustomPath(path, null);
					}
				} else /* IF spawning non enemy */ {
					spawnedPerson.ForceCustomPath(path, null);
					spawnedPerson.turnCompleted = false;
					// This character's entry also triggers a speech message.
					if (spawnedPerson.classSO.character == CharacterNames.WitchCop) {
						Managers.Speech.HandleMessage(GameSpeechManager.jenEntersZansDream);
					}
                }
				enemiesSpawnedSoFar++;
				IncrementSpawnIndex();
				Managers.Speech.HandleMessage(GameSpeechManager.reinforcementDoorMessage);
				return spawnedPerson;
			}
			return null;
		}

		/// <summary>
		/// The base path runs from the tile in front of the door to the door tile. An
		/// EnemyDoorDestination marker overrides it. Otherwise a random adjacent clear tile with a
		/// path shorter than 2 is appended. If no such tile exists, the base path is returned.
		/// </summary>
		private ListPath GetMovementPath(bool _throughDoorOnly = false) {
			var frontTile = Dev.RoundVector(transform.position + transform.forward);
			var backTile = Dev.RoundVector(transform.position);
			// SHIELDED TILE NOTE - this path is explicitly wanting to emerge through the door space, which will overlap any enemies on this destination tile
			// but suppressing that edge detection would deliberately leave the path to overlap with enemies that would otherwise block a move
			var path = new ListPath(new Vector3[] { frontTile, backTile });
			if (_throughDoorOnly) {
				return path;
			}
			var marker = Lists.Markers.FirstOrDefault(_marker => _marker.type == "EnemyDoorDestination");
			if (marker != null) {
				return new ListPath(new Vector3[] { frontTile, marker.transform.position });
			}
			var _possibleDestinations = new List<Vector3>();
			_possibleDestinations.Add(backTile);
			const int axisRange = 1;
			Dev.ForEachTileInAxisRange(backTile, axisRange, _adjacent => {
				// With axisRange 1, a tile qualifies only if it is clear ground and the path to it
				// is shorter than 2 tiles.
				if (Dev.PositionIsClearGround(_adjacent.AsGridPosition()) && Dev.FindPathFromAndTo(backTile, _adjacent).Length()<axisRange*2) {
					_possibleDestinations.Add(_adjacent);
				}
			});
			if (_possibleDestinations.Count > 1) {
				// The door tile is removed so the random pick is always an adjacent tile when any
				// qualify.
				_possibleDestinations.Remove(backTile);
			}
			else {
				return path;
			}
			var destinationTile = Dev.GetRandomElementFromList(_possibleDestinations);
			var shortPath2 = Dev.FindPathFromAndTo(backTile, destinationTile);
			// SHIELDED TILE NOTE - this path is explicitly wanting to emerge through the door space, which will overlap
			// any enemies on this destination tile
			// but suppressing that edge detection would deliberately leave the path to overlap with enemies that would otherwise block a move
			path.AppendPath(NavPath.FromNavMeshPath(shortPath2));
			return path;
		}

		/// <summary>
		/// The animator is looked up lazily and cached. A door without one just skips the slam.
		/// </summary>
		protected void PlanSpawnAnimation() {
			if(doorAnimator == null) {
				doorAnimator = GetComponentInChildren<Animator>();
			}
			if(doorAnimator != null) {
				doorAnimator.SetTrigger("slam");
			}
		}

		/// <summary>
		/// Children tagged active and inactive are toggled in opposite states when WillSpawnEnemy
		/// changes.
		/// </summary>
		private void UpdateActiveLight() {
			Dev.Log("EnemyDoor", "ValidIndex:", spawnQueue.HasIndex(nextSpawnIndex), "spawnThisTurn:", !spawnedThisTurn, "unsealedRoom:", !Managers.Rooms.PositionIsInSealedRoom(transform.position), "HasEnemy:", spawnQueue.HasIndex(nextSpawnIndex) && spawnQueue[nextSpawnIndex] != null);
			var shouldBeActive = WillSpawnEnemy;
			if (shouldBeActive != currentActive) {
				foreach (var child in gameObject.GetChildrenWithTag("EnemyDoorActive")) {
					child.SetActive(shouldBeActive);
				}
				foreach (var child in gameObject.GetChildrenWithTag("EnemyDoorInactive")) {
					child.SetActive(!shouldBeActive);
				}
				currentActive = shouldBeActive;
			}
		}

		/// <summary>
		/// The door can only be used from its own tile.
		/// </summary>
		public override bool InteractingIsAllowedFromAndTo(GridPosition _fromPosition, GridPosition _targetPosition) => _targetPosition == _fromPosition;

		/// <summary>
		/// Nulls are written as "none". Spawn progress and the prevention tally are left out in the
		/// level editor, so edited levels start fresh.
		/// </summary>
		public override void SaveData(IDataBlockRecorder _writer)
		{
			base.SaveData(_writer);
			_writer.WriteComment("EnemyDoor");
			foreach (var spawn in spawnQueue) {
				if (spawn == null) {
					_writer.WriteListData("spawnQueue", "none");
				} else {
					_writer.WriteListData("spawnQueue", spawn.prefabName);
				}
			}
			_writer.WriteData("totalEnemiesToSpawn", totalEnemiesToSpawnInNormalMode);
			_writer.WriteData("totalEnemiesToSpawnInHardMode", totalEnemiesToSpawnInHardMode);
			_writer.WriteData("locked", locked);
			if (!Managers.Save.inLevelEditor) {
				_writer.WriteData("enemiesSpawnedSoFar", enemiesSpawnedSoFar);
				_writer.WriteData("nextSpawnIndex", nextSpawnIndex);
				_writer.WriteData("reinforcementsPrevented", reinforcementsPrevented);
				_writer.WriteData("reinforcementsPreventedCount", reinforcementsPreventedCount);
			}
		}
		public override void LoadData(DataBlock _data)
		{
			base.LoadData(_data);
			// Defaults of 3 and -1 match the field initializers. A restored -1 is recomputed again
			// in StartOfLevel.
			nextSpawnIndex = _data.GetIntValueOrDefault("nextSpawnIndex");
			enemiesSpawnedSoFar = _data.GetIntValueOrDefault("enemiesSpawnedSoFar");
			totalEnemiesToSpawnInNormalMode = _data.GetIntValueOrDefault("totalEnemiesToSpawn",3);
			totalEnemiesToSpawnInHardMode = _data.GetIntValueOrDefault("totalEnemiesToSpawnInHardMode",-1);
			locked = _data.GetBoolValueOrDefault("locked", locked);
			reinforcementsPrevented = _data.GetBoolValueOrDefault("reinforcementsPrevented");
			reinforcementsPreventedCount = _data.GetIntValueOrDefault("reinforcementsPreventedCount");
			if (_data.ContainsKey("spawnQueue")) {
				spawnQueue.Clear();
				var dataList = _data.FindList("spawnQueue");
				// Unknown prefab names are logged and skipped, which shortens the queue and can
				// shift the saved nextSpawnIndex.
				foreach (string listElementPrefabPath in dataList) {
					if (listElementPrefabPath == "none") {
						spawnQueue.Add(null);
					} else if (Managers.Save.saveablesMap.ContainsKey(listElementPrefabPath)) {
						spawnQueue.Add(Managers.Save.saveablesMap[listElementPrefabPath]);
					} else {
						Dev.LogError("EnemyDoor", "Missing prefab name:", listElementPrefabPath);
					}
				}
			}
			// Sealed doors get their effects back at once, without particles.
			if (IsSealed) {
				TriggerSealedEffects(instant:true);
			}
		}
		public override void FinishLoadingData()
		{
			base.FinishLoadingData();
			// Lights are refreshed once loading has finished.
			UpdateActiveLight();
		}
	}
}
