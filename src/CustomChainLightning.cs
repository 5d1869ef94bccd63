/*
 * Builds a chain of targets one click at a time and then fires lightning through them in order.
 * Each committed target is added to currentVictims, a preview beam is drawn from the previous
 * link, and sourcePosition moves to that target so the next line-of-sight check starts from it.
 * Clicking a target already in the chain, or filling the chain, calls CastNow, which hands the
 * first victim to the base ability commit. GameplayEffect then damages every victim in list order
 * and draws the real beams, and ResetEverything clears the chain. Replays store the whole chain in
 * a '|'-separated usage string that CommitFromUsageString feeds back through CommitAbility.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Wizards;
using Wizards.People;
using Wizards.Perks;
using Wizards.SaveSystem;
using Wizards.TileSprite;
using Wizards.UI;

[CreateAssetMenu(menuName = "Abilities/Custom Chain Lightning")]
public class CustomChainLightning : AbilitySO, ILineOfSightAbility
{
	[Header("Custom Chain Lightning")]

	public GameObject beamObject;
	public GameObject beamPreview;

	public AudioClip selectTargetSound;

	/// <summary>
	/// Chain length before the targets perk and superchain are applied; MaxVictims derives the real
	/// cap from it.
	/// </summary>
	public int inspectorMaxVictims;
	/// <summary>
	/// Set once the conduits perk has refunded an action point this turn; cleared in StartOfTurn
	/// and saved and loaded under AbilityClassName + "ConduitsUsed".
	/// </summary>
	bool conduitsUsed;

	public float joltMagnitude;
	public float joltDuration;

	/// <summary>
	/// Line renderer of the first fired beam; Update keeps its start point pinned to the user's
	/// muzzle so it follows the casting animation.
	/// </summary>
	protected LineRenderer firstBolt;

	protected List<TargetableObject> currentVictims = new List<TargetableObject>();
	protected List<GameObject> previewLines = new List<GameObject>();
	/// <summary>
	/// Start of the next segment; NullGridPosition means no chain is in progress, which
	/// WizardPreviewUseOnPosition relies on to choose its preview source.
	/// </summary>
	protected GridPosition sourcePosition = GridPosition.NullGridPosition;

	/// <summary>
	/// Once true, it doubles MaxVictims and adds one to ManaCost until ResetEverything clears it.
	/// </summary>
	protected bool superchainActive;

	public override int ManaCost
	{
		get
		{
			if (!superchainActive)
			{
				return inspectorManaCost;
			}
			else
			{
				return inspectorManaCost + 1;
			}
		}
	}

	/// <summary>
	/// Depends only on owning the superchain perk, so it reports the most this cast can cost even
	/// before superchain is triggered.
	/// </summary>
	public override int MaxManaCost
	{
		get
		{
			if (!user.HasSpecialPerk("ChainShockSuperchain"))
			{
				return inspectorManaCost;
			}
			else
			{
				return inspectorManaCost + 1;
			}
		}
	}

	public bool useLineOfSight { get { return true; } }

	public bool blockedByTargets { get { return true; } }
	public bool blockedByCover { get { return true; } }
	public bool blockedByShields { get { return true; } }

	/// <summary>
	/// Line of sight is traced from the last chained victim, or from the user while the chain is
	/// empty.
	/// </summary>
	public GridPosition lineOfSightSource { get { return CurrentSegmentOrigin().gridPosition; } }

	/// <summary>
	/// Example: inspectorMaxVictims 3 with the targets perk gives 4, and an active superchain
	/// doubles that to 8.
	/// </summary>
	protected int MaxVictims()
	{
		int max = inspectorMaxVictims;
		if (user.HasSpecialPerk("ChainShockTargets"))
		{
			max++;
		}
		if (superchainActive)
		{
			max *= 2;
		}
		return max;
	}

	public GameObject controlPanelPrefab;
	ChainShockPanel myControlPanel;

	public override void OnInstantiateForPerson() 
	{
		base.OnInstantiateForPerson();
		
	}

	protected int CurrentVictimCount()
	{
		return currentVictims.Count;
	}

	public override void StartOfTurn() 
	{
		base.StartOfTurn();
		conduitsUsed = false;
	}

	TargetableObject CurrentSegmentOrigin()
	{
		if (currentVictims.Count == 0)
		{
			return user;
		}
		else
		{
			return currentVictims[currentVictims.Count-1];
		}
	}

	/// <summary>
	/// The first call of a new chain records _fromPosition as the segment start. A victim already
	/// in the chain always passes so that clicking it can cast; any other position needs a solid
	/// target away from the current source, an available ability and room left in the chain.
	/// </summary>
	public bool CanTargetPositionWithoutLineOfSight(GridPosition _targetPosition, GridPosition _fromPosition)
	{
		if (currentVictims.Count == 0)
		{
			sourcePosition = _fromPosition;
		}

		TargetableObject victim = Dev.SolidTargetAtPosition(_targetPosition);

		if (currentVictims.Contains(victim))
			return true;

		else if (victim != null && 
			_targetPosition != sourcePosition && 
			IsAvailable() && 
			CanAddMoreVictims())
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// The line-of-sight test uses the current segment origin as shooter but sourcePosition as the
	/// firing point, so each link is checked from the previous victim's cell.
	/// </summary>
	public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
	{
		if (CanTargetPositionWithoutLineOfSight(_targetPosition, _fromPosition))
		{
			TargetableObject shooter = CurrentSegmentOrigin();
			TargetableObject victim = Dev.SolidTargetAtPosition(_targetPosition);

			if (currentVictims.Contains(victim))
				return true;

			return Dev.ShooterCanHitVictimFrom(shooter, victim, sourcePosition);
		}
		return false;
	}

	/// <summary>
	/// Interactive commits pass true; replays in CommitFromUsageString pass false so no saved move
	/// state is removed.
	/// </summary>
	public override void CommitAbility(GridPosition _position)
	{
		CommitAbility(_position, true);
	}

	protected void CommitAbility(GridPosition _position, bool _deleteLastSave)
	{
		TargetableObject target = Dev.SolidTargetAtPosition(_position);

		// Re-selecting a chained victim is the signal to fire the chain as it stands.
		if (currentVictims.Contains(target))
		{
			CastNow();
		}
		else 
		{
			if (CanTargetPosition(_position) && CanAddMoreVictims())
			{
				currentVictims.Add(target);

				Dev.Log("ChainBeams", "enough mana, creating");
				previewLines.Add(CreateBeamBetween(sourcePosition.AsVector3(), target.transform.position, beamPreview));
				// Advances the segment start so the next preview, line-of-sight check and beam
				// begin at this victim.
				sourcePosition = target.transform.position.AsGridPosition();
				Managers.Sound.PlaySound(selectTargetSound);
				
				// A full chain fires at once; otherwise the player keeps adding targets.
				if (!CanAddMoreVictims())
				{
					CastNow();
				}
				else 
				{
					if (MaxVictims() < CurrentVictimCount() && CanActivateSuperchain())
					{
						superchainActive = true;
					}
					if (_deleteLastSave && currentVictims.Count > 1)
					{
						Managers.Save.DeleteLastMoveState();
				}
				}
			}
		}
	}

	/// <summary>
	/// With the conduits perk unused this turn, chaining through any friendly refunds one action
	/// point, at most once per turn. Each victim then receives a "ChainShockHit" message before the
	/// base commit starts the cast at the first victim; the other victims stay in currentVictims
	/// for NotifyTargets and GameplayEffect.
	/// </summary>
	public void CastNow()
	{
		if (user.HasSpecialPerk("ChainShockConduits") && !conduitsUsed)
		{
			IEnumerable<Person> _friendlies = user.GetFriendlyTargetsList();
			if (currentVictims.Any(_person => _friendlies.Contains(_person)))
			{
				user.actionPointsRemaining ++;
				conduitsUsed = true;
			}
		}
		// Sets an achievement when the chain's last link is the caster.
		if (currentVictims.Last() == user)
		{
			Managers.Steam.SetAchievement("ACH_CLOSED_LOOP");
		}

		//send the chainshock with the target as the unit - so receivers can check if they've been chained
		foreach (var _victim in currentVictims)
		{
			Managers.Message.SendMessage("ChainShockHit", _victim);
		}

		//should only do once - want back to index 0 but not double one
		Managers.Save.DeleteLastMoveState();
		base.CommitAbility(currentVictims[0].gridPosition);
	}

	protected override void ShowPerkStatusItem(StatusItemList _statusItems, IAbilityPerk _perk)
	{
		if (_perk.SaveName == "ChainShockConduits" && conduitsUsed)
		{
			StatusData exhausted = Managers.StatusItems["Perk"];
			string name = _perk.DisplayName;
			if (_perk.InfoPanelNameOverride != "") name = _perk.InfoPanelNameOverride;
			_statusItems.ShowStatusItem(exhausted.GetHeaderWithoutStatusName(name), _perk.Description + ("\n<color=red>Already used this turn.</color>"), exhausted.colour, exhausted.icon != null);
		}
		else 
		{
			base.ShowPerkStatusItem(_statusItems, _perk);
		}
	}

	/// <summary>
	/// Runs the base notification once per victim position instead of once for _position. The
	/// positions are captured first and the list is rebuilt from whatever solid target now stands
	/// at each of them; a missing target yields null, which FixedUpdate treats as a reason to reset
	/// when no ability is in progress.
	/// </summary>
	protected override void NotifyTargets(GridPosition _position)
	{
		//we lose the victims as we go through the abilities
		List<GridPosition> positionList = new List<GridPosition>();
		foreach (TargetableObject victim in currentVictims)
		{
			positionList.Add(victim.gridPosition);
		}
		foreach (TargetableObject victim in currentVictims)
		{
			base.NotifyTargets(victim.gridPosition);
		}
		currentVictims.Clear();
		foreach (GridPosition victim in positionList)
		{
			currentVictims.Add(Dev.SolidTargetAtPosition(victim));
		}
	}

	protected override void StartAction(GridPosition _position)
	{
		base.StartAction(_position);
		// The caster turns toward the first link, where the first bolt lands.
		user.InstantFacePosition(currentVictims[0].transform.position);
		TriggerAnimation();
		user.PlaySound(immediateSound);
		CreateMuzzleStartEffect();
			
		Dev.Log("Chaining", "currentVictims", currentVictims.Count);
		Dev.Log("Chaining", "can target");
		ScreenshakeOnUse();
	}

	/// <summary>
	/// Each bolt starts where the previous one ended and each victim is knocked back away from the
	/// previous link. The first start is the muzzle minus bulletOffset, because CreateBeamBetween
	/// adds the offset back. With the force perk only the last victim gets +2 knockback: knockback
	/// 1 becomes 3 for it and stays 1 for the rest.
	/// </summary>
	protected override void GameplayEffect(GridPosition _position)
	{
		Dev.Log("Chaining", "FireNow currentVictims", currentVictims.Count);
		DestroyPreviewBeams();
		
		if (currentVictims.Count > 0)
		{
			firstBolt = null;
			Vector3 start = user.myMuzzle.transform.position - Dev.bulletOffset;

			//many anims will happen at once
			//beciase they play once per bolt, call from here
			for (int i = 0; i < currentVictims.Count; i++)
			{
				Dev.Log("Chaining", "victim", i);
				CreateImpactEffectAt(currentVictims[i].gridPosition);
				int kback = knockback;
				if (i == currentVictims.Count - 1 && user.HasSpecialPerk("ChainShockForce"))
				{
					kback += 2;
				}
				currentVictims[i].TakeDamageAndKnockback(damage, kback, start, user);

				Vector3 targetPosition = currentVictims[i].transform.position;
				Dev.BreakWindowsBetweenGroundPositions(start, targetPosition);

				GameObject newBeam = CreateBeamBetween(start, targetPosition, beamObject);
				LineRenderer line = newBeam.GetComponent<LineRenderer>();
				if (firstBolt == null)
				{
					firstBolt = line;
				}

				start = targetPosition;
			}

			PlayUseSound();

			//maybe some of this (or all) should be on animation
			Managers.Time.ChangeTimeScale (0.05f, 0.2f, 1f, 0.1f);
			// The camera jolt points from the caster toward the first victim.
			Vector3 jolt = currentVictims[0].transform.position - user.transform.position;
			Managers.Camera.ScreenJolt(jolt, joltMagnitude, joltDuration);
		}

		Dev.Log("Chaining", "reset at end of GameplayEffect");
		// Clears victims, previews, source and superchain so the next use starts a fresh chain.
		ResetEverything();
	}

	/// <summary>
	/// For a new target, the force perk bonus is added to the preview only when this click will
	/// close the chain: with MaxVictims 4 and 3 victims chained, and superchain unable to extend
	/// it. Once a chain exists, the preview is drawn from sourcePosition. Re-hovering the last
	/// victim previews the cast as fired from the link before it, with the bonus, while other
	/// chained victims only get a cursor.
	/// </summary>
	public override void WizardPreviewUseOnPosition(GridPosition _targetPosition, GridPosition _fromPosition)
	{
		TargetableObject target = Dev.SolidTargetAtPosition(_targetPosition);
		if (!currentVictims.Contains(target)) 
		{
			// Restored after the preview so the perk bonus is not kept.
			int intendedKnockback = knockback;
			if (user.HasSpecialPerk("ChainShockForce"))
			{
				if (currentVictims.Count == MaxVictims()-1)
				{
					if (!user.HasSpecialPerk("ChainShockSuperchain") || !CanActivateSuperchain())
					{
						knockback += 2;
					}
				}
			}
			if (sourcePosition == GridPosition.NullGridPosition)
			{
				base.WizardPreviewUseOnPosition(_targetPosition, _fromPosition);
			}
			else 
			{
				base.WizardPreviewUseOnPosition(_targetPosition, sourcePosition);
			}
			knockback = intendedKnockback;
		}
		else 
		{
			if (currentVictims[currentVictims.Count-1] == target)
			{
				// With a single victim the segment starts at the caster's own position.
				GridPosition source = _fromPosition;
				if (currentVictims.Count > 1)
				{
					source = currentVictims[currentVictims.Count-2].gridPosition;
				}
				int originalKnockback = knockback;
				if (user.HasSpecialPerk("ChainShockForce"))
				{
					knockback += 2;
				}
				base.WizardPreviewUseOnPosition(_targetPosition, source);
				knockback = originalKnockback;
				Managers.Cursor.Set(CursorManager.CursorType.chainShock);
			}
			else 
			{
				//target is in the list of things we've already added to the chain, so just draw cursor on top
				Managers.TileSprite.PlaceTileSprite(TileSpriteType.Cursor, _targetPosition);
				Managers.Cursor.Set(CursorManager.CursorType.chainShock);
			}
		}
	}

	public override bool IsAvailable()
	{
		return base.IsAvailable();
	}

	/// <summary>
	/// Unless the ability is in progress, the chain is dropped when any victim has been destroyed,
	/// which Unity's overloaded null comparison reports as null, or when the user deselects this
	/// ability or another wizard is selected.
	/// </summary>
	public override void FixedUpdate()
	{
		base.FixedUpdate();
		
		
		//if there are no victims then there are no previews and no dead targets either therefore this shouldn't happen
		//just trying to avoid lots of incidental extra stuff but could also check for destroyed objects always in update
		if (currentVictims.Count > 0 || previewLines.Count > 0)
		{
			//some of the targets may have died.  cancel so that stuff doesn't complain
			bool _anyVictimsMissing = false;
			foreach (TargetableObject victim in currentVictims)
			{
				if (victim == null)
				{
					_anyVictimsMissing = true;
				}
			}
			if (!AbilityInProgress)
			{
				if (_anyVictimsMissing || user.SelectedAbility != this || Managers.Control.GetSelectedWizard() != user)
				{
					Dev.Log("Chaining", "reset in fixedupdate");
					Dev.Log("Chaining", "_anyVictimsMissing", _anyVictimsMissing);
					Dev.Log("Chaining", "user.selectedAbility != this", user.SelectedAbility != this);
					Dev.Log("Chaining", "Managers.Control.GetSelectedWizard() != user", Managers.Control.GetSelectedWizard() != user);
					ResetEverything();
				}
			}
		}
	}

	//this one is dependent on having a button for the ability...
	//not sure if i can have a ui element unattached to a button somehow (or have a button for an ability self-destruct)
	//additional ability ui perhaps also
	public override void Update()
	{
		base.Update();
		AbilityButton selfButton = Managers.UI.GetButtonForAbility(this);
		if (!AbilityInProgress && Managers.Turn.GetUnitIsActing())
		{
			ResetEverything();
		}
		if (selfButton != null)
		{
			if (user.SelectedAbility == this && currentVictims.Count > 0 && selfButton.visible && !AbilityInProgress)	
			{
				Managers.UI.chainShockPanel.SetAbilityAndShowSignal(this);
				
				bool targetedPerk = user.HasSpecialPerk("ChainShockSuperchain");
				
				string postfix = "<color=white>";

				string buttonText = "<color=#01DFFF>Cast now</color>";
				// ManaCost exceeds 1 only when superchain is active or the base cost is already
				// above 1.
				if (targetedPerk && ManaCost > 1)
				{
					buttonText += " " + Managers.StatusItems.GetStatusData("Mana").GetSpriteTag() + "2";
				}
				buttonText += "\n" + postfix + CurrentVictimCount() + " of ";
				if (targetedPerk && !superchainActive && CanActivateSuperchain())
				{
					buttonText += MaxVictims() * 2 + " targets</color>";
				}
				else 
				{
					buttonText += MaxVictims() + " targets</color>";
				}

				Managers.UI.chainShockPanel.SetCastButtonText(buttonText);
			}
		}
		if (firstBolt != null && user != null)
		{
			this.firstBolt.SetPosition(0, user.myMuzzle.transform.position);
		}
		if (currentVictims.Count > 0)
		{
			//for some reason if this is used only when reallt have a target then sometimes it doesn't report
			SignalAbilityUsePreview();
		}
	}

	/// <summary>
	/// True while under the cap, or while superchain could still activate and double it.
	/// </summary>
	protected bool CanAddMoreVictims()
	{
		return (CurrentVictimCount() < MaxVictims() || CanActivateSuperchain());
	}

	/// <summary>
	/// Requires the perk, no superchain yet this chain, and mana of at least the base cost plus
	/// one; with inspectorManaCost 1 the user needs 2 mana.
	/// </summary>
	protected bool CanActivateSuperchain()
	{
		if (!superchainActive && user.HasSpecialPerk("ChainShockSuperchain") && user.mana >= inspectorManaCost+1)
		{
			return true;
		}
		return false;
	}

	public override void ShowStatusItems(StatusItemList _statusItems)
	{
		base.ShowStatusItems(_statusItems);
	}

	/// <summary>
	/// Both endpoints are raised by bulletOffset so the beam runs at shot height; the object comes
	/// from Dev.InstantiateOrPool.
	/// </summary>
	protected GameObject CreateBeamBetween(Vector3 _from, Vector3 _to, GameObject _prefab)
	{
		GameObject newBeam = Dev.InstantiateOrPool(_prefab, _from, Quaternion.identity);
		LineRenderer line = newBeam.GetComponent<LineRenderer>();

		line.enabled = true;

		line.SetPosition(0, _from + Dev.bulletOffset);
		line.SetPosition(1, _to + Dev.bulletOffset);
		
		Dev.Log("ChainBeams", "beam created");

		return newBeam;
	}

	public void ResetEverything()
	{
		Dev.Log("Chaining", "ResetEverything");
		DestroyPreviewBeams();
		currentVictims.Clear();
		sourcePosition = GridPosition.NullGridPosition;
		superchainActive = false;
	}

	protected void DestroyPreviewBeams()
	{
		// Destroys every preview beam object and empties the list so that FixedUpdate's emptiness
		// check stays accurate.
		for (int i = previewLines.Count - 1; i >= 0; i--)
		{
			Destroy(previewLines[i]);
		}
		previewLines.Clear();
	}

	protected void OnDestroy()
	{
		Dev.Log("Chaining", "reset in OnDestroy");
		//At the moment we only ever encounter this class destroyed because of loading a new level
		//but when storing tiles at the start of a level, this currentVictims stuff matters
		ResetEverything();
	}

	/// <summary>
	/// Logs the victims as a comma-separated list of display names in chain order, with no comma
	/// after the last name.
	/// </summary>
	protected override void LogUse(GridPosition _targetPosition)
	{
		Managers.Events.SetColour(user.GetUIColour());
		string victimsString = "";
		for (int i = 0; i < currentVictims.Count; i++)
		{
			victimsString += currentVictims[i].displayName;
			if (i  <  currentVictims.Count - 1)
			{
				victimsString += ", ";
			}
		}
		Managers.Events.Log(user.displayName, "cast", displayName, "on", victimsString);
	}

	/// <summary>
	/// Encodes the chain as the base usage string for the first victim followed by "|" and each
	/// later victim's position; an empty chain uses NullGridPosition.
	/// </summary>
	public string GetUsageString()
	{
		if (currentVictims.Count < 1)
		{
			return base.GetUsageString(GridPosition.NullGridPosition);	
		}
		else 
		{
			string usageString = base.GetUsageString(currentVictims[0].gridPosition);
			for (int i = 1; i < currentVictims.Count; i ++)
			{
				usageString += "|" + DataPair.ConvertValueToString(currentVictims[i].gridPosition);
			}
			return usageString;
		}
	}

	/// <summary>
	/// Appends the pending target, so a string built for a re-clicked last victim replays as that
	/// final cast-triggering click.
	/// </summary>
	public override string GetUsageString(GridPosition _targetPosition)
	{
		return GetUsageString() + "|" + DataPair.ConvertValueToString(_targetPosition);
	}

	/// <summary>
	/// Positions are read from the third '|'-separated field onward; "a|b|p1|p2" yields [p1, p2].
	/// Fewer than three fields, or any parse exception, logs an error and returns null.
	/// </summary>
	protected GridPosition[] GetPositionListFromUsageString(string _usageString)
	{
		try 
		{
			string[] split = _usageString.Split(new char[] { '|' }, StringSplitOptions.None);
			if (split.Length >= 3)
			{
				GridPosition[] _targets = new GridPosition[split.Length - 2];
				for (int i = 2; i < split.Length; i++)
				{
					_targets[i -2] = DataPair.ConvertStringToGridPosition(split[i]);
				}
				return _targets;
			}
			else {
				Dev.LogError("CustomChainLightning", "Unable to parse Usage String:", _usageString);
			}
			return null;
		}
		catch (Exception)
		{
			Dev.LogError("CustomChainLightning", "Unable to parse Usage String:", _usageString);
			return null;
		}
	}

	/// <summary>
	/// Rebuilds the chain in memory to check that every position is targetable in order, including
	/// superchain growth, and resets on every exit so no state remains. A repeated position passes
	/// without being added twice.
	/// </summary>
	public override bool UsageStringIsValid(string _usageString)
	{
		GridPosition[] _targets = GetPositionListFromUsageString(_usageString);

		if (_targets != null && _targets.Length >= 1)
		{
			ResetEverything();
			for (int i = 0; i < _targets.Length; i ++)
			{
				if (!CanTargetPosition(_targets[i]))
				{
					ResetEverything();
					return false;
				}
				TargetableObject target = Dev.SolidTargetAtPosition(_targets[i]);
				if (!currentVictims.Contains(target))
				{
					currentVictims.Add(target);
					sourcePosition = target.transform.position.AsGridPosition();
					if (MaxVictims() < CurrentVictimCount() && CanActivateSuperchain())
					{
						superchainActive = true;
					}
				}
			}
			ResetEverything();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Selects the ability, restores the saved state and replays each position without deleting
	/// saves; if no commit has already started the ability, CastNow fires whatever chain was built.
	/// </summary>
	public override void CommitFromUsageString(string _usageString)
	{
		GridPosition[] _targets = GetPositionListFromUsageString(_usageString);
		if (_targets != null && _targets.Length >= 1)
		{
			user.SelectedAbility = this;
			SaveStateFromUsageString(_usageString);
			ResetEverything();
			for (int i = 0; i < _targets.Length; i ++)
			{
				CommitAbility(_targets[i], false);
			}
			if (!AbilityInProgress)
			{
				CastNow();
			}
		}
		else 
		{
			Dev.LogError("CustomChainLightning", "Cannot Commit from Usage String:", _usageString);
		}
	}

	/// <summary>
	/// Only the conduits flag needs saving, because the chain itself is cleared between turns and
	/// actions.
	/// </summary>
	public override void SaveData(IDataBlockRecorder _writer)
	{
		base.SaveData(_writer);
		_writer.WriteData(AbilityClassName + "ConduitsUsed", conduitsUsed);
	}

	public override void LoadData(DataBlock _data)
	{
		base.LoadData(_data);
		conduitsUsed = _data.GetBoolValueOrDefault(AbilityClassName + "ConduitsUsed", false);
	}

	public override void FinishLoadingData()
	{
		base.FinishLoadingData();
	}
}
