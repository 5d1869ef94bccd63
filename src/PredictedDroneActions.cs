/*
 * A drone ability that either returns an adjacent repairable turret to the enemies' side or
 * collects unused intel, then sends the drone back to its owner. The plan is a reference to the
 * target object, not a tile, so TargetIsTargetable rechecks its state whenever the plan is shown
 * or carried out; with no valid target the action still starts on the drone's own cell and only
 * returns it. BestTargetForPosition prefers turrets over intel and nearer over farther, and
 * RankFromPosition maps that choice to 2, 1 or 0. Saving keeps the target's instance ID, which
 * FinishLoadingData resolves back to a person or interactible.
 */
using UnityEngine;
using Wizards;
using Wizards.Effects;
using Wizards.Interactive;
using Wizards.People;
using Wizards.SaveSystem;

[CreateAssetMenu(menuName = "Abilities/Drone Actions")]
public class PredictedDroneActions : PredictedAbilitySO
{
    /// <summary>
    /// Instance ID read by LoadData and held until FinishLoadingData resolves it; -1 when none was
    /// saved.
    /// </summary>
    int loadedTargetID;
    /// <summary>
    /// The planned Turret or Intel, or null when there is no target.
    /// </summary>
    SaveableGameplayObject plannedDroneTarget;
    public GameObject hackTargetParticlePrefab;
    /// <summary>
    /// Pooled marker placed over a planned turret; released by UpdatePlan once the plan is cleared
    /// and by OnDestroy.
    /// </summary>
    ContinuousParticleEffect myHackTargetParticles;
    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        // Any position is accepted; TargetAtPosition decides whether a usable object is there.
        return true;
    }
    public override void TargetThisPosition(GridPosition _targetPosition)
    {
        // Re-resolves only when there is no target or it no longer sits on this tile, so repeat
        // calls keep the same object; a tile with nothing usable clears the plan.
        if (plannedDroneTarget == null || plannedDroneTarget.gridPosition != _targetPosition)
        {
            plannedDroneTarget = TargetAtPosition(_targetPosition);
        }
    }

    /// <summary>
    /// Example: a repairable turret adjacent gives 2, only unused intel gives 1, nothing gives 0.
    /// </summary>
    public static int RankFromPosition(GridPosition _position)
    {
        SaveableGameplayObject _bestTarget = BestTargetForPosition(_position);
        if (_bestTarget is Turret)
        {
            return 2;
        }
        if (_bestTarget is Intel)
        {
            return 1;
        }
        return 0;
    }

    static SaveableGameplayObject TargetAtPosition(GridPosition _position)
    {
        Turret _turret = Dev.LivingPersonAtPosition(_position) as Turret;
        // A turret counts only while alive and repairable.
        if (_turret != null && _turret.Alive() && _turret.CanBeRepaired)
        {
            return _turret;
        }

        Intel _intel = Dev.ListMemberAtPosition(_position, Lists.Interactibles) as Intel;
        if (_intel != null && !_intel.used)
        {
            return _intel;
        }
        return null;
    }

    public static SaveableGameplayObject BestTargetForPosition(GridPosition _dronePos)
    {
        SaveableGameplayObject _bestTarget = null;
        // Once any turret is found intel can no longer replace it, even if nearer; among turrets
        // the nearest wins, and strict comparison keeps the earlier tile on ties.
        bool _turretFound = false;
        float _bestDistance = float.MaxValue;

        foreach (var _testPosition in Dev.AdjacentTiles(_dronePos))
        {
            // Tiles behind a wall or door are skipped.
            if (Dev.NoWallsOrDoorsBetween(_dronePos, _testPosition))
            {
                float _testDistance = GridPosition.Distance(_dronePos, _testPosition);
                Turret _turret = Dev.LivingPersonAtPosition(_testPosition) as Turret;
                if (_turret != null && _turret.CanBeRepaired)
                {
                    if (!_turretFound || _testDistance < _bestDistance)
                    {
                        _bestTarget = _turret;
                        _turretFound = true;
                        _bestDistance = _testDistance;
                    }
                }
                else
                {
                    Intel _intel = Dev.InteractibleAtPosition(_testPosition) as Intel;
                    if (_intel != null && !_intel.used)
                    {
                        if (!_turretFound && _testDistance < _bestDistance)
                        {
                            _bestTarget = _intel;
                            _turretFound = false;
                            _bestDistance = _testDistance;
                        }
                    }
                }
            }
        }
        return _bestTarget;
    }


    public override GridPosition FindBestTargetPosition(GridPosition _fromPosition)
    {
        SaveableGameplayObject _bestTarget = BestTargetForPosition(_fromPosition);
        if (_bestTarget != null)
        {
            // The target's transform cell becomes the target position.
            return _bestTarget.transform.position.AsGridPosition();
        }
        return null;
    }

    public override void UpdatePlan()
    {
        base.UpdatePlan();
        // ShowPrediction creates the marker; it is pooled here only after the plan has lost its
        // target.
        if (plannedDroneTarget == null && myHackTargetParticles != null)
        {
            Dev.PoolIfPossible(myHackTargetParticles);
            myHackTargetParticles = null;
        }
    }


    public override bool PlanIsValid()
    {
        // Always valid, so OnPredictedTurn always runs and falls back to the drone's own cell.
        return true;
    }
    public override void CancelPlan()
    {
        base.CancelPlan();
        plannedDroneTarget = null;
    }

    public override void ShowPrediction(bool _isWizardTurn)
    {
        base.ShowPrediction(_isWizardTurn);
        Dev.Log("FailToPredict", "ShowPrediction");
        // Laser sight and marker appear only while the target is still usable.
        if (TargetIsTargetable())
        {
            Drone _drone = user as Drone;
            if (_drone != null)
            {
                _drone.SetDroneLaserSightTarget(plannedDroneTarget);
                Turret _targetTurret = plannedDroneTarget as Turret;
                if (_targetTurret != null)
                {


                    // Created once and reused, then repositioned on every call.
                    if (myHackTargetParticles == null)
                    {
                        myHackTargetParticles = Dev.InstantiateOrPool(
                                hackTargetParticlePrefab,
                                null
                            ).GetComponent<ContinuousParticleEffect>();
                    }
                    Dev.CopyTransformFromAndTo(_targetTurret.transform, myHackTargetParticles.transform, true);
                    myHackTargetParticles.transform.localPosition += Dev.bulletOffset;
                }
            }
        }
    }

    protected override bool TargetIsTargetable()
    {
        if (plannedDroneTarget != null)
        {
            Turret _turret = plannedDroneTarget as Turret;
            if (_turret != null)
            {
                // A turret stays a valid target only while it can be repaired.
                return _turret.CanBeRepaired;
            }
            Intel _intel = plannedDroneTarget as Intel;
            if (_intel != null && !_intel.used)
            {
                return true;
            }
        }
        return false;
    }

    public override void OnPredictedTurn()
    {
        base.OnPredictedTurn();
        if (TargetIsTargetable())
        {
            StartAction(plannedDroneTarget.transform.position.AsGridPosition());
        }
        else
        {
            // With no usable target the action still starts, so the drone reaches GameplayEffect
            // and returns to its owner.
            StartAction(user.gridPosition);
        }
    }

    protected override void StartAction(GridPosition _position)
    {
        base.StartAction(_position);
        user.InstantFacePosition(_position);
        // Marks a unit as acting for half a second.
        Managers.Turn.UnitIsActingFor(.5f);
        if (TargetAtPosition(_position) == null)
        {
            secondsSinceOrderGiven += animationDelay;
        }
        else
        {
            TriggerAnimation();
        }
    }

    protected override void GameplayEffect(GridPosition _position)
    {
        bool _done = false;

        // Resolves the object on the tile at effect time rather than using plannedDroneTarget, so
        // whatever is usable there now receives the effect.
        SaveableGameplayObject _target = TargetAtPosition(_position);
        Turret _turret = _target as Turret;
        if (_turret != null)
        {
            _turret.conditions.ClearCondition("Off");
            _turret.conditions.ClearCondition("Hacked");
            _turret.allegiance = Allegiance.Enemies;
            _done = true;
        }
        else
        {
            Intel _intel = _target as Intel;
            if (_intel != null)
            {
                _intel.UsedBy(user);
                _done = true;

                PlayUseSound();
                CreateMuzzleFlash();
            }
        }

        // The base effect and the EnemyFired message happen only when a turret or intel was
        // actually used.
        if (_done)
        {
            base.GameplayEffect(_position);
            if (user.allegiance == Allegiance.Enemies)
            {
                Managers.Message.SendMessage("EnemyFired", user);
            }
        }

        if (user is Drone)
        {
            // After success the return waits for the rest of the action, e.g. actionDuration 1.0
            // and animationDelay 0.4 wait 0.6; otherwise it returns at once.
            float _returnDelay = _done ? (actionDuration - animationDelay) : 0f;
            ((Drone)user).ReturnToOwner(_returnDelay);
        }
    }

    protected void OnDestroy()
    {
        if (myHackTargetParticles != null)
        {
            Dev.PoolIfPossible(myHackTargetParticles);
            myHackTargetParticles = null;
        }
    }

    public override void SaveData(IDataBlockRecorder _writer)
    {
        base.SaveData(_writer);
        if (plannedDroneTarget != null)
        {
            // Nothing is written without a target, so LoadData reads the -1 default.
            _writer.WriteData(AbilityClassName + "plannedDroneTarget", plannedDroneTarget.InstanceID);
        }
    }

    public override void LoadData(DataBlock data)
    {
        base.LoadData(data);
        // CancelPlan drops the reference after the base load; the target comes back only in
        // FinishLoadingData.
        CancelPlan();
        loadedTargetID = data.GetIntValueOrDefault(AbilityClassName + "plannedDroneTarget", -1);
    }

    public override void FinishLoadingData()
    {
        plannedDroneTarget = null;
        // People are searched first, then interactibles; if neither matches the ID, the plan stays
        // empty.
        Person _targettedPerson = Lists.GetPersonByInstanceID(loadedTargetID);
        if (_targettedPerson != null)
        {
            plannedDroneTarget = _targettedPerson;
        }
        else
        {
            Interactible _interactible = Lists.GetInstanceByID(Lists.Interactibles, loadedTargetID);
            if (_interactible != null)
            {
                plannedDroneTarget = _interactible;
            }
        }
    }
}
