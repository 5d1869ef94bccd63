using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Wizards;
using Wizards.People;
using Wizards.Interactive;


[CreateAssetMenu(menuName = "Abilities/LaunchMissiles")]
public class LaunchMissiles: ThrowGrenade, IReactionAbility
{
    //Send me in the range of another siege missile to respond.
    public bool fireAtStartOfLevel = false;
 
    public bool NeedToReact()
    {
        // Unless fireAtStartOfLevel is set, the launcher never reacts before one full turn has
        // completed.
        if(!fireAtStartOfLevel && Managers.Turn.turnsCompleted < 1)
        {
            return false;
        }
        return user.IsAbleToAct() && user.actionPointsRemaining > 0;
    }

    public void CancelReaction()
    {
        return;
    }

    public void PerformReaction()
    {
        Dev.Log("ReactiveFirst", "PerformReaction");
        // If no target scores, the ability is still paid for, so a failed reaction uses up its
        // cost instead of retrying.
        if(!CommitAbilityAtBestPosition())
        {
            PayForAbilityUse();
        }
        
    }

    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        if(!base.CanTargetPositionFrom(_targetPosition,_fromPosition))
        {
            return false;
        }
        if(!Dev.NothingBetween(_targetPosition.AsVector3(), _fromPosition.AsVector3(), Layers.WindowLayer))
        {
            return false;
        }
        bool safeToTarget = true; //Will be set to false if something dangerous is in the line of fire
        
        // A tile is rejected when any tile in the blast holds a person, a grenade or an enemy
        // door, whichever side it belongs to, unless that door is the target and can still be sealed.
        SiegeMissile.StaticForEachTileInExplosion(_targetPosition, 
            (tile) => 
            {
                if(safeToTarget)//If something is dangerous, don't bother searching again.
                {
                    if(Dev.ListMemberAtPosition(tile, Lists.People) != null)
                    {
                        Dev.Log("MissileAI","person there", _targetPosition);
                        safeToTarget = false;
                        return;
                    }
                    if(Dev.ListMemberAtPosition(tile, Lists.Grenades) != null)
                    {
                        Dev.Log("MissileAI", "grenade there", _targetPosition);
                        safeToTarget = false;
                        return;
                    }
                    if(Dev.ListMemberAtPosition(tile,Lists.EnemyDoors) != null
                        && !(tile == _targetPosition && Lists.EnemyDoors.Any(ed => ed.gridPosition == tile && !ed.IsSealed && ed.CanBeSealed)))
                    {
                        Dev.Log("MissileAI", "Enemy Door there", _targetPosition);
                        safeToTarget = false;
                        return;
                    }
                }
                
            }
        );

        return safeToTarget;
    }

    public override GridPosition FindBestTargetPosition(GridPosition _fromPosition)
    {
        GridPosition bestPos = GridPosition.NullGridPosition;
        // Starting at 0 with a strict greater-than means a tile must score at least 1 to be
        // picked; ties keep the first one found.
        int bestScore = 0;//Only returns targets worth at least 1 score
        
        Dev.Log("MissileAI", "<color=blue>Checking from spot</color>", _fromPosition);
        //Try to hit a Pyro Orb adjacent to a wizard, since they're adjacent to the enemy.
        foreach (Wizard wiz in Lists.Wizards)
        {
            // Distance 1 or less from the shooter is skipped, so the launcher never fires at tiles
            // beside a wizard standing next to it.
            if(wiz.Alive() && Dev.MaxGridCoordDistance(wiz.gridPosition, _fromPosition) > 1)//Doesn't work from the same tile
            {
                ForEachDiagonalFrom(wiz.gridPosition, (tile) =>
                {
                    
                    Dev.Log("MissileAI", "testing diagonal from", wiz.displayName, "tile", tile);
                    int thisScore = RankTargetPosition(_fromPosition, tile);
                    if(thisScore > bestScore)
                    {
                        bestScore = thisScore;
                        bestPos = tile;
                    }
                });
            }
        }

        //Try to hit a Pyro orb adjacent to objectives
        foreach (ServerObjective so in Lists.ServerObjectives)
        {
            if(Dev.MaxGridCoordDistance(so.gridPosition, _fromPosition) > 1)//Doesn't work from the same tile
            {
                Dev.ForEach4DirectionalAdjacentTile(so.gridPosition, (tile) =>
                {
                    int thisScore = RankTargetPosition(_fromPosition, tile);
                    if(thisScore > bestScore)
                    {
                        bestScore = thisScore;
                        bestPos = tile;
                    }
                });
            }
        }

        //seal enemy doors
        foreach(EnemyDoor ed in Lists.EnemyDoors)
        {
            int thisScore = RankTargetPosition(_fromPosition, ed.gridPosition);
            if(thisScore > bestScore)
            {
                bestScore = thisScore;
                bestPos = ed.gridPosition;
            }
        }

        //If it's good enough, return it
        if(bestScore > 0)
        {
            Dev.Log("MissileAI", "<color=green>didn't need to get despearte, returning early</color>");
            return bestPos;
        }

        //If score is 0, attempt to make a desperate shot
        if(bestScore == 0)
        {
            Wizard wiz = Lists.Wizards.FirstOrDefault();
            if(wiz != null)
            {
                // Integer midpoint, rounded toward zero: a wizard at (2,8) and user at (5,3) gives
                // (3,5).
                GridPosition midway = new GridPosition((wiz.gridPosition.x + user.gridPosition.x) / 2, (wiz.gridPosition.z + user.gridPosition.z) / 2);
                if(CanTargetPositionFrom(midway, _fromPosition))//try to shoot from wizard toward the user. Just typically closer to wizard
                {
                    Dev.Log("MissileAI", "<color=green>Desperate success!</color>");
                    return(midway);
                }
                else
                {
                    // Rings of radius 1 to 5 around the midpoint are searched, and the first
                    // targetable tile in the nearest ring wins.
                    for(int range = 1; range < 6; range++)
                    {
                        Dev.ForEachTileAtAxisRange(midway, range, false, false, (tile) =>
                        {
                            // Once a tile is found the rest of that ring is skipped, since
                            // bestScore is no longer 0.
                            if(bestScore == 0)
                            {
                                if(CanTargetPositionFrom(tile, _fromPosition))
                                {
                                    Dev.Log("MissileAI", "<color=green>Despearte success!</color>");
                                    bestPos = tile;
                                    bestScore = 1;
                                }
                                else
                                {
                                    Dev.Log("MissileAI", "cannot target it");
                                }
                            }
                        });
                        if(bestScore > 0)
                        {
                            Dev.Log("MissileAI", "<color=blue>returning despearte success</color>");
                            return bestPos;
                        }
                    }
                }
            }
        }
        
        Dev.Log("MissileAI", "<color=red>returning null</color>");
        return GridPosition.NullGridPosition;

    }

    int RankTargetPosition(GridPosition fromPos, GridPosition targetPos)
    {
        if(!CanTargetPositionFrom(targetPos, fromPos))
        {
            return 0;
        }

        int score = 0;

        //10 points for each adjacent objective
        Dev.ForEach4DirectionalAdjacentTile(targetPos, (tile) =>
        {
            if(Dev.ListMemberAtPosition(tile, Lists.ServerObjectives) != null)
            {
                score +=10;
            }
        });

        //5 points for hitting an enemy door that can still be sealed
        foreach (EnemyDoor ed in Lists.EnemyDoors)
        {
            // A door scores only while unsealed and still sealable, so repeat shots at a sealed
            // door give no points.
            if(targetPos == ed.gridPosition && (!ed.IsSealed) && ed.CanBeSealed)
            {
                score +=5;
            }
        }

        //1 point for every wizard on a diagonal
        ForEachDiagonalFrom(targetPos, (tile) =>
        {
            if(Dev.ListMemberAtPosition(tile, Lists.Wizards) != null)
            {
                Dev.Log("MissileAI", "wizard found for pos", targetPos, "at", tile);
                score++;
            }
        });


        return score;
    }

    void ForEachDiagonalFrom(GridPosition centerPos, Action<GridPosition> _action)
    {
        _action(centerPos + Dev.x + Dev.z);
        _action(centerPos + Dev.x - Dev.z);
        _action(centerPos - Dev.x + Dev.z);
        _action(centerPos - Dev.x - Dev.z);
    }

    //in case i need to change it later
    public override int RankSourcePosition(GridPosition _position)
    {
        // Only a PredictedDamageZone is matched, so other abilities in the list are never used for
        // ranking.
        AbilitySO pdzSO = user.abilityInstanceList.FirstOrDefault(so => so is PredictedDamageZone);//This prevents finding the lightning bolt
        //Need to use ranks from pdz over things
        if(pdzSO != null)
        {
            int rank = pdzSO.RankSourcePosition(_position);
            if(rank > 0)
            {
                return rank;
            }
        }
        // Any tile is worth 1 when no PredictedDamageZone ranks it above 0, so every source
        // position stays acceptable.
        return 1;
    }

}
