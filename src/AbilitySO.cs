/*
 * Provides the shared base for abilities that people use on the grid. Derived classes supply the
 * targeting rule (CanTargetPositionFrom) and inherit cost payment, use counting, timed gameplay
 * effects, logging, previews, info-panel display and save/replay support. A use reaches
 * CommitAbility from OnSelected, CommitAbilityAtBestPosition or CommitFromUsageString.
 * CommitAbility notifies the target, pays costs and calls StartAction, which either runs
 * GameplayEffect at once or arms a countdown that FixedUpdate completes. Each instance keeps a
 * remaining-uses counter, a countdown timer and a pending target, while the highlight buffer is a
 * static set shared by all abilities.
 */
using Wizards;
using Wizards.AI;
using Wizards.People;
using Wizards.Perks;
using Wizards.SaveSystem;
using Wizards.Interactive;
using Wizards.TileSprite;
using Wizards.UI;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;


public abstract class AbilitySO : ScriptableObject
{
	#region Fields - editor
	[Header("Identity")]
	public Sprite icon;
	/// <summary>
	/// When non-empty, this replaces the runtime type name as AbilityClassName. That name is the
	/// key used in usage strings, saved use counts, equality checks and the wizard's last-ability
	/// record.
	/// </summary>
	public string saveNameOverride;

	public string displayName;
	[TextArea] public string description;
	[TextArea] public string instructions;
	public string logVerb = "";
	public bool isSpell = true;
	public bool isMainAbility;
	public bool isImportant;
	public bool isContextAbility;
	
	[Header("Config")]
	[FormerlySerializedAs("damage")]
	public int standardDamage;
	[Tooltip("Damage done in 'Enemy Damage: Increased' mode. Set to -1 to use standard damage in this mode instead.")]
	public int hardDamage = -1;
	public int knockback;
	public bool ignoresArmour = false;
	/// <summary>
	/// Mana cost, unless overridded by derived or wrapper class.
	/// </summary>
	[FormerlySerializedAs("manaCost")]
	public int inspectorManaCost = 0;
	public int actionPointCost = 1;
	/// <summary>
	/// A negative value means unlimited: UsesRemaining reports -1, IsAvailable ignores the counter,
	/// and nothing is decremented or saved. With zero, every reset sets the counter to zero, so the
	/// ability is unavailable.
	/// </summary>
	[FormerlySerializedAs("usesPerTurn")] public int maxUses = -1;
	public bool endsTurn = false;
	/// <summary>
	/// Chooses when the counter is refilled to maxUses: every StartOfTurn when true, otherwise once
	/// in StartOfLevel.
	/// </summary>
	public bool usesReplenishedEveryTurn = false;
	public int turnAvailableOn;
	/// <summary>
	/// Lets the ability commit even when no best target position is found, passing NullGridPosition
	/// through to CommitAbility.
	/// </summary>
	public bool adaptive = false;

	[Header("Interface")]
	[FormerlySerializedAs("triggerWhenSelected")]
	public bool useImmediatelyWhenSelected = false;
	public int autoselectPriority;
	public bool showAllHealthWhenSelected = true;

	[Header("Timing and Animation")]
	public float actionDuration = 1.5f;  // Used for setting time to wait following use of ability
	/// <summary>
	/// When above zero, GameplayEffect waits until this many seconds have passed in FixedUpdate. At
	/// zero it runs inside StartAction.
	/// </summary>
	public float animationDelay = 0f;
	public string animatorTrigger = "";  // set this if the person's 'use ability' animation should
																				// be different when this ability is used
	public bool faceCursorWhileAiming = true;

	public float screenShakeAmount;
	public float screenShakeDuration;

	[Header("Prefabs")]
	public GameObject muzzleStartEffect;
	public GameObject muzzleFlashEffect;
	public GameObject onUserPFX;
	public GameObject onTargetPFX;
	public GameObject projectilePrefab;
	public GameObject impactEffect;

	[Header("Sound")]
	public AudioClip immediateSound;
	public AudioClip useSound;
	public AudioClip impactSound;

	[Header("Instance Variables (may be overridden)")]
	public float range;

	/// <summary>
	/// The owning person; almost every method dereferences it, so it must be set before use.
	/// </summary>
	public Person user;
	[Header("Other")]
	public TargetSelectorSO targetSelector;
	#endregion

	#region Fields - code

	/// <summary>
	/// Raw counter; read it through UsesRemaining to get -1 for unlimited abilities.
	/// </summary>
	[SerializeField] protected int usesRemainingInternal;
	/// <summary>
	/// -1 means idle. Otherwise it holds the seconds accumulated in FixedUpdate since a delayed
	/// effect was armed.
	/// </summary>
	public float secondsSinceOrderGiven { get; protected set; } = -1f;
	/// <summary>
	/// Makes sure the delayed GameplayEffect fires once per use; it is reset whenever a new
	/// countdown starts.
	/// </summary>
	bool gameplayEffectTriggered = false;
	/// <summary>
	/// Target stored for the delayed effect and read when FixedUpdate fires GameplayEffect.
	/// </summary>
	protected GridPosition activatePosition = GridPosition.NullGridPosition;
	#endregion Fields

	#region Properties
	/// <summary>
	/// When true, HighlightPositionsTargetableWithAbility draws targetable tiles as one area
	/// instead of tile by tile.
	/// </summary>
	protected virtual bool highlightTargettablePositionsAsArea
	{
		get => false;
	}
	
	public virtual string GetDisplayName =>
		displayName;  // derived classes can override this to dynamically get the name

	int damageOverride = -1;  // If >= 0, it's the override value returned instead of the configured damage
	/// <summary>
	/// Resolved in this order: an override of 0 or more wins, then hardDamage when it is 0 or more
	/// and the enemy-damage option is increased, then standardDamage. Example: standard 3 and hard
	/// 5 in increased mode gives 5; with hard at -1 it gives 3. Assigning a negative value clears
	/// the override.
	/// </summary>
	public int damage
	{
		get
		{
			// Try damage override value:
			if (damageOverride >= 0)
				return damageOverride;
			
			// Otherwise, check enemy damage option during Enemy Damage: Increased mode:
			if (hardDamage >= 0 && Managers.Options != null
																		&& Managers.Options.enemyDamage == Difficulty.EnemyDamage.increased)
				return hardDamage;

			return standardDamage;
		}
		set
		{
			damageOverride = value;
		}
	}
	public virtual int ManaCost => inspectorManaCost;
	public virtual int MaxManaCost => ManaCost;
	
	/// <summary>
	/// Returns -1 for unlimited abilities whatever the stored counter holds. The setter writes the
	/// counter directly and logs the change for one user type.
	/// </summary>
	public int UsesRemaining
	{
		get
		{
			if (maxUses < 0)
				return -1;
			return usesRemainingInternal;
		}
		set
		{
			int oldValue = usesRemainingInternal;
			usesRemainingInternal = value;
			if (user is LivKennedyBoss)
				Dev.Log("UsesRemaining", displayName, "Changed from", oldValue, "to",
					usesRemainingInternal, user.name);
		}
	}
	
	public virtual string AbilityClassName
	{
		get
		{
			if (string.IsNullOrEmpty(saveNameOverride))
				return GetType().Name;
			else
				return saveNameOverride;
		}
	}

	/// <summary>
	/// When true, GetHostilePos uses a target's previewed grid position instead of its current one.
	/// </summary>
	public virtual bool usePreviewOfTargetPosition
	{
		get => false;
	}

	protected Wizard wizardUser
	{
		get => user as Wizard;
	}

	/// <summary>
	/// True only while a delayed-effect countdown is running, because the timer is armed only when
	/// animationDelay is above zero.
	/// </summary>
	public virtual bool AbilityInProgress => secondsSinceOrderGiven >= 0f;
	#endregion Properties

	#region Classes
	/// <summary>
	/// Message payload for previews; it stores the class name at construction rather than a
	/// reference to the ability.
	/// </summary>
	public class AbilityUse
	{
		public readonly Person user;
		public readonly string abilityClassName;

		public AbilityUse(Person _user, AbilitySO _ability)
		{
			user = _user;
			abilityClassName = _ability.AbilityClassName;
		}
	}
	#endregion

	#region Start - Use
	/// <summary>
	/// The order matters: the target is notified first, costs are paid before StartAction begins
	/// the action and effect, and wizard-only bookkeeping comes last. That bookkeeping is the
	/// standard-shot message for main abilities with a solid target, the last-ability record, the
	/// use message and the level stats. This method does not call CanTargetPosition, so callers
	/// choose the target.
	/// </summary>
	public virtual void CommitAbility(GridPosition _position)
	{
		Dev.Log("LivHide", user.displayName, "using", displayName);
		Dev.Log("DruidForms", "CommitAbility", user.displayName, "using", displayName);
		NotifyTargets(_position);
		PayForAbilityUse();
		StartAction(_position);
		if (wizardUser != null)
		{
			Dev.Log("DruidForms", "wizardUser != null");
			if (isMainAbility)
			{
				TargetableObject target = Dev.SolidTargetAtPosition(_position);
				if (target != null)
				{
					Dev.Log("Sympathy", "sending message, passing in", target);
					Managers.Message.SendMessage("StandardShotFired", target);
				}
			}
			wizardUser.lastAbilityUsed = AbilityClassName;
			Managers.Message.SendMessage("WizardAbilityUsed", this);
			Managers.Level.abilityStats.Increment(this);
		}
	}

	/// <summary>
	/// Only a living person at the position is notified; empty tiles and non-person targets get
	/// nothing.
	/// </summary>
	protected virtual void NotifyTargets(GridPosition _position)
	{
		Person _target = Dev.LivingPersonAtPosition(_position);
		if (_target != null)
			_target.OnBeingTargeted(user);
	}

	/// <summary>
	/// Marks the user as having acted when the ability costs anything and opens the turn manager's
	/// acting window for actionDuration. It then forces the target's health bar on for damaging or
	/// knockback abilities, applies Mildfire self-damage, writes the log entry, and finally starts
	/// the effect countdown.
	/// </summary>
	protected virtual void StartAction(GridPosition _position)
	{
		Dev.Log("DruidForms", "StartAction", user.displayName, "using", displayName);
		if (wizardUser != null)
		{
			Managers.Turn.lastWizardToAct = wizardUser;
			wizardUser.lastAbilityUsed = AbilityClassName;
		}

		if (actionPointCost > 0 || ManaCost > 0)
			user.anyActionTaken = true;
		Managers.Turn.lastPersonToAct = user;
		Managers.Turn.UnitIsActingFor(actionDuration);

		if (damage != 0 || knockback != 0)  // Show health during the attack
		{
			Person _target = Dev.LivingPersonAtPosition(_position);
			if (_target != null)
				_target.myHealthUI.forcedOnForSeconds = 2f;
		}

		// Under the Mildfire condition, every ability use costs the user 1 damage with no
		// knockback.
		if (user.conditions.HasCondition("Mildfire"))
		{
			user.TakeDamageAndKnockback(1, 0, user.gridPosition);
			user.myHealthUI.forcedOnForSeconds = 2f;
		}
		LogUse(_position);
		Managers.Events.SetLastLogEntryFrom(user.gridPosition);
		Managers.Events.SetLastLogEntryTo(_position);
		StartCountdownToGameplayEffect(_position);  // Countdown to the damaging effect if using an animation
	}
	
	/// <summary>
	/// The base effect only spawns the user and target particle prefabs; derived classes override
	/// it for damage and other results.
	/// </summary>
	protected virtual void GameplayEffect(GridPosition _position)
	{
		Dev.Log("BlinkFX", "startaction");
		if (onUserPFX != null)
		{
			Dev.Log("BlinkFX", "user pfx not null");
			Dev.InstantiateOrPool(onUserPFX, user.transform.position, user.transform.rotation);
		}
		if (onTargetPFX != null)
		{
			Dev.InstantiateOrPool(onTargetPFX, _position.AsVector3(), user.transform.rotation);
		}
	}
	#endregion Start - Use

	#region Every tick
	/// <summary>
	/// Refills per-level abilities; per-turn ones are refilled in StartOfTurn instead, so only one
	/// of the two resets applies to a given ability.
	/// </summary>
	public virtual void StartOfLevel()
	{
		if (!usesReplenishedEveryTurn)
			usesRemainingInternal = maxUses;
	}

	public virtual void StartOfLevelAction()
	{

	}

	public virtual void StartOfTurn()
	{
		if (usesReplenishedEveryTurn)
			usesRemainingInternal = maxUses;
	}

	/// <summary>
	/// Trace with animationDelay 0.5 and actionDuration 1.5: the countdown starts the timer at 0.
	/// Each tick adds fixedDeltaTime and, until 0.5 is reached, tells the turn manager the unit is
	/// still acting. At 0.5 GameplayEffect fires once at activatePosition. Once the timer reaches
	/// 1.5 it returns to -1, and later ticks do nothing.
	/// </summary>
	public virtual void FixedUpdate()
	{
		if (secondsSinceOrderGiven >= 0f)
			secondsSinceOrderGiven += Time.fixedDeltaTime;
		if (secondsSinceOrderGiven >= animationDelay && animationDelay > 0f)
		{
			if (!gameplayEffectTriggered)
			{
				if (activatePosition == GridPosition.NullGridPosition)
					Dev.Log("AbilitySO", "Null ActivatePosition:" + name);
				GameplayEffect(activatePosition);
				gameplayEffectTriggered = true;
			}
		}
		else if (secondsSinceOrderGiven != -1f)
		{
			Dev.Log("AbActing", displayName, "is acting", secondsSinceOrderGiven);
			Managers.Turn.UnitIsActingSignal();
		}

		// Both limits must be passed, so a delay longer than actionDuration still fires the effect
		// before the timer is cleared.
		if (secondsSinceOrderGiven >= actionDuration
						&& secondsSinceOrderGiven >= animationDelay)
		{
			secondsSinceOrderGiven = -1;
		}
	}

	public virtual void Update()
	{

	}
	#endregion Every Tick

	#region Selection
	public virtual void DoSomethingOnArrival()
	{
	}

	/// <summary>
	/// Instant abilities pick their own target from the user's position and commit at once. A move
	/// state is saved first so the use can be replayed, and it is deleted again when no target
	/// exists and the ability is not adaptive. Other abilities just become the user's selected
	/// ability and wait for a target.
	/// </summary>
	public virtual void OnSelected()
	{
		Dev.Log("NoBlink", "OnSelected");
		// Sometimes when ability can only be used on self, use immediately instead of waiting for the
		// player to click on target:
		if (useImmediatelyWhenSelected)
		{
			Dev.Log("NoBlink", "triggerWhenSelected");
			string saveEvent = string.Format("{0} used {1}", user.name, AbilityClassName);
			GridPosition _targetPosition = FindBestTargetPosition(user.gridPosition);
			Managers.Save.SaveMoveState(saveEvent, GetUsageString(_targetPosition));
			if (_targetPosition == GridPosition.NullGridPosition && !adaptive)
			{
				Managers.Save.DeleteLastMoveState();
				return;
			}
			CommitAbility(_targetPosition);
		}
		else
		{
			user.SelectedAbility = this;
		}
	}
	
	/// <summary>
	/// Requires remaining uses (or unlimited uses), a user that can afford, act and use this
	/// ability, and the availability turn to have been reached.
	/// </summary>
	public virtual bool IsAvailable()
	{
		if ((usesRemainingInternal > 0 || maxUses < 0)
						&& user != null && user.CanAffordAbility(this) && user.IsAbleToAct()
						&& user.CanUseAbility(this))
				return TurnsTilAvailable() < 1;
		
		return false;
	}

	public virtual bool ShouldShowButton
	{
		get => true;
	}

	/// <summary>
	/// Writes each input of IsAvailable to the given log channel; it dereferences user, so a user
	/// must be set.
	/// </summary>
	public void LogWhyNotAvailable(string _channel)
	{
		Dev.Log(_channel, "usesremaining", usesRemainingInternal, "maxuses", maxUses,
			"user", user, "canafford", user.CanAffordAbility(this), "isabletoact",
			user.IsAbleToAct(), "CanUseAbility", user.CanUseAbility(this),
			"turnsTilAvailable", TurnsTilAvailable());
	}

	/// <summary>
	/// Example: turnAvailableOn 3 on turn 1 gives 2; on turn 5 the result of -2 is clamped to 0.
	/// </summary>
	public int TurnsTilAvailable()
	{
		int val = turnAvailableOn - Managers.Turn.ThisTurnNumber;
		if (val < 0)
			return 0;
		return val;
	}

	/// <summary>
	/// The base ranking is binary: 1 if some hostile can be targeted from the position, otherwise
	/// 0. CanBeUsedFrom relies on this ranking.
	/// </summary>
	public virtual int RankSourcePosition(GridPosition _sourcePosition)
	{
		if (FindBestTargetPosition(_sourcePosition) != GridPosition.NullGridPosition)
			return 1;
		else
			return 0;
	}

	/// <summary>
	/// Commits without player aiming and returns whether a use happened; unlike OnSelected, it
	/// saves no move state.
	/// </summary>
	public virtual bool CommitAbilityAtBestPosition()
	{
		Dev.Log("NoBlink", "CommitAbilityAtBestPosition");

		GridPosition _targetPosition = FindBestTargetPosition(user.gridPosition);
		if (_targetPosition != GridPosition.NullGridPosition || adaptive)
		{
			Dev.Log("NoBlink", "_targetPosition != null");
			CommitAbility(_targetPosition);
			return true;
		}

		return false;

	}

	/// <summary>
	/// Collects the positions of hostile people that CanTargetPositionFrom accepts from the given
	/// source and picks one at random, so repeated calls can differ. NullGridPosition means there
	/// was no candidate.
	/// </summary>
	public virtual GridPosition FindBestTargetPosition(GridPosition _fromPosition)
	{
		List<GridPosition> _targetablePositions = new List<GridPosition>();

		foreach (Person person in user.GetHostileTargetsList(true))
		{
			if (CanTargetPositionFrom(person.gridPosition, _fromPosition))
				_targetablePositions.Add(person.gridPosition);
		}

		if (_targetablePositions.Count > 0)
		{
			return Dev.GetRandomElementFromList(_targetablePositions);
		}
		else
			return GridPosition.NullGridPosition;
	}

	public virtual void OnInstantiateForPerson()  // Does nothing
	{
	}

	public virtual void CopySceneReferences(AbilitySO _oldAbility)
	{
	}

	public virtual void AllUnitsCompletedActing()  // Also does nothing.
	{
	}

	/// <summary>
	/// Builds the event log line. An empty logVerb gives text such as "used Fireball on Goblin". A
	/// custom verb has {name} replaced by the display name and the target's name appended, so
	/// "burns" becomes "burns Goblin". A target equal to the user is dropped, so self-use names no
	/// target.
	/// </summary>
	protected virtual void LogUse(GridPosition _targetPosition)
	{
		string verb = logVerb;
		if (verb.Contains("{name}"))
			verb = verb.Replace("{name}", displayName);
		Person target = Dev.LivingPersonAtPosition(_targetPosition);
		if (target == user)
			target = null;

		if (verb == "")
		{
			verb = "used " + displayName;
			if (target != null)
				verb += " on " + target.displayName;
		}
		else
			if (target != null)
				verb += " " + target.displayName;

		Managers.Events.SetColour(user.GetUIColour());
		Managers.Events.Log(user.displayName, verb);
	}
	#endregion Selection

	#region Save and Load
	/// <summary>
	/// The format is the user's instance id, the class name and the serialized target position,
	/// joined by '|'. GetGridPositionFromUsageString relies on exactly these three fields.
	/// </summary>
	public virtual string GetUsageString(GridPosition _targetPosition)
	{
		return $"{user.InstanceID}|{AbilityClassName}|{DataPair.ConvertValueToString(_targetPosition)}";
	}

	/// <summary>
	/// Any token count other than three, including when a field itself contains '|', is logged and
	/// gives NullGridPosition. A parse exception is handled the same way.
	/// </summary>
	protected GridPosition GetGridPositionFromUsageString(string _usageString)
	{
		try
		{
			string[] substrings = _usageString.Split('|');
			if (substrings.Length == 3)
				return DataPair.ConvertStringToGridPosition(substrings[2]);
			else
			{
				Dev.LogError("AbilityUsageString", "Usage string does not contain 3 tokens:",
					_usageString);
				return GridPosition.NullGridPosition;
			}
		}
		catch (System.Exception)
		{
			Dev.LogError("AbilityUsageString", "Cannot parse ability usage string:",
				_usageString);
			return GridPosition.NullGridPosition;
		}
	}

	/// <summary>
	/// Valid only when the position parses and the user can currently target it from its own
	/// position.
	/// </summary>
	public virtual bool UsageStringIsValid(string _usageString)
	{
		GridPosition _target = GetGridPositionFromUsageString(_usageString);
		return _target != GridPosition.NullGridPosition && CanTargetPosition(_target);
	}

	protected void SaveStateFromUsageString(string _usageString)
	{
		string _saveEvent = string.Format("{0} used {1}", user.name, AbilityClassName);
		Managers.Save.SaveMoveState(_saveEvent, _usageString);
	}

	/// <summary>
	/// Replays a recorded use: selects this ability, saves the move state with the same string,
	/// then commits. Unparseable strings are ignored, and targeting is not re-checked here.
	/// </summary>
	public virtual void CommitFromUsageString(string _usageString)
	{
		GridPosition _target = GetGridPositionFromUsageString(_usageString);
		if (_target != GridPosition.NullGridPosition)
		{
			user.SelectedAbility = this;
			SaveStateFromUsageString(_usageString);
			CommitAbility(_target);
		}
	}
	#endregion

	#region Previews
	/// <summary>
	/// Shows the cursor tile, the action pointer and a use-preview message. For a solid target it
	/// also shows damage and knockback previews pushed away from the source. Nothing happens unless
	/// both positions are set and the target is reachable.
	/// </summary>
	public virtual void WizardPreviewUseOnPosition(GridPosition _targetPosition,
		GridPosition _sourcePosition)
	{
		if (_targetPosition != GridPosition.NullGridPosition &&
				_sourcePosition != GridPosition.NullGridPosition &&
				CanTargetPositionFrom(_targetPosition, _sourcePosition))
		{
			Managers.TileSprite.PlaceTileSprite(TileSpriteType.Cursor, _targetPosition);
			Managers.Cursor.Set(CursorManager.CursorType.action);
			SignalAbilityUsePreview();
			
			TargetableObject _target = Dev.SolidTargetAtPosition(_targetPosition);
			if (_target != null)
			{
				_target.PreviewDamageAndKnockback(damage, knockback, _sourcePosition);
				SignalRetaliationPreviewForAttackOn(_target);
			}
		}
	}

	/// <summary>
	/// Marks every tile within _range of the target. Knockback previews here push away from the
	/// explosion centre rather than from the user.
	/// </summary>
	protected void WizardPreviewUseOnPositionExplosion(GridPosition _targetPosition,
		GridPosition _sourcePosition, int _range)
	{
		if (_targetPosition != GridPosition.NullGridPosition &&
				_sourcePosition != GridPosition.NullGridPosition &&
				CanTargetPositionFrom(_targetPosition, _sourcePosition))
		{
			Managers.Cursor.Set(CursorManager.CursorType.action);
			SignalAbilityUsePreview();

			Dev.ForEachTileInExplosion(_targetPosition, _range, (GridPosition _pos) =>
			{
				Managers.TileSprite.PlaceTileSprite(TileSpriteType.Cursor, _pos);
				TargetableObject _target = Dev.SolidTargetAtPosition(_pos);
				if (_target != null)
				{
					_target.PreviewDamageAndKnockback(damage, knockback, _targetPosition);
					SignalRetaliationPreviewForAttackOn(_target);
				}
			});
		}
	}

	protected void SignalAbilityUsePreview()
	{
		Managers.Message.SendMessage("PreviewAbilityUse", new AbilityUse(user, this));
	}

	/// <summary>
	/// A damage preview is sent only for person targets of damaging or knockback abilities. Main
	/// abilities also announce a standard-shot preview for any kind of target.
	/// </summary>
	protected void SignalRetaliationPreviewForAttackOn(TargetableObject _target)
	{
		if (damage > 0 || knockback > 0)
		{
			Person _personTarget = _target as Person;
			if (_personTarget != null)
			{
				Managers.Message.SendMessage("PreviewPersonDamaged",
					new DamageInfo(_personTarget, user, damage));
			}
		}
		if (isMainAbility)
		{
			Managers.Message.SendMessage("PreviewStandardShot",
				new TargetDamageInfo(_target, user));
		}
	}

	public virtual void HighlightPositionsTargetableWithAbility()
	{
		// This will highlight positions which can contain a target on top of them, on which the
		// player can use the current ability, _regardless_ of whether it actually contains
		// that target at the moment.

		if (highlightTargettablePositionsAsArea == true)
			PlaceTargetableTileSpriteArea();
		else
			PlaceTargetableTileSprites();
		
		// Instant abilities have no aiming step, so their preview is signalled when highlighting.
		if (useImmediatelyWhenSelected)
			SignalAbilityUsePreview();
	}

	/// <summary>
	/// Visits every valid level tile and skips tiles whose sprite type is None.
	/// </summary>
	protected void PlaceTargetableTileSprites()
	{
		Managers.Level.ForEachValidPosition((int x, int z) =>
		{
			GridPosition _pos = new GridPosition(x, z);
			if (CanTargetPosition(_pos) && GetTileSpriteTypeForTargetPosition(_pos)
							!= TileSpriteType.None)
			{
				Managers.TileSprite.PlaceTileSprite(GetTileSpriteTypeForTargetPosition(_pos),
					_pos);
			}
		});
	}

	/// <summary>
	/// Static, so one buffer is shared by all abilities; each area highlight clears it before
	/// filling it.
	/// </summary>
	protected static HashSet<GridPosition> highlightPositions = new HashSet<GridPosition>();

	protected void PlaceTargetableTileSpriteArea()
	{
		highlightPositions.Clear();
		Managers.Level.ForEachValidPosition((int x, int z) =>
		{
			GridPosition pos = new GridPosition(x, z);
			if (CanTargetPosition(pos))
			{
				highlightPositions.Add(pos);
			}
		});
		
		// The whole area uses a single sprite type, taken from whichever position the set
		// enumerates first.
		if (highlightPositions.Count > 0)
			Managers.TileSprite.PlaceTileSpriteArea(
				GetTileSpriteTypeForTargetPosition(highlightPositions.First()),
				highlightPositions);
	}

	protected virtual TileSpriteType GetTileSpriteTypeForTargetPosition(
		GridPosition _targetPosition)
	{
		return TileSpriteType.Target;
	}

	/// <summary>
	/// The enemy panel shows only the name and description. The player panel adds instructions and,
	/// on the first turn after the ability is granted, a NEW! tag in the friendly health colour.
	/// </summary>
	public virtual void ShowInfoPanel(bool _useEnemyAbilityPanel = false)
	{
		if (_useEnemyAbilityPanel)
		{
			Managers.UI.ShowEnemyAbilityPanel(displayName, description);
			ShowStatusItems(Managers.UI.enemyAbilityPanel.statusItems);
		}
		else
		{
			string _nameToShow = displayName;
			if (IsNewlyGranted())
				_nameToShow += $"   <color=#{ColorUtility.ToHtmlStringRGBA(Managers.UI.friendlyHealthColour)}>NEW!</color>";
			Managers.UI.ShowInfoPanel(_nameToShow, description, instructions);
			ShowStatusItems(Managers.UI.infoPanel.statusItems);
		}
		Managers.UI.ShowHealthSignal();
	}

	/// <summary>
	/// Perks come from the class's character, or from getPerksFromCharacter when that is set.
	/// Classes with hasAllPerks show every perk for this ability; others show only acquired ones.
	/// Class perks are reversed and then unioned with the level's stored perks for the same
	/// character, so a perk in both lists appears once. Damage, knockback and Neutralised items
	/// follow.
	/// </summary>
	public virtual void ShowStatusItems(StatusItemList _statusItems)
	{
		CharacterNames _nameToUse = user.classSO.character;
		if (user.classSO.getPerksFromCharacter != CharacterNames.None)
			_nameToUse = user.classSO.getPerksFromCharacter;

		// Perks
		// Combine the classSO and level lists of perks:
		IEnumerable<IAbilityPerk> classPerks = (user.classSO.hasAllPerks
				? Managers.Perks.GetAbilityPerks(_nameToUse, this)
				: Managers.Perks.GetAcquiredAbilityPerks(_nameToUse, this))
			.Select(_perk => _perk as IAbilityPerk)
			.Where(_perk => _perk != null && _perk.ShowInInfoPanel);
		
		IEnumerable<IAbilityPerk> storedPerks = Managers.Level.singleLevelPerks
			.Where(_perk => _perk.applicableCharacter == _nameToUse)
			.Select(_perk => _perk as IAbilityPerk)
			.Where(_perk => _perk != null && _perk.ShowInInfoPanel);

		IEnumerable<IAbilityPerk> combinedPerks = classPerks.Reverse().Union(storedPerks);

		foreach (var perk in combinedPerks)
		{
			ShowPerkStatusItem(_statusItems, perk);
		}

		ShowDamageKnockbackStatusItems(_statusItems);
			// Different abilities can have different damage and knockback effects...  
		
		if (IsNeutralised())
		{
			_statusItems.ShowStatusItem(Managers.StatusItems["Neutralised"]);
		}
	}

	/// <summary>
	/// A non-empty InfoPanelNameOverride replaces the perk's display name in the header.
	/// </summary>
	protected virtual void ShowPerkStatusItem(StatusItemList _statusItems, IAbilityPerk _perk)
	{
		StatusData perkStatusData = Managers.StatusItems["Perk"];
		string perkName = _perk.DisplayName;
		if (_perk.InfoPanelNameOverride != "")
			perkName = _perk.InfoPanelNameOverride;
		_statusItems.ShowStatusItem(
			perkStatusData.GetHeaderWithoutStatusName(perkName), _perk.Description,
			perkStatusData.colour, (bool)perkStatusData.icon);
	}

	/// <summary>
	/// Items with a zero value are skipped, so abilities without damage or knockback show neither.
	/// </summary>
	protected virtual void ShowDamageKnockbackStatusItems(StatusItemList _statusItems)
	{
		_statusItems.ShowStatusItemIfNonZero(damage, Managers.StatusItems["Damage"]);
		_statusItems.ShowStatusItemIfNonZero(knockback, Managers.StatusItems["Knockback"]);
	}

	#endregion

	/// <summary>
	/// True only when the user could otherwise pay the action points, has the Neutralised
	/// condition, and that condition blocks this ability.
	/// </summary>
	public bool IsNeutralised()
	{
		return (user.actionPointsRemaining >= actionPointCost
						&& user.conditions.HasCondition("Neutralised")
						&& NeutralisedCondition.BlocksAbility(this));
	}

	/// <summary>
	/// Adaptive abilities count as usable from any position.
	/// </summary>
	public bool CanBeUsedFrom(GridPosition _sourcePosition)
	{
		return RankSourcePosition(_sourcePosition) > 0 || adaptive;
	}

	/// <summary>
	/// Warms the pool with one instance of each effect prefab; this is skipped when no pool manager
	/// exists.
	/// </summary>
	public virtual void PreloadPrefabs()
	{
		if (Managers.Pool != null)
		{
			Managers.Pool.PreloadIfPoolable(muzzleFlashEffect, Managers.Effects.pfxContainer, 1);
			Managers.Pool.PreloadIfPoolable(impactEffect, Managers.Effects.pfxContainer, 1);
			Managers.Pool.PreloadIfPoolable(onUserPFX, Managers.Effects.pfxContainer, 1);
			Managers.Pool.PreloadIfPoolable(onTargetPFX, Managers.Effects.pfxContainer, 1);
		}
	}

	public bool CanTargetPosition(GridPosition _targetPosition)
	{
		return CanTargetPositionFrom(_targetPosition, user.gridPosition);
	}

	public bool CanTargetObjectFrom(TargetableObject _target, GridPosition _fromPosition)
	{
		return CanTargetPositionFrom(GetHostilePos(_target), _fromPosition);
	}

	public GridPosition GetHostilePos(TargetableObject _target)
	{
		if (usePreviewOfTargetPosition)
			return _target.PreviewedGridPosition;
		else
			return _target.gridPosition;
	}

	public void ShowEveryonesHealthIfNeeded()
	{
		if (showAllHealthWhenSelected && IsAvailable())
			Managers.UI.ShowHealthSignal();
	}

	/// <summary>
	/// The core targeting rule every derived ability must supply. Targeting checks, previews and
	/// best-target searches all go through it.
	/// </summary>
	public abstract bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _sourcePosition);

	/// <summary>
	/// Mana and action points are deducted without checks, so affordability must be confirmed
	/// earlier, for example through IsAvailable. The use counter drops only when maxUses is above
	/// zero, and endsTurn marks the user's turn complete.
	/// </summary>
	protected void PayForAbilityUse()
	{
		user.abilitiesUsedThisTurn++;
		if (ManaCost > 0)
			Managers.Message.SendMessage("WizardSpentMana", this);

		user.ReduceMana(ManaCost);
		user.actionPointsRemaining -= actionPointCost;

		if (maxUses > 0)
			usesRemainingInternal--;
		Dev.Log("EndsTurn", "PayForAbilityUse endsTurn", endsTurn);
		if (endsTurn)
		{
			user.turnCompleted = true;
			Dev.Log("EndsTurn", "set user turncomplete");

		}
	}

	/// <summary>
	/// Resets the one-shot flag. It then either arms the FixedUpdate countdown and extends the
	/// acting window by animationDelay, or applies the effect immediately.
	/// </summary>
	protected void StartCountdownToGameplayEffect(GridPosition _position)
	{
		gameplayEffectTriggered = false;
		if (animationDelay > 0f)
		{
			Managers.Turn.UnitIsActingFor(animationDelay);
			activatePosition = _position;
			secondsSinceOrderGiven = 0;
		}
		else
		{
			GameplayEffect(_position);
		}
	}
	#region FX
	public void ScreenshakeOnUse()
	{
		Managers.Camera.ScreenshakeByValues(screenShakeAmount, screenShakeDuration);
	}

	protected void PlayUseSound()
	{
		Dev.Log("CenserSounds", "PlayUseSound called");
		if (useSound != null)
		{
			Managers.Sound.PlaySound(useSound, user.transform.position, SoundType.Gameplay);
		}
	}

	protected void PlayImmediateSound()
	{
		if (immediateSound != null)
			user.PlaySound(immediateSound);
	}

	/// <summary>
	/// Passes animatorTrigger, which may be empty, to the user's animator.
	/// </summary>
	protected void TriggerAnimation()
	{
		user.myAnimator.TriggerAbility(animatorTrigger);
	}

	protected void CreateMuzzleFlash()
	{
		if (muzzleFlashEffect != null)
		{
			if (user.myMuzzle == null)
			{
				Debug.LogError(user.displayName + " doesn't have a muzzle set but needs one for abiilty " + displayName);
			}
			Dev.Log("MuzzleFlash", "Creating flash");
			GameObject _flash = Dev.InstantiateOrPool(muzzleFlashEffect,
				user.myMuzzle.transform.position, user.myMuzzle.transform.rotation);
			Dev.Log("MuzzleFlash", "created", _flash);
		}
	}

	protected void CreateMuzzleStartEffect()
	{
		if (muzzleStartEffect != null)
		{
			Dev.InstantiateOrPool(muzzleStartEffect, user.myMuzzle.transform);
		}
	}

	/// <summary>
	/// Places the effect at the tile raised by the bullet offset and turns it to face the user at
	/// the same height.
	/// </summary>
	protected virtual void CreateImpactEffectAt(GridPosition _groundPosition)
	{
		if (impactEffect != null)
		{
			GameObject _fx = Dev.InstantiateOrPool(impactEffect);
			_fx.transform.position = _groundPosition.AsVector3() + Dev.bulletOffset;
			_fx.transform.LookAt(user.transform.position + Dev.bulletOffset);
		}
	}
	#endregion fx

	/// <summary>
	/// Detaches the ability from the user before destroying this instance, so the user does not
	/// keep a destroyed ability.
	/// </summary>
	public void RemoveAndDestroy()
	{
		user.RemoveAbility(this);
		Destroy(this);
	}

	#region Equality
	/// <summary>
	/// Equality is by type and class name, not by instance, so per-person copies of the same
	/// ability compare equal. GetHashCode uses only the class name, which is consistent with this.
	/// </summary>
	public override bool Equals(object obj)
	{
		return obj is AbilitySO otherSO &&
				GetType() == otherSO.GetType() &&
				AbilityClassName == otherSO.AbilityClassName;
	}

	public override int GetHashCode() =>
		unchecked(1127298560 * -1521134295) + EqualityComparer<string>.Default.GetHashCode(AbilityClassName);

	/// <summary>
	/// A destroyed Unity object counts as null through its bool conversion, so a destroyed ability
	/// equals null and not a live one.
	/// </summary>
	public static bool operator==(AbilitySO a, AbilitySO b)
	{
		if ((object)a == null || !a)
		{
			return (object)b == null || !b;
		}
		return a.Equals(b);
	}

	public static bool operator !=(AbilitySO a, AbilitySO b)
	{
		return !(a == b);
	}
	#endregion Equality

	#region End-user functions
	/// <summary>
	/// If this is a new ability that has just been granted to the player,
	/// tells the player UI what color to draw it in
	/// </summary>
	/// <returns>(bool)</returns>
	public bool IsNewlyGranted()
	{
		return Managers.Turn.FirstTurn && Managers.Level.NewAbilityNames.Contains(AbilityClassName);
	}

	/// <summary>
	/// Calculates how much health the target will have remaining after the wizard
	/// uses this ability on them.
	/// </summary>
	/// <param name="_target">(Person)</param>
	/// <returns>(int)</returns>
	public virtual int TargetHealthRemainingAfterAbilityUsedOnThem(Person _target)
	{
		// Armour absorbs damage first, and neither value goes below zero. Example: damage 5,
		// armour 2 and health 4 give 3 damage and 1 health left; damage 1 against armour 3 gives 0
		// damage.
		var predictedDamage = Mathf.Max(0, damage - _target.currentArmour);
		return Mathf.Max(0, _target.currentHealth - predictedDamage);
	}
	
	public virtual void AssignPredictedDamageToTarget(Person _target)
	{
	}

	public virtual void LoadData(DataBlock _data)
	{
		// The key is AbilityClassName plus "UsesRemaining", and a missing key loads 0 uses.
		// Unlimited abilities neither save nor load a count.
		if (maxUses >= 0)
			UsesRemaining = _data.GetIntValueOrDefault(AbilityClassName + "UsesRemaining", 0);
	}

	public virtual void SaveData(IDataBlockRecorder _writer)
	{
		if (maxUses >= 0)
			_writer.WriteData(AbilityClassName + "UsesRemaining", UsesRemaining);
	}
	
	public virtual void FinishLoadingData()
	{
		
	}
	#endregion End-user functions

}
