/*
 * Shield drone ability that makes its user shield itself before anyone else. shieldedSelfFirstTurn
 * stays false until ConfigureDrone targets the user or a drone is found on the user's tile, and
 * while it is false the AI ranks only the user's own tile. The flag is saved and loaded with the
 * ability's data.
 */
using System.Linq;
using UnityEngine;
using Wizards;
using Wizards.Interactive;
using Wizards.People;
using Wizards.Perks;
using Wizards.SaveSystem;


[CreateAssetMenu(menuName = "Abilities/Throw Shield Drone")]
public class ThrowShieldDrone : AbstractThrowDrone
{
    bool shieldedSelfFirstTurn;

    public override void StartOfLevelAction()
    {
        base.StartOfLevel();
        // Runs only for living, non-reinforcement users that have not yet been shielded, and
        // commits directly on their own tile.
        if (user.Alive() && !user.isReinforcement && !shieldedSelfFirstTurn)
        {
            //Shield urself first, even if other people are closer
            this.CommitAbility(user.gridPosition);
        }
    }

    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        return IsAvailable() && Dev.PositionIsOnGround(_targetPosition) && Dev.NoWallsOrDoorsBetween(_fromPosition, _targetPosition);
    }

    protected override void ConfigureDrone(GridPosition _targetPosition)
    {
        Person target = Dev.LivingPersonAtPosition(_targetPosition);
        // Empty or dead tiles spawn no drone.
        if (target != null)
        {
            if (target == user)
            {
                shieldedSelfFirstTurn = true;
            }

            GameObject droneObject = Instantiate(projectilePrefab, user.transform.position, Quaternion.identity);
            Managers.Level.SetObjectsContainer(droneObject);
            ShieldDrone drone = droneObject.GetComponent<ShieldDrone>();
            drone.Configure(target, user);
            drone.FlyToTarget();
        }
    }

    /// <summary>
    /// Once the flag is set, ranking falls through to ShieldDrone.RankTargetAtPosition for every
    /// position.
    /// </summary>
    protected override int RankFromPosition(GridPosition _position)
    {
        if (!shieldedSelfFirstTurn)
        {
            //Look through our list to see if player is standing on our shield
            //Ideal starting conditions would have everyone already shielded so this doesn't need to check this way
            if (Lists.ShieldDrones.Any(_drone => _drone.gridPosition == user.gridPosition))
            {
                shieldedSelfFirstTurn = true;
            }
            else if (_position == user.gridPosition)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        return ShieldDrone.RankTargetAtPosition(_position, user);
    }

    public override void SaveData(IDataBlockRecorder _writer)
    {
        base.SaveData(_writer);
        // The key is prefixed with AbilityClassName; LoadData reads the same key and defaults to
        // false when it is absent.
        _writer.WriteData(AbilityClassName + "ShieldedSelf", shieldedSelfFirstTurn);
    }

    public override void LoadData(DataBlock _data)
    {
        base.LoadData(_data);
        shieldedSelfFirstTurn = _data.GetBoolValueOrDefault(AbilityClassName + "ShieldedSelf", false);
    }
}
