/*
 * Implements a straight-line charge ability. A unit rushes along a row or column, stops on the
 * empty square in front of whatever blocks it, and strikes any solid target standing one square
 * further on. CanTargetPositionFrom accepts only such stopping squares. CommitAbility records the
 * victim square, StartAction sets knockback from the charge length, and GameplayEffect forces the
 * user along a direct path. On arrival, DoSomethingOnArrival starts timers that FixedUpdate counts
 * down to deliver the hit, play the shield-drop sound and possibly refund an action point.
 */
using System.Linq;
using UnityEngine;
using Wizards;
using Wizards.Interactive;
using Wizards.People;
using Wizards.Effects;
using Wizards.SaveSystem;
using Wizards.UI;

[CreateAssetMenu(menuName = "Abilities/Charge")]
public class Charge : AbilitySO
{
	[Header("Charge")]
	public float joltAmount;
	public float joltDuration;

	/// <summary>
	/// Only slowmoFadeout is scaled by knockback in HitVictimAtPosition; the time scale and
	/// duration are used as they stand.
	/// </summary>
	public float slowmoTimeScale;
	public float slowmoDuration;
	public float slowmoFadeout;

	/// <summary>
	/// Seconds between arriving and dealing the hit.
	/// </summary>
	public float impactDelay;
	/// <summary>
	/// Countdown armed by DoSomethingOnArrival; the hit fires on the tick that takes it to zero or
	/// below, so it fires once.
	/// </summary>
	float secondsTilImpact = 0;
	/// <summary>
	/// Square one step past the chosen target, set in CommitAbility; null when nothing solid is
	/// there or the way to it is blocked.
	/// </summary>
	GridPosition victimPosition;
    /// <summary>
    /// Gates the rampage refund and is saved with the ability.
    /// </summary>
    private bool hitAVictimLastTime = false;
    public float slowMoDelay = 0.1f;
	/// <summary>
	/// FixedUpdate writes this back into actionPointCost on every tick, so any other change to the
	/// cost lasts only until the next fixed step.
	/// </summary>
	int normalActionPointCost;
    /// <summary>
    /// Cleared in StartOfTurn, which limits the ChargeRampage refund to one per turn.
    /// </summary>
    private bool rampageUsedThisTurn = false;
	/// <summary>
	/// Negative means not yet arrived; it starts counting once the impact countdown first runs.
	/// </summary>
	float secondsSinceArrive = -1.0f;
	public AudioClip shieldDropSound;
	public float shieldDropDelay;
	float secondsTilShieldDrop = -1.0f;

	ContinuousParticleEffect chargePFX;
	AudioSource useSoundSource;

    public override void OnInstantiateForPerson()
    {
        base.OnInstantiateForPerson();
        normalActionPointCost = actionPointCost;
    }
	public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
	{
		if (!IsAvailable() || _fromPosition == _targetPosition || !Dev.PositionsAreIn4DirectionalLine(_fromPosition, _targetPosition))
		{
			return false;
		}
		// The target square itself must be empty, since the user stops on it.
		if (Dev.SolidTargetAtPosition(_targetPosition) != null)
			return false;
        if (!CanChargeBetween(_fromPosition, _targetPosition))
            return false;
		// For example, from (0,0) to (3,0) the unit vector is (1,0), the distance is 3 and the
		// overshot square is (4,0).
		GetOvershotPosition(_fromPosition, _targetPosition, out GridPosition unitVector, out float distance, out GridPosition overshotPos);

		//	special rule: if the overshot spot is also legal, 
		//	this isn't a legal target spot (because we'll trigger on the overshot instead)
		if (Dev.PositionIsWalkableGround(overshotPos) && CanChargeBetween(_targetPosition, overshotPos) && Dev.SolidTargetAtPosition(overshotPos) == null)
		{
			return false;
		}

		// Checks squares 1 through distance, target included; in the example above that is (1,0),
		// (2,0) and (3,0).
		for (int i = Mathf.RoundToInt(distance), j = 1; j <= i; j++)
		{
			GridPosition positionAtDist = _fromPosition + (unitVector * j);
			if (!Dev.PositionIsWalkableGround(positionAtDist))
			{
				return false;
			}
            // With ChargeSelective the path may pass through occupied squares, but every square
            // must still be walkable.
            if (Dev.SolidTargetAtPosition(positionAtDist) != null && !user.HasSpecialPerk("ChargeSelective"))
				return false;
		}
		return true;
	}
    private bool CanChargeBetween(GridPosition _fromPosition, GridPosition _toPosition)
    {
        // Blocked by any wall between the squares at low-cover height.
        if (Dev.NothingBetween(_fromPosition.AsVector3(), _toPosition.AsVector3(), Layers.WallLayerOnly, Dev.lowCoverOffset) == false)
            return false;
        // Objects on the door layer block the charge unless they carry a Door component.
        if (Dev.FindObjectsBetween(_fromPosition.AsVector3(), _toPosition.AsVector3(), Dev.lowCoverOffset, Layers.DoorLayer).Any(_door => _door.GetComponent<Door>() == null))
            return false;
        return true;
    }
	public override void CommitAbility(GridPosition _position)
	{
        victimPosition = GetOvershotPosition(user.gridPosition, _position);//due to the way CanChargeBetween works, we have to calculate from the user gridPosition because _position[i] isn't actually coming from _position[i-1]
        // The victim is kept only if something solid is there and nothing blocks the step from the
        // target to it; otherwise FixedUpdate deals no hit.
        if (Dev.SolidTargetAtPosition(victimPosition) == null ||  ! CanChargeBetween(_position, victimPosition))
            victimPosition = null;

        hitAVictimLastTime = victimPosition != null;
		base.CommitAbility(_position);
	}
	protected override void NotifyTargets(GridPosition _position)
	{
		// Only a living person at the victim square is told it is being targeted.
		if (victimPosition!=null)
		{
			Person livingPerson = Dev.LivingPersonAtPosition(victimPosition);
			if (livingPerson)
			{
				livingPerson.OnBeingTargeted(user);
			}
		}
	}

	protected override void StartAction(GridPosition _position)
	{
		base.StartAction(_position);
		Dev.Log("EnemyCharge", "charge UseOnPosition");
		Dev.Log("EnemyCharge", "charge UseOnPosition CanTargetPosition");
        if (Dev.SolidTargetAtPosition(victimPosition))
        {
            // Knockback equals the charge length, measured from the user's current square to the
            // target.
            SetKnockback(_position, user.gridPosition);
        }
		
		TriggerAnimation();

		PlayImmediateSound();
		Managers.Turn.UnitIsActingSignal();

		Dev.PauseIfChannel("ChargeImpactTiming");

		// This ability must *always* start by facing this position, even on enemies.
		user.InstantFacePosition(_position);
	}
	protected override void GameplayEffect(GridPosition _position)
	{
		useSoundSource = Managers.Sound.PlaySound(useSound, user.transform.position, SoundType.Gameplay);

		// Replaces any normal path with a straight line to the target.
		user.ForceCustomPath(ListPath.CreateDirectPath(user.transform.position, _position.AsVector3()), 20.0f, this);

		if (onUserPFX != null)
		{
			// The effect is attached to the user at bullet height and kept so DoSomethingOnArrival
			// can stop it.
			GameObject gameObject = Dev.InstantiateOrPool(onUserPFX, user.transform);
			gameObject.transform.localPosition = Dev.bulletOffset;
			chargePFX = gameObject.GetComponent<ContinuousParticleEffect>();
		}
	}

	void GetOvershotPosition(GridPosition from, GridPosition to, out GridPosition unitVector, out float distance, out GridPosition overShotPos)
	{
		GridPosition delta = to - from;
		unitVector = delta.Normalized4Dir();
		distance = delta.magnitude;
		overShotPos = to + unitVector;
	}
    GridPosition GetOvershotPosition(GridPosition from, GridPosition to)
    {
        GetOvershotPosition(from, to, out GridPosition unitVector, out float distance, out GridPosition overShotPos);
        return overShotPos;
    }

    private void SetKnockback(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        // For example, a charge of distance 4 with ChargeExtraKnockback gives 7, while a distance
        // of 2 stays 2 whatever the perks.
        knockback = Mathf.RoundToInt(GridPosition.Distance(_targetPosition, _fromPosition));
        if (knockback >= 3 && user.HasSpecialPerk("ChargeExtraKnockback"))
            knockback += 3;
    }
	public override void WizardPreviewUseOnPosition(GridPosition _targetPosition, GridPosition _fromPosition)
	{
		// The preview uses the same knockback rule as the real charge.
		SetKnockback(_targetPosition, _fromPosition);
		base.WizardPreviewUseOnPosition(_targetPosition, _fromPosition);
	}
	public override void DoSomethingOnArrival()
	{
		user.myAnimator.ResetHitTriggers();
		user.myAnimator.TriggerAbility("chargeImpact");
		Dev.Log("ChargeImpactTiming", "SetTrigger chargeImpact");
		// Arms both countdowns that FixedUpdate runs down.
		secondsTilImpact = impactDelay;
		secondsTilShieldDrop = shieldDropDelay;
		Dev.Log("chargedelay", "DoSomethingOnArrival", secondsTilImpact.ToString());
		if (chargePFX != null)
		{
			chargePFX.Stop();
			chargePFX = null;
		}
	}

    public override void StartOfTurn()
    {
        base.StartOfTurn();
        rampageUsedThisTurn = false;
    }
	public override void FixedUpdate()
	{
		base.FixedUpdate();
		Dev.Log("chargedelay", "Update secondsTilImpact" + secondsTilImpact.ToString());
		// A dead user has its timers zeroed so neither the hit nor the shield sound fires;
		// secondsSinceArrive is set to zero and keeps counting.
		if (!user.Alive())
		{
			secondsSinceArrive = 0.0f;
			secondsTilImpact = 0;
			secondsTilShieldDrop = 0;
		}

		actionPointCost = normalActionPointCost;

		if (secondsTilImpact > 0)
		{
			// Keeps the turn marked as busy until the hit lands.
			Managers.Turn.UnitIsActingSignal();
			secondsTilImpact -= Time.deltaTime;
			if (secondsSinceArrive < 0.0f)
			{
				secondsSinceArrive = 0.0f;
			}
			Dev.Log("chargedelay", "decrementing time, now" + secondsTilImpact.ToString());
			if (secondsTilImpact <= 0 && victimPosition != null)
			{
                // The refund is granted before the hit is dealt.
                RefundActionCostIfPerk();
				HitVictimAtPosition(victimPosition);
			}
		}
		if(secondsTilShieldDrop>0)
        {
			secondsTilShieldDrop -= Time.deltaTime;
			if(secondsTilShieldDrop<=0)
            {
				// Plays once, on the tick that takes the countdown to zero or below.
				Managers.Sound.PlaySound(this.shieldDropSound, SoundType.Gameplay);
            }
        }
		if (secondsSinceArrive >= 0.0f)
		{
			secondsSinceArrive += Time.deltaTime;
			Dev.Log("ChargeImpactTiming", "secondsSinceArrive", secondsSinceArrive.ToString());
		}
	}

    private void RefundActionCostIfPerk()
    {
        // ChargeRampage refunds one point per turn, while ChargeRampageInfinite refunds on every
        // hit; both need the last commit to have found a victim. OnSelected runs again after the
        // point is added.
        if ((user.HasSpecialPerk("ChargeRampage") || user.HasSpecialPerk("ChargeRampageInfinite")) && (!rampageUsedThisTurn || user.HasSpecialPerk("ChargeRampageInfinite")) && hitAVictimLastTime)
        {
            user.actionPointsRemaining += 1;
            rampageUsedThisTurn = true;
            OnSelected();
        }
    }

    public void HitVictimAtPosition(GridPosition _position)
	{
		Dev.LogSingle("charge do something", "ChargeArrive");
		TargetableObject targetableObject = Dev.SolidTargetAtPosition(_position, findDashWalked: false);
		if ((bool)targetableObject)
		{
			if (isMainAbility)
			{
				Managers.Message.SendMessage("StandardShotFired", targetableObject);
			}
            // Every listed door is handed the user square and the victim square.
            Lists.Doors.ForEach(_door => {
                _door.BreakThroughDoor(user.gridPosition, _position);
            });
			Dev.LogSingle("unit found", "ChargeArrive");
			targetableObject.TakeDamageAndKnockback(damage, knockback, user.transform.position, user);
			CreateImpactEffectAt(targetableObject.gridPosition);
			user.PlaySound(impactSound);
			if (useSoundSource != null)
			{
				useSoundSource.Stop();
			}
			// Scales the camera effects by knockback and caps them at full strength; knockback 2
			// gives 3/6 = 0.5, and knockback 5 or more gives 1.
			float num = (float)Mathf.Min(6, 1 + knockback) / 6f;
			Managers.Camera.ScreenshakeByValues(screenShakeAmount * num, screenShakeDuration * num);
			Managers.Camera.ScreenJolt(_position.AsVector3() - user.transform.position, joltAmount * num, joltDuration * num);
            Managers.Time.ChangeTimeScale(slowmoTimeScale, slowmoDuration, slowmoFadeout * num, slowMoDelay);
        }
	}

	protected override void ShowDamageKnockbackStatusItems(StatusItemList _statusItems)
	{
		_statusItems.ShowStatusItemIfNonZero(damage, Managers.StatusItems["Damage"]);
		// Knockback is shown as an open range starting at 1, since its value depends on charge
		// length.
		_statusItems.ShowStatusItemRange(1, int.MaxValue, Managers.StatusItems["ChargeKnockback"]);
	}

	public override void SaveData(IDataBlockRecorder _writer)
	{
		base.SaveData(_writer);
		// Only the two flags are saved; the timers and the victim square are not.
		_writer.WriteData("rampageUsedThisTurn", rampageUsedThisTurn);
        _writer.WriteData("hitAVictimLastTime", hitAVictimLastTime);
    }

	public override void LoadData(DataBlock _data)
	{
		base.LoadData(_data);
		// Missing keys fall back to false.
		rampageUsedThisTurn = _data.GetBoolValueOrDefault("rampageUsedThisTurn", false);
		hitAVictimLastTime = _data.GetBoolValueOrDefault("hitAVictimLastTime", false);
    }
}
