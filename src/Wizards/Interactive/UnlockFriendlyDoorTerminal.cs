/*
 * On use, finds the enemy door nearest the terminal and unlocks it. It logs a warning when no door
 * is closer than Dev.maxDistanceInALevel.
 */
using UnityEngine;
using Wizards.People;

namespace Wizards.Interactive
{
    public class UnlockFriendlyDoorTerminal : ControlTerminal
    {
        public override void UsedBy(Person person)
        {
            base.UsedBy(person);

            EnemyDoor friendlyDoor = null;
            float lastDistance = Dev.maxDistanceInALevel;
            foreach (var door in Lists.EnemyDoors)
            {
                float distance = GridPosition.Distance(door.gridPosition, gridPosition);
                // The comparison is strict, so on a tie the earlier door in list order wins. A
                // door exactly at maxDistanceInALevel is never chosen.
                if (distance < lastDistance)
                {
                    friendlyDoor = door;
                    lastDistance = distance;
                }
            }
            
            if (friendlyDoor != null)
            {
                friendlyDoor.locked = false;
            }
            else
            {
                Dev.LogWarning("DoorControlTerminal", "Terminal", name, "has no assigned door");
            }
        }
    }
}
