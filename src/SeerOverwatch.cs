/*
 * A directional beam overwatch: once a direction is set, each frame it marks the beam's tiles as
 * dangerous for enemies and draws a line-renderer beam that flickers while idle and narrows while
 * charging. The static helpers scan every wizard's active ability of this type, so an enemy
 * position or path crossing a beam starts a half-second charge with slowed time, sound and a
 * muzzle effect; Update cancels the charge if no unit is acting any more. Shooting spends mana,
 * stops charging, clears the beam and may record the target and its tile so that pair is skipped
 * until StartOfTurn clears the record. That record is saved as strings and restored on load, and
 * the beam is rebuilt without delay after loading if a direction is set.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Wizards;
using Wizards.Interactive;
using Wizards.People;
using Wizards.SaveSystem;
using Wizards.UI;

[CreateAssetMenu(menuName = "Abilities/SeerOverwatch")]
public class SeerOverwatch : Overwatch
{
	/// <summary>
	/// Animator parameters: a bool held while the beam exists, a bool while charging, and the
	/// trigger played on firing.
	/// </summary>
	private static readonly string activeAnimationBool = "trap";
	private static readonly string chargeBool = "trapcharge";
	private static readonly string fireTrigger = "trapfire";

	#region Inspector
	[Header("Seer Overwatch")]

	public GameObject previewBeamPrefab;
	/// <summary>
	/// Seconds the new beam stays hidden before it is drawn; CreatePreview(true) skips this wait.
	/// </summary>
	public float previewBeamAnimationDelay;
	LineRenderer previewBeam;
	/// <summary>
	/// beamDelayTimer counts that hidden time down; beamTimer is the Perlin noise coordinate for
	/// the idle flicker.
	/// </summary>
	float beamDelayTimer;
	float beamTimer;
	#endregion

	#region Seer-Specific Inspector
	[Header("Seer Overwatch Prefabs")]
	public GameObject muzzleChargeEffect = null;
	GameObject chargeEffect = null;
	public AudioClip chargeUpSound = null;
	/// <summary>
	/// -1 means not charging; StartCharging sets 0.5, which Update counts down in unscaled seconds
	/// and holds at 0 until a shot or StopCharging.
	/// </summary>
	float chargeTimeRemaining = -1;
	/// <summary>
	/// Cooldown lowered every Update; OnSelected arms the annotation only once it is at or below
	/// zero, then resets it to annotationDuration.
	/// </summary>
	float secondsToNotTriggerAnnotationOnClick = 0f;
	bool needToShowAnnotation = false;
	public AudioSource chargeSoundSource = null;
	float annotationDuration = 6f;
	#endregion

	#region Seer-Specific Public Static
	public static void ChargeOverwatchIfPositionIntersects(GridPosition _pos, Person _owner)
	{
		ChargeOverwatchIfPathIntersects(Enumerable.Repeat(_pos, 1), _owner);
	}

	/// <summary>
	/// For each active ability whose user counts _owner as hostile, any path tile inside that beam
	/// starts charging. Example: beam tiles (3,0),(4,0) and path (2,1),(3,1),(3,0) match at (3,0).
	/// Several seers can start charging for the same path.
	/// </summary>
	public static void ChargeOverwatchIfPathIntersects(IEnumerable<GridPosition> _path, Person _owner)
	{
		foreach (SeerOverwatch ability in from wizard in Lists.Wizards
										  select wizard.GetAbilityOfType<SeerOverwatch>() as SeerOverwatch into _ability
										  where _ability != null
										  where _ability.OverwatchActive()
										  select _ability)
		{
			if (ability.user.GetHostileTargetsList(true).Contains(_owner))
			{
				// A non-target person standing in the beam cuts off the tiles behind them, so a
				// path beyond them does not count.
				List<GridPosition> tiles = ability.GetMyTiles(ability.user.gridPosition, ability.myDirection, true);
				GridPosition intersection = GridPosition.NullGridPosition;
				foreach (GridPosition pos in _path)
				{
					if (tiles.Contains(pos))
					{
						intersection = pos;
						break;
					}
				}
				if (intersection != GridPosition.NullGridPosition)
				{
					ability.StartCharging();
				}
			}
		}
	}

	/// <summary>
	/// True if any active beam covers the position, whichever side the caller is on.
	/// </summary>
	public static bool PositionIsInOverwatch(GridPosition _pos)
	{
		foreach (SeerOverwatch ability in from wizard in Lists.Wizards
										  select wizard.GetAbilityOfType<SeerOverwatch>() as SeerOverwatch into _ability
										  where _ability != null
										  where _ability.OverwatchActive()
										  select _ability)
		{
			if (ability.GetMyTiles(ability.user.gridPosition, ability.myDirection).Contains(_pos))
			{
				return true;
			}
		}
		return false;
	}
	#endregion

	protected override bool OverwatchActive()
	{
		Dev.Log("OverwatchNo", "Seer overwatchactive");
		Dev.Log("OverwatchNo", "Managers.Turn.WizardOverwatchActive()", Managers.Turn.WizardOverwatchActive());
		// Needs a living user, a chosen direction and the turn manager's overwatch flag; the beam
		// preview in Update ignores the flag.
		return user.Alive() && myDirection != GridPosition.NullGridPosition && Managers.Turn.WizardOverwatchActive();
	}

	protected override void OnDetectTarget(TargetableObject target)
	{
		// A LivKennedyBoss ducks instead of being handled when the user has been knocked back; all
		// other targets go to the base handling.
		LivKennedyBoss liv = target as LivKennedyBoss;
		if (liv != null && user.knockedBack)
		{
			liv.DuckSeerOverwatch();
		}
		else
		{
			base.OnDetectTarget(target);
		}
	}

	public override void CommitAbility(GridPosition _position)
	{
		base.CommitAbility(_position);
		// Only Wizard users broadcast the use and tell the turn manager a unit is acting.
		if (user is Wizard)
		{
			Managers.Message.SendMessage("WizardAbilityUsed", this);
			Managers.Turn.UnitIsActingSignal();
		}
	}

	public override void TargetThisPosition(GridPosition _position)
	{
		base.TargetThisPosition(_position);
		// Clears any pending fire trigger before the beam is rebuilt with the usual delay.
		user.myAnimator.ResetTrigger(fireTrigger);
		CreatePreview();
	}

	/// <summary>
	/// Destroys the previous beam first, so at most one beam object exists per ability; the new one
	/// stays disabled until Update's delay reaches zero.
	/// </summary>
	void CreatePreview(bool _instant = false)
	{
		ClearPreview();

		GameObject beamGameObject = Object.Instantiate(previewBeamPrefab, user.transform);
		previewBeam = beamGameObject.GetComponent<LineRenderer>();
		previewBeam.enabled = false;
		beamDelayTimer = _instant ? 0f : previewBeamAnimationDelay;
		beamTimer = 0f;
	}

	void ClearPreview()
	{
		if (previewBeam != null)
		{
			Destroy(previewBeam.gameObject);
			previewBeam = null;
		}

		beamTimer = 0f;
		// Marks the ability as not charging, but leaves the animator, time scale, effect and sound
		// to StopCharging.
		chargeTimeRemaining = -1f;
	}

	/// <summary>
	/// Steps outward from _position, stopping at the level edge, at a wall, door or shield between
	/// origin and tile, or at a living person not in cover who is neither a potential target nor an
	/// already-hit pair. Example: user (0,0), direction (1,0), ally uncovered at (3,0) gives
	/// (1,0),(2,0). A target's tile is kept and the walk continues past it.
	/// </summary>
	protected override List<GridPosition> GetMyTiles(GridPosition _position, GridPosition _direction, bool _blockedByNonTarget = true)
	{
		List<GridPosition> resultGridPositionList = new List<GridPosition>();

		for (int i = 1; i < Dev.maxDistanceInALevel; ++i)
		{
			GridPosition position = _position + _direction * i;
			// The out-of-bounds tile is never added.
			if (!Managers.Level.PositionIsInLevelBounds(position)) return resultGridPositionList;

			// a person who isn't a target blocks the other tiles
			Person personAtPosition = Dev.LivingPersonAtPosition(position);

			if (personAtPosition != null && 
				!personAtPosition.IsTakingCover() && 
				!System.Linq.Enumerable.Contains(PotentialTargetsList(), personAtPosition) &&
				!PersonAlreadyTargetted(personAtPosition)
			)
			{
				return resultGridPositionList;
			}
			// Checked from the origin every step, so an obstruction anywhere on the line ends the
			// list.
			if (!Dev.NoWallsDoorsOrShieldsBetween(_position, position)) return resultGridPositionList;

			resultGridPositionList.Add(position);
		}

		// Reached only if every step up to the distance limit stayed in bounds and unblocked.
		Debug.LogWarningFormat("Overwatch.GetTiles({0}, {1}) hit Tools.maxDistanceInALevel without ending", _position, _direction);
		return resultGridPositionList;
	}

	#region Update
	public override void Update()
	{
		base.Update();

		bool shouldHavePreview = user.Alive() && myDirection != GridPosition.NullGridPosition;

		if (shouldHavePreview)
		{
			// mark tiles as dangerous for enemy movement, so they don't pathfind through it
			MarkOverwatchTilesDangerousForEnemies();

			// update the preview beam
			if (previewBeam != null)
			{
				if (beamDelayTimer > 0f)
				{
					// Counts down in scaled time and is clamped at zero.
					beamDelayTimer -= Time.deltaTime;
					beamDelayTimer = Mathf.Max(beamDelayTimer, 0f);
					previewBeam.enabled = false;
				}
				else
				{
					previewBeam.enabled = true;

					Vector3 startPos = user.myArtPrefab.muzzle.transform.position;

					previewBeam.SetPosition(0, startPos);
					// Farthest on-ground beam tile's distance from the user, or 0 if none, plus
					// 0.25. Example: ground tiles at 1, 2 and 3 give 3.25; with no ground tile the
					// beam collapses to its start point.
					float targetDistance = GetMyTiles(user.gridPosition, myDirection).Where(_pos => Dev.PositionIsOnGround(_pos)).Select(_pos => GridPosition.Distance(_pos, user.gridPosition)).DefaultIfEmpty(0).Max();
					targetDistance += 0.25f;
					if (targetDistance < 1f)
					{
						previewBeam.SetPosition(1, startPos);
					}
					else
					{
						RaycastHit hit;
						// The ray stops the beam at the first wall, door or shield within that
						// length.
						bool didHit = Physics.Raycast(startPos, myDirection.AsVector3(), out hit, targetDistance, (int)Layers.WallsDoorsAndShields);
						if (didHit)
						{
							previewBeam.SetPosition(1, hit.point);
						}
						else
						{
							previewBeam.SetPosition(1, startPos + myDirection.AsVector3() * targetDistance);
						}
					}

					// when charging, wait until it's time to shoot, and then shake the beam
					if (chargeTimeRemaining >= 0)
					{
						// Once no unit is acting, the charge is abandoned and the normal time
						// scale restored.
						if (!Managers.Turn.GetUnitIsActing())
						{
							StopCharging();
						}
						else
						{
							// Unscaled time is used because charging slows the time scale; width
							// goes from 0.17 at 0.5 s to 0.02 at zero, e.g. 0.25 s left gives
							// 0.095.
							chargeTimeRemaining -= Time.unscaledDeltaTime;
							chargeTimeRemaining = Mathf.Max(chargeTimeRemaining, 0);
							previewBeam.startWidth = Mathf.Lerp(0.02f, 0.17f, chargeTimeRemaining / 0.5f);
						}
					}
					else
					{
						// Idle flicker: noise sampled 8 units per scaled second keeps the width
						// around 0.15 to 0.20.
						beamTimer += Time.deltaTime * 8f;
						previewBeam.startWidth = 0.15f + Mathf.PerlinNoise(beamTimer, 0) * 0.05f;
					}
					previewBeam.endWidth = previewBeam.startWidth * 0.8f;
				}
			}
		}
		else
		{
			// Removes the beam whenever the user is dead or no direction is set.
			ClearPreview();

			if (!user.Alive())
			{
				// Clearing the direction keeps the preview off in later frames.
				myDirection = GridPosition.NullGridPosition;
				// if this is wizard dead we're going to count this as them using the ability.
				if (Managers.Turn.IsWizardTurn()) user.turnCompleted = false;
			}
		}

		// Keeps the animator's active bool in step with the beam each frame.
		user.myAnimator.SetBool(activeAnimationBool, shouldHavePreview);

		// for the quickplay tutorial
		secondsToNotTriggerAnnotationOnClick -= Time.unscaledDeltaTime;
	}

	/// <summary>
	/// Runs every frame while the beam exists; tiles off the ground or with cover are skipped.
	/// </summary>
	void MarkOverwatchTilesDangerousForEnemies()
	{
		foreach (GridPosition pos in GetMyTiles(user.gridPosition, myDirection))
		{
			if (Dev.PositionIsOnGround(pos) && !Dev.TheresCoverAt(pos))
			{
				Managers.TileSprite.PlaceTileSprite(Wizards.TileSprite.TileSpriteType.InvisibleEnemyHazard, pos);
				Managers.DangerGrid.SetTileAsDangerous(pos);
			}
		}
	}
	#endregion

	public override void StartOfTurn()
	{
		base.StartOfTurn();
		// The already-hit pairs only block targets until the next StartOfTurn.
		targetPositionsAlreadyHit.Clear();
	}

	protected override bool CanShootAgain()
	{
		return false;
	}

	bool EnoughMana()
	{
		// Compared against inspectorManaCost, which ShootTarget deducts on firing, while the
		// ManaCost property reports 0.
		return user.mana >= inspectorManaCost;
	}

	public override int ManaCost
	{
		get { return 0; }
	}

	protected override bool onlyShootMovingTargets
	{
		get { return false; }
	}

	#region Charging Up
	void StartCharging()
	{
		// gather here, no charging multiple times at once.
		if (chargeTimeRemaining < 0)
		{
			user.myAnimator.SetBool(chargeBool, true);
			// Unscaled time lets the charge animation play at normal speed while the game is
			// slowed.
			user.myAnimator.UseUnscaledTime = true;
			chargeEffect = Dev.InstantiateOrPool(muzzleChargeEffect, user.myMuzzle.transform);

			//Time slow
			Managers.Time.ChangeTimeScale(0.05f, 0.5f, 0.5f, 0.01667f);

			//Play muzzle charge sound
			chargeSoundSource = Managers.Sound.PlaySound(chargeUpSound, SoundType.Gameplay);
			// Matches the 0.5 divisor in Update's width lerp, so the beam shrinks fully over the
			// charge.
			chargeTimeRemaining = 0.5f;
		}
	}

	void StopCharging()
	{
		// Used both when a charge is cancelled and when firing; nulling the effect and sound
		// references makes later calls skip them.
		chargeTimeRemaining = -1f;
		user.myAnimator.SetBool(chargeBool, false);
		user.myAnimator.UseUnscaledTime = false;

		//Restore normal time scale
		Managers.Time.CancelTimeScaleAdjustment();

		//Disable charge effect
		if (chargeEffect != null)
		{
			chargeEffect.SetActive(false);
			Object.Destroy(chargeEffect);
			chargeEffect = null;
		}

		//Stop charge sound
		if (chargeSoundSource != null)
		{
			chargeSoundSource.Stop();
			chargeSoundSource = null;
		}
	}
	#endregion

	protected override void ShootTarget(TargetableObject _target)
	{
		// Nothing happens without enough mana and a user able to act.
		if (EnoughMana() && user.IsAbleToAct())
		{
			base.ShootTarget(_target);

			//Granted a use
			if (!_target.Alive())
			{
				// A use is refunded only when uses are limited (not -1) and the user has the
				// refund perk.
				if (usesRemainingInternal != -1 && user.HasSpecialPerk("PredictiveShotRefresh"))
				{
					++usesRemainingInternal;
					Managers.UI.ShowAnnotation(user, "Conviction: use refunded!", Managers.StatusItems["UsesPerTurn"], Sentiment.neutral, true);
					Managers.Events.SetColour(user.GetUIColour());
					Managers.Events.Log(displayName, "use refunded by Conviction perk, for knocking someone out.");
				}
				Managers.Message.SendMessage("SeerOverwatchKilled", _target);
			}
			
			user.ReduceMana(inspectorManaCost);

			StopCharging();

			user.myAnimator.TriggerAbility(fireTrigger);

			Dev.BreakWindowsBetweenGroundPositions(user.gridPosition, _target.gridPosition);

			if (preventSameTargetAndPosition)
			{
				// Records the target's tile at the time of the shot, so the same target on a
				// different tile stays eligible.
				targetPositionsAlreadyHit.Add(new TargetPositionPair(_target));
			}

			// Firing during the wizard turn sets the user's turnCompleted to false and, with the
			// perk, grants 1 mana.
			if (Managers.Turn.IsWizardTurn())
			{
				user.turnCompleted = false;
				if (user.HasSpecialPerk("PredictiveShotManaGain"))
				{
					user.AddMana(1, true);
					Managers.Events.SetColour(user.GetUIColour());
					Managers.Events.Log(user.displayName, "gained mana for firing", displayName, "on their turn.");
				}
				Managers.Steam.SetAchievement("ACH_PREDICTIVE_SHOT");
			}
			Managers.Message.SendMessage("PredictiveShotFired", _target);
			ClearPreview();
			var person = _target as Person;
			// Reported only for reinforcements that have not yet taken any action.
			if (person != null && person.isReinforcement && !person.anyActionTaken)
			{
				Managers.Message.SendMessage("PredictiveShotReinforcement", person);
			}
		}
	}

	protected override IEnumerable<TargetableObject> PotentialTargetsList()
	{
		// Excludes hostiles whose current tile and ID form an already-hit pair.
		return user.GetHostileTargetsList(true).Where(p => !PersonAlreadyTargetted(p));
	}

	/// <summary>
	/// When false, nothing is recorded by shooting and PersonAlreadyTargetted always returns false.
	/// </summary>
	public bool preventSameTargetAndPosition = false;

	/// <summary>
	/// Identifies a shot by the target's instance ID and grid position.
	/// </summary>
	private struct TargetPositionPair : System.IEquatable<TargetPositionPair>
	{
		public readonly GridPosition position;
		public readonly int targetID;

		public TargetPositionPair(TargetableObject _target)
		{
			position = _target.gridPosition;
			targetID = _target.InstanceID;
		}

		private TargetPositionPair(int _targetID, GridPosition _position)
		{
			position = _position;
			targetID = _targetID;
		}

		public override string ToString()
		{
			// Written as "id|x|z", e.g. "17|3|5", the format FromString reads back.
			return (targetID + "|" + position.x + "|" + position.z);
		}

		public static TargetPositionPair FromString(string _input)
		{
			string[] split = _input.Split('|');

			int _targetID;
			int _x;
			int _z;
			if (split != null && split.Length == 3 &&
				int.TryParse(split[0], out _targetID) &&
				int.TryParse(split[1], out _x) && 
				int.TryParse(split[2], out _z))
			{
				return new TargetPositionPair(_targetID, new GridPosition(_x, _z));
			}
			else
			{
				Dev.LogError("SeerOverwatch", "Can't parse TargetPositionPair from string:", _input);
				// Malformed input still yields a pair, ID -1 at the zero position, which LoadData
				// adds to the set.
				return new TargetPositionPair(-1, GridPosition.zero);
			}
		}

		public override bool Equals(object obj)
		{
			return obj is TargetPositionPair pair && Equals(pair);
		}

		public bool Equals(TargetPositionPair other)
		{
			return EqualityComparer<GridPosition>.Default.Equals(position, other.position) && targetID == other.targetID;
		}

		public override int GetHashCode()
		{
			// Combines both fields, the same ones Equals compares, so equal pairs share a hash.
			return ((unchecked(1542230423 * -1521134295) + position.GetHashCode()) * -1521134295) + targetID.GetHashCode();
		}
	}

	HashSet<TargetPositionPair> targetPositionsAlreadyHit = new HashSet<TargetPositionPair>();

	private bool PersonAlreadyTargetted(Person _person)
	{
		// Uses the person's current tile, so moving to a new tile clears the match.
		return preventSameTargetAndPosition && targetPositionsAlreadyHit.Contains(new TargetPositionPair(_person));
	}

	/// <summary>
	/// This ability shows no prediction.
	/// </summary>
	public override void ShowPrediction(bool _isWizardTurn)
	{
	}

	protected override bool CanBeUsedInDirection(GridPosition _fromPosition, GridPosition _direction)
	{
		// A direction is refused if a wall sits on the first tile or an uncovered hostile stands
		// in the beam before any friendly.
		if (!Dev.NoWallsBetween(_fromPosition, _fromPosition + _direction)) return false;

		if (FirstBlockingHostileInDirection(_fromPosition, _direction)) return false;

		return true;
	}

	protected Person FirstBlockingHostileInDirection(GridPosition from, GridPosition dir)
	{
		List<GridPosition> _;
		return FirstBlockingHostileInDirection(from, dir, out _);
	}

	/// <summary>
	/// Walks until out of bounds or outside the overwatch area computed from the base overload with
	/// blocking off; a friendly blocker ends with null, a hostile is returned. The blocker's own
	/// tile is included in precedingTiles.
	/// </summary>
	protected Person FirstBlockingHostileInDirection(GridPosition from, GridPosition dir, out List<GridPosition> precedingTiles)
	{
		precedingTiles = new List<GridPosition>();
		for (int i = 1; i < Dev.maxDistanceInALevel; ++i)
		{
			GridPosition position = from + dir * i;
			if (!Managers.Level.PositionIsInLevelBounds(position) || !PositionIsInOverwatch(position, from, dir, false))
			{
				return null;
			}
			precedingTiles.Add(position);

			if (BlockingFriendlyAtPosition(position, from)) return null;

			var target = BlockingHostileAtPosition(position, from);
			// Unity object truthiness: true for a non-null, not-destroyed person.
			if (target) return target;
		}
		return null;
	}

	protected Person BlockingPersonAtPosition(GridPosition targetPosition, GridPosition userPosition, IEnumerable<Person> list)
	{
		Person personAtPosition = Dev.LivingPersonAtPosition(targetPosition);
		Dev.Log("SeerTiles", "person at pos", personAtPosition);
		// Only a living person from the list who is not taking cover counts as blocking.
		if (personAtPosition != null && personAtPosition.Alive() && list.Contains(personAtPosition) && !personAtPosition.IsTakingCover())
		{
			Dev.Log("SeerTiles", "person passed checks");
			return personAtPosition;
		}
		Dev.Log("SeerTiles", "person failed checks");
		return null;
	}

	protected Person BlockingHostileAtPosition(GridPosition targetPosition, GridPosition userPosition)
	{
		return BlockingPersonAtPosition(targetPosition, userPosition, user.GetHostileTargetsList(true));
	}

	protected Person BlockingFriendlyAtPosition(GridPosition targetPosition, GridPosition userPosition)
	{
		return BlockingPersonAtPosition(targetPosition, userPosition, user.GetFriendlyTargetsList(false));
	}

	public override void ShowStatusItems(StatusItemList _statusItems)
	{
		base.ShowStatusItems(_statusItems);
		_statusItems.ShowStatusItem(Managers.StatusItems["BeamOverwatch"]);
	}

	public override void FinishLoadingData()
	{
		base.FinishLoadingData();
		// After loading, a saved direction gets its beam back with no delay.
		if (myDirection != GridPosition.NullGridPosition)
		{
			CreatePreview(true);
		}
	}

	void OnDestroy()
	{
		ClearPreview();
	}

	public override void OnSelected()
	{
		base.OnSelected();
		// Arms the "Enemy already there" annotation at most once per annotationDuration seconds.
		if (secondsToNotTriggerAnnotationOnClick <= 0f)
		{
			secondsToNotTriggerAnnotationOnClick = annotationDuration;
			needToShowAnnotation = true;
		}
	}

	public override void HighlightPositionsTargetableWithAbility()
	{
		foreach (GridPosition card in Dev.cardinalDirections)
		{
			List<GridPosition> precedingTiles;
			Person blockingPerson = FirstBlockingHostileInDirection(user.gridPosition, card, out precedingTiles);
			// The adjacent tile is always highlighted unless a wall separates it, even if the
			// overwatch walk stopped before it.
			if (!precedingTiles.Contains(user.gridPosition + card) && Dev.NoWallsBetween(user.gridPosition, user.gridPosition + card))
			{
				precedingTiles.Add(user.gridPosition + card);
			}
			if (blockingPerson != null)
			{
				// The annotation shows once per arming and names the first blocking hostile.
				if (needToShowAnnotation)
				{
					Managers.UI.ShowAnnotationFor(blockingPerson, "Enemy already there", Managers.StatusItems["None"], annotationDuration, Sentiment.negative, false);
					needToShowAnnotation = false;
				}
				foreach (GridPosition precedingTile in precedingTiles)
				{
					if (Dev.PositionIsOnGround(precedingTile) && !Dev.TheresCoverAt(precedingTile))
					{
						Managers.TileSprite.PlaceTileSprite(Wizards.TileSprite.TileSpriteType.Invalid, precedingTile);
					}
				}
			}
			else
			{
				foreach (GridPosition precedingTile in precedingTiles)
				{
					if (Dev.PositionIsOnGround(precedingTile) && !Dev.TheresCoverAt(precedingTile))
					{
						Managers.TileSprite.PlaceTileSprite(GetTileSpriteTypeForTargetPosition(precedingTile), precedingTile);
					}
				}
			}
		}
	}

	public override void SaveData(IDataBlockRecorder _writer)
	{
		base.SaveData(_writer);

		// Each pair becomes one list entry under the class name plus "Hit".
		foreach (TargetPositionPair pair in targetPositionsAlreadyHit)
		{
			_writer.WriteListData(AbilityClassName + "Hit", pair.ToString());
		}
	}

	public override void LoadData(DataBlock _data)
	{
		base.LoadData(_data);

		// Cleared first so loaded pairs replace the current ones; a missing key leaves the set
		// empty.
		targetPositionsAlreadyHit.Clear();

		if (_data.ContainsKey(AbilityClassName + "Hit"))
		{
			DataList dataList = _data.FindList(AbilityClassName + "Hit");

			foreach (string hitString in dataList)
			{
				targetPositionsAlreadyHit.Add(TargetPositionPair.FromString(hitString));
			}
		}
	}
}
