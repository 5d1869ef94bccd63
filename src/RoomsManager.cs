/*
 * Splits the walkable grid into rooms by flood fill, with walls, the edge of the ground and doors
 * bounding each room, and tracks which rooms are sealed. RegenerateRooms builds every room and
 * then calls RecalculateSealedRooms, which only unseals: a room opens when one of its doors is
 * open, a wizard or wizard-allied person stands in it, a living enemy in it has been attacked and
 * has seen a wizard, or a RoomActivator marker lies in it. Saving records one tile per unsealed
 * room, and loading applies that to the rooms already built.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Wizards.SaveSystem;
using Wizards.Interactive;
using Wizards.People;
using System.Linq;

public class RoomsManager : ISaveableComponent
{
	/// <summary>
	/// A set of grid tiles plus the position pairs of the doors on its boundary; doors are kept as
	/// positions and looked up again on each query, so their open state is read live.
	/// </summary>
	class Room
	{
		readonly HashSet<GridPosition> tiles;
		readonly List<DoorPositionPair> doors;

		static readonly GridPosition[] directions = 
		{
			new GridPosition(0,1),
			new GridPosition(0,-1),
			new GridPosition(1,0),
			new GridPosition(-1,0)
		};

		public bool isSealed;
		/// <summary>
		/// Returns whichever tile the set enumerates first, or NullGridPosition for an empty room;
		/// saving uses it only as some tile inside the room.
		/// </summary>
		public GridPosition firstTile
		{
			get
			{
				if (tiles == null || !tiles.Any())
				{
					return GridPosition.NullGridPosition;
				}
				return tiles.First();
			}
		}

		public Room(GridPosition _startPosition)
		{
			tiles = new HashSet<GridPosition>();
			doors = new List<DoorPositionPair>();
			isSealed = true;

			CreateRoomFromPosition(_startPosition);
		}

		public bool Contains(GridPosition _position)
		{
			return tiles.Contains(_position);
		}

		public bool Contains(Vector3 _position)
		{
			return Contains(_position.AsGridPosition());
		}

		/// <summary>
		/// Scans every door in Lists.OpenableDoors on each call, so the cost grows with the number
		/// of doors.
		/// </summary>
		static IDoor GetDoorBetween(GridPosition _posA, GridPosition _posB)
		{
			return Lists.OpenableDoors.FirstOrDefault(_door => _door.IsBetweenPositions(_posA, _posB));
		}

		/// <summary>
		/// A door pair with no matching door object counts as closed, so a room with no doors
		/// counts as sealed.
		/// </summary>
		public bool DoorsSealed()
		{
			foreach (var door in doors)
			{
				var doorObj = GetDoorBetween(door.side1, door.side2);
				if (doorObj != null && doorObj.IsOpen)
				{
					return false;
				}
			}

			return true;
		}

		public IEnumerable<IDoor> GetDoors()
		{
			return doors.Select(_posPair => GetDoorBetween(_posPair.side1, _posPair.side2)).ExcludeNull();
		}

		void CreateRoomFromPosition(GridPosition _startPosition)
		{
			
			// Breadth-first fill: a position can be queued several times before it is explored, so
			// the tiles check skips repeats.
			Queue<GridPosition> unexplored = new Queue<GridPosition>();
			unexplored.Enqueue(_startPosition);

			while (unexplored.Count > 0)
			{
				var position = unexplored.Dequeue();
				if (!tiles.Contains(position))
				{
					ExplorePosition(position, unexplored);
				}
			}
		}

		void ExplorePosition(GridPosition _position, Queue<GridPosition> _queue)
		{
			tiles.Add(_position);

			// The 1000-tile cap stops a fill that never meets a boundary from running without
			// limit.
			if (tiles.Count > 1000)
			{
				throw new System.Exception("Too many tiles added to room!");
			}

			var startWorldPos = _position.AsVector3();

			foreach (var direction in directions)
			{
				GridPosition pos = _position + direction;
				Vector3 worldPos = pos.AsVector3();
				// Ground and wall checks only apply to neighbours not yet in the room; a neighbour
				// already inside still gets the door check below.
				if (!tiles.Contains(pos))
				{
					if (!Dev.PositionIsOnGround(worldPos))
					{
						continue;
					}

					if (!Dev.NoWallsBetween(startWorldPos, worldPos))
					{
						continue;
					}
				}

				// A door between two tiles bounds the room: its positions are recorded and the
				// fill does not cross it.
				IDoor door = GetDoorBetween(_position, pos);
				if (door != null)
				{
					doors.Add(door.PositionPair());
					continue;
				}

				if (!tiles.Contains(pos))
				{
					_queue.Enqueue(pos);
				}
			}
		}

		public override string ToString()
		{
			return string.Format("{0} tiles, {1} doors, sealed: {2}", tiles.Count, doors.Count, DoorsSealed());
		}

		public void DrawRoomGizmos()
		{
			foreach (var position in tiles)
			{
				// Sealed rooms draw as nearly opaque slabs and unsealed ones as wire outlines,
				// both one unit above the tile.
				if (isSealed)
				{
					Gizmos.color = Gizmos.color.WithChangedAlpha(.9f);
					Gizmos.DrawCube(position.AsVector3() + Vector3.up, new Vector3(0.9f, 0.1f, 0.9f));
				}
				else
				{
					Gizmos.DrawWireCube(position.AsVector3() + Vector3.up, new Vector3(0.9f, 0.1f, 0.9f));
				}
			}
		}
	}

	static readonly Color[] roomGizmoColors =
	{
		Color.red,
		Color.green,
		Color.blue,
		Color.cyan,
		Color.yellow,
		Color.magenta,
		Color.white,
		Color.black,
	};

	List<Room> rooms;

	public RoomsManager()
	{
		rooms = new List<Room>();
	}

	public void RegenerateRooms()
	{
		rooms.Clear();

		// Gangway floors are switched on only while rooms are built so they count as ground, and
		// are switched off again afterwards.
		Lists.Gangways.ForEach(g => g.EnableFloorForRoomGeneration(true));

		Managers.Level.ForEachValidPosition((x,z) =>
		{
			GridPosition pos = new GridPosition(x, z);
			Vector3 simPos = pos.AsVector3();
			// A ground tile not yet in any room seeds a new room, so each connected area is filled
			// once; FindRoomForPosition scans all rooms for each position.
			if (Dev.PositionIsOnGround(simPos) && FindRoomForPosition(simPos) == null)
			{
				Room room = new Room(pos);
				rooms.Add(room);
			}
		});

		Lists.Gangways.ForEach(g => g.EnableFloorForRoomGeneration(false));

		Dev.LogFormat("RoomGen", "Found {0} rooms", rooms.Count);
		for (int i=0; i < rooms.Count; i++)
		{
			Dev.LogFormat("RoomGen", "Room {0}: {1}", i, rooms[i]);
		}

		RecalculateSealedRooms();

	}

	Room FindRoomForPosition(Vector3 _position)
	{
		return FindRoomForPosition(_position.AsGridPosition());
	}

	Room FindRoomForPosition(GridPosition _position)
	{
		foreach (var room in rooms)
		{
			if (room.Contains(_position))
			{
				return room;
			}
		}
		return null;
	}

	public bool PositionIsInSealedRoom(Vector3 _position)
	{
		return PositionIsInSealedRoom(_position.AsGridPosition());
	}

	public bool PositionIsInSealedRoom(GridPosition _position)
	{
		var room = FindRoomForPosition(_position);
		return (room != null && room.isSealed);
	}

	public List<Door> DoorsForPosition(Vector3 _position)
	{
		List<Door> retval = new List<Door>();

		Room room = FindRoomForPosition(_position);
		if (room == null)
		{
			return retval;
		}

		retval.AddRange(room.GetDoors().Select(_door => _door as Door).ExcludeNull());

		return retval;
	}

	/// <summary>
	/// Never sets isSealed back to true; rooms only become sealed through their constructor or
	/// LoadData.
	/// </summary>
	public void RecalculateSealedRooms()
	{
		//first, un-seal rooms
		//if any of their doors are open
		var unsealables = rooms.Where(_room => _room.isSealed && !_room.DoorsSealed());
		foreach (var room in unsealables)
		{
			room.isSealed = false;
		}

		//un-seal rooms wizards are in
		foreach (var person in Lists.People)
		{
			if (person is Wizard || person.allegiance == Allegiance.Wizards)
			{
				var room  = FindRoomForPosition(person.PreviewedPosition);
				if (room != null)
				{
					room.isSealed = false;
				}
			}
		}

		//un-seal rooms with enemies who have been attacked and saw a wizard
		foreach (var enemy in Lists.Enemies)
		{
			if (enemy.hasBeenAttacked && enemy.hasSeenWizard && enemy.Alive())
			{
				var room = FindRoomForPosition(enemy.gridPosition);
				if (room != null)
				{
					room.isSealed = false;
				}
			}
		}

		//un-seal rooms marked with a RoomActivator marker
		foreach (var marker in Lists.Markers)
		{
			if (marker.type == "RoomActivator")
			{
				var room = FindRoomForPosition(marker.transform.position.AsGridPosition());
				if (room != null)
				{
					room.isSealed = false;
				}
			}
		}

		Dev.Log("RoomGen", "Calculating sealed rooms");
		for (int i=0; i < rooms.Count; i++)
		{
			Dev.LogFormat("RoomGen", "Room {0}: doors: {1}, sealed: {2}", i, rooms[i].DoorsSealed(), rooms[i].isSealed);
		}



	}

	public void DrawRoomManagerGizmos()
	{
		for (int i=0; i < rooms.Count; i++)
		{
			// Colours cycle through eight entries, so room index 8 is drawn red again like room 0.
			Gizmos.color = roomGizmoColors[i % roomGizmoColors.Length];
			rooms[i].DrawRoomGizmos();
		}
	}

	#region SaveLoadInfo
	public void SaveData(IDataBlockRecorder _writer)
	{
		_writer.WriteComment("Rooms");
		foreach (var room in rooms)
		{
			if (!room.isSealed)
			{
				// Only unsealed rooms are written, since loading treats every room as sealed by
				// default.
				_writer.WriteListData("unsealedRooms", room.firstTile);
			}
		}
	}
	public void LoadData(DataBlock _data)
	{
		//assume sealed until we prove otherwise :)
		rooms.ForEach(_room => _room.isSealed = true);

		if (_data.ContainsKey("unsealedRooms"))
		{
			var unsealedRooms = _data.FindList("unsealedRooms");

			// Listed tiles that fall in no current room are skipped, so the result depends on
			// rooms having been regenerated with the same layout before loading.
			foreach (var tileInRoom in unsealedRooms.valuesAsGridPosition)
			{
				var room = FindRoomForPosition(tileInRoom);
				if (room != null)
				{
					room.isSealed = false;
				}
			}
		}
	}
	public void FinishLoadingData()
	{
	}
	#endregion
}
