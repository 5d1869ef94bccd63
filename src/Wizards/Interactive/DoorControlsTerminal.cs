/*
 * Control terminal that activates its assigned SecurityDoor, or every door in Lists.SecurityDoors
 * when none is assigned. While the relevant doors are toggleable, the terminal stays usable and
 * its mana gain is 0. Otherwise it is marked used on first use and gives the base gain.
 */
using System.Collections;
using UnityEngine;
using Wizards.People;

namespace Wizards.Interactive
{
	public class DoorControlsTerminal : ControlTerminal
	{
		public SecurityDoor myDoor;
		
		public override int ManaGain()
		{
			if (IsToggleable())
				return 0;
			else
				return base.ManaGain();
		}
		 
		/// <summary>
		/// With no assigned door, a single toggleable door in the list makes the terminal
		/// toggleable.
		/// </summary>
		private bool IsToggleable()
		{
			if (myDoor != null)
				return myDoor.toggleable;
			else
			{
				foreach(var _door in Lists.SecurityDoors)
				{
					if (_door.toggleable)
						return true;
				}
				return false;
			}
		}
		
		public override void UsedBy(Person person)
		{
			// The base UsedBy is not called; the coroutine sets used itself.
			StartCoroutine(UseTerminalRoutine());
		}

		private IEnumerator UseTerminalRoutine()
		{
			Managers.Turn.UnitIsActingSignal();

			if (!IsToggleable())
				used = true;
			Managers.Instructions.HandleMessage(InstructionManager.usedObjectiveMessage);

			// Doors are activated only after the end of the current frame, once the turn signal
			// and the instruction message have been handled.
			yield return new WaitForEndOfFrame();
			if (myDoor != null)
			{
				myDoor.Activate();
				Dev.Log("ToggleDoors", "(myDoor != null");
			}
			else
			{
				Dev.LogWarning("DoorControlTerminal", "Terminal", name, "has no assigned door, opening all doors");
				foreach (var _door in Lists.SecurityDoors)
				{
					_door.Activate();
				}
			}
		} 
	}
}
