/*
 * A door that keeps itself in Lists.SecurityDoors while enabled and blocks with its box collider
 * and a hideable object while closed. When activated it opens, or closes again if it is
 * toggleable. Each change refreshes the collider, rebuilds the nav mesh and recalculates sealed
 * rooms. AssignTerminals pairs doors with the closest door control terminals, and the linked
 * terminal's instance id is saved so FinishLoadingData can relink it. In the level editor an open
 * door is shown by offsetting its first child instead of animating.
 */
using UnityEngine;
using Wizards.SaveSystem;
using Wizards.LevelBuilding;
using System.Collections.Generic;
using Wizards.People;
using System.Linq;

namespace Wizards.Interactive
{
	public class SecurityDoor : SaveableGameplayObject, ISaveableComponent, IDoor, InstantiateArtCallback
	{
		public AudioClip openSound;
		public BoxCollider myCollider;
		public GameObject objectToHide;
		public int width = 1;
		protected bool opened = false;
		protected Animator doorAnimator;
		/// <summary>
		/// -1 means no terminal; it is the load default and is never written to the save.
		/// </summary>
		protected int myTerminalID = -1;
		public bool toggleable = false;


		public int Width { get { return width; } }
		public bool IsOpen { get { return opened; } }
		public GridPosition OtherSide { get { return (transform.position + transform.forward).AsGridPosition(); } }
		public GridPosition Right { get { return (transform.right).AsGridPosition(); } }


		public static void AssignTerminals()
		{
			// Only door control terminals are kept from the shared terminal list; entries of other
			// types become null and are dropped.
			List<DoorControlsTerminal> _terminals = Lists.ControlTerminals.Select(terminal => terminal as DoorControlsTerminal).ExcludeNull().ToList();
			// Doors that are open and not toggleable are left out, because Activate can no longer
			// change their state.
			List<SecurityDoor> _freeDoors = Lists.SecurityDoors.Where(door => door.toggleable || !door.IsOpen ).ToList();
			Dev.LinkClosestPairs(_freeDoors, _terminals,
			(_turret, _terminal) => { _turret.AssignTerminalToMe(_terminal); });
		}


		protected override void Awake()
		{
			base.Awake();
			if (myCollider == null)
			{
				myCollider = GetComponent<BoxCollider>();
			}
			// Applies the serialized opened value to the collider and hidden object before any
			// load data arrives.
			UpdateDoorState();
		}


		protected virtual void OnEnable()
		{
			Lists.SecurityDoors.Add(this);
		}


		protected virtual void OnDisable()
		{
			Lists.SecurityDoors.Remove(this);
		}


		public virtual void OnArtInstatiated()
		{
			// The art was recreated, so the cached animator is dropped and found again on the next
			// trigger; an open door is snapped open without playing the opening animation.
			doorAnimator = null;
			if (opened)
			{
				AnimTrigger("instantOpen");
			}
		}


		public virtual void Activate()
		{
			// A closed door opens; an open door closes only when toggleable, and otherwise only
			// the solidity refresh below runs.
			if (!opened)
			{
				AnimTrigger("animateOpen");
				Managers.Sound.PlaySound(openSound);
				opened = true;
			}
			else if (toggleable)
			{
				AnimTrigger("animateClose");
				Managers.Sound.PlaySound(openSound);
				opened = false;
			}
			UpdateSolidity();
		}


		public void SetOpenLevelEditor(bool _open)
		{
			// Level-editor path: it changes only the pose, not the collider or the nav mesh.
			opened = _open;
			ShowOpenLevelEditor();
		}


		/// <summary>
		/// Apply visual offsets when opened or closed.
		/// </summary>
		protected void ShowOpenLevelEditor()
		{
			Transform _child = transform.GetChild(0);
			if (_child != null)
			{
				// Open pose turns the child 30 degrees about Y and shifts it by -0.2 on x and 0.25
				// on z; closed resets both.
				_child.localRotation = opened ? Quaternion.Euler(0, 30, 0) : Quaternion.identity;
				_child.localPosition = opened ? new Vector3(-0.2f, 0, +0.25f) : Vector3.zero;
			}
		}


		protected virtual void UpdateDoorState()
		{
			if (myCollider != null)
			{
				myCollider.enabled = !opened;
			}

			if (objectToHide != null)
			{
				objectToHide.SetActive(!opened);
			}
		}


		protected void UpdateSolidity()
		{
			// UpdateDoorState runs first, so the collider already matches the new state when the
			// nav mesh is rebuilt and sealed rooms are recalculated.
			UpdateDoorState();
			Dev.RebuildNavMesh(true);
			Managers.Rooms.RecalculateSealedRooms();
		}


		protected void AnimTrigger(string _trigger)
		{
			if (doorAnimator == null)
			{
				doorAnimator = GetComponentInChildren<Animator>();
			}
			if (doorAnimator != null)
			{
				// Keeps the triggered animator state if the door object is disabled and enabled
				// again.
				doorAnimator.keepAnimatorControllerStateOnDisable = true;
				doorAnimator.SetTrigger(_trigger);
			}
		}
		

		protected void AssignTerminalToMe(DoorControlsTerminal terminal)
		{
			if (terminal == null)
			{
				myTerminalID = -1;
			}
			else
			{
				// The link goes both ways: the terminal holds the door, and the door holds the
				// terminal's id for saving.
				terminal.myDoor = this;
				myTerminalID = terminal.InstanceID;
			}
		}


		public void SaveData(IDataBlockRecorder writer)
		{
			writer.WriteData("opened", opened);
			// No key is written when unlinked; LoadData's default of -1 restores that.
			if (myTerminalID != -1)
			{
				writer.WriteData("myTerminalID", myTerminalID);
			}
		}


		public void LoadData(DataBlock data)
		{
			// Loading only stores values; links and visuals are applied in FinishLoadingData.
			opened = data.GetBoolValueOrDefault("opened", false);
			myTerminalID = data.GetIntValueOrDefault("myTerminalID", -1);
		}


		public virtual void FinishLoadingData()
		{
			// Clears the cached animator so AnimTrigger looks it up again from the current
			// children.
			doorAnimator = null;
			// If the lookup gives nothing or a terminal of another type, the cast yields null and
			// the door's id becomes -1.
			AssignTerminalToMe(Lists.GetInstanceByID(Lists.ControlTerminals, myTerminalID) as DoorControlsTerminal);

			if (opened)
			{
				if (Mode.LevelEditor())
				{
					ShowOpenLevelEditor();
				}
				else
				{
					AnimTrigger("instantOpen");
				}
			}

			UpdateDoorState();
		}
	}
}
