/*
 * Card on the map screen that the player clicks to zoom into, drags around, drops into group
 * items, and links to other items through MapConnection objects it owns. Update does all per-frame
 * work in map mode: hover and click-priority checks, a drag threshold, zoom on release, moving
 * itself and its sub-items while dragging, the details-view toggle, group detection and pushing
 * overlapping ungrouped items apart. Group membership lives in three places that must agree (the
 * group's subItems, its memberSlots and each member's myGroup), and AddMember and
 * RemoveGroupMember update all three. SaveData and LoadData persist visibility, position, scale,
 * read state, layers, group name and indexed connections.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Wizards.People;
using UnityEngine.Serialization;
using Wizards.SaveSystem;
using Random = UnityEngine.Random;

/// <summary>
/// Class for physical characters on the Kalopsian Map screen
/// </summary>
public class MapItem : SaveMapBehaviour, ISaveableComponent {

	public List<string> connectionsToMake = new List<string>();
	/// <summary>
	/// Connections this item is the source of; a connection's list index is part of its save key,
	/// so the order must match between save and load.
	/// </summary>
	public List<MapConnection> currentConnections = new List<MapConnection>();

	/// <summary>
	/// Returned as SaveName and written by members as their groupName.
	/// </summary>
	public string itemName;
	public float normalScale;

	public AudioClip detailsShowSound;
	public AudioClip detailsHideSound;

	public override string SaveName
	{
		get
		{
			return itemName;
		}
	}

	public RectTransform topLevelRectTra;
	public RectTransform rectTra;
	public RectTransform pin;
	public GameObject connectionHandlePlaceholder;
	public GameObject dragTip;

	public RectTransform locationPin;

	public List<GameObject> thingsToShowWhenSelected;

	/// <summary>
	/// Slots that members snap to; a slot whose item is null is free.
	/// </summary>
	public List<MapGroupSlot> memberSlots;
	public RectTransform zoomFrame;
	public float groupDropDistance;
	/// <summary>
	/// Cursor position relative to rectTra on the previous Update; drag distance and drag movement
	/// are deltas from it.
	/// </summary>
	private Vector3 mousePositionLastUpdate;
	public bool dragging = false;
	public bool detailsView = false;

	/// <summary>
	/// Path length the cursor has travelled while pressed; reset on release.
	/// </summary>
	private float distanceDragged;

	public float whenToAppear;
	public bool draggable = true;

	public Vector3 normalScaleVector;
	public Vector3 subItemScale;
	public GameObject newIcon;
	public GameObject detailsButton;
	public bool bounceX = true;
	public bool detailsRead = false;
	public bool detailsReadPreviously = false;

	private RectTransform detailsButtonTransform;
	private Vector3 detailsButtonLocalPos;
	private bool detailsBounceRunning = false;
	private Coroutine bounceRoutine;
	public List<Image> imagesToHide;

	[Header("New Details Bounce")]
	public AnimationCurve detailsButtonBounce;
	public float minBounce;
	public float maxBounce;
	public float minDelay;
	public float maxDelay;

	/// <summary>
	/// Group under the cursor with a free slot, found each frame by DetectDraggedOverGroup; null
	/// otherwise.
	/// </summary>
	private MapItem hoveredGroup;
	/// <summary>
	/// Null when ungrouped, and only ungrouped items take part in the anti-overlap push.
	/// </summary>
	public MapItem myGroup;
	public List<MapItem> subItems;
	public bool isGroup;

	public string belongsInGroup = "";

	public List<GameObject> extraLayers;
	/// <summary>
	/// Count of extraLayers shown; layers with index below this are active.
	/// </summary>
	public int layersAdded = 0;

	public bool canOnlyHaveOneOutgoingConnection;

	// Used in cases where we add "new info" to the author. First + Second chaplain sections
	public ClassData optionalSpeaker;


	private void OnEnable()
	{
		// ActiveMapItems holds enabled items only and feeds the anti-overlap loop, while
		// AllMapItems is kept from Awake to OnDestroy.
		Lists.ActiveMapItems.Add(this);
	}

	private void OnDisable()
	{
		Lists.ActiveMapItems.Remove(this);
	}

    public bool DelayElapsed()
    {
        // Uses real time since startup, so a paused timeScale does not hold items back.
        return (whenToAppear < Time.realtimeSinceStartup);
    }

	protected override void Awake()
	{

		base.Awake();
		foreach(Image _img in imagesToHide)
		{
			_img.enabled = false;
		}
		SetVisibilityOfOptionals(false);


		Lists.AllMapItems.Add(this);

		topLevelRectTra = GetComponent<RectTransform>();

		// normalScaleVector is captured after applying normalScale, and DetectDraggedOverGroup
		// restores the item to it.
		transform.localScale = new Vector3(normalScale, normalScale, normalScale);
		normalScaleVector = transform.localScale;

		detailsButton.SetActive(true);
		detailsButtonTransform = detailsButton.GetComponent<RectTransform>();
		// Resting position that PlaceDetails and BounceRoutine offset the details button from.
		detailsButtonLocalPos = detailsButtonTransform.localPosition;
	}

	/// <summary>
	/// Shows one more extra layer and marks details unread, so the new icon shows again. A negative
	/// _max means no cap; with _max 2 and layersAdded 2 it returns unchanged. If layersAdded
	/// exceeds extraLayers.Count, every layer simply stays active.
	/// </summary>
	public void AddNewLayer(int _max = -1)
	{
		if(_max >= 0 && layersAdded >= _max)
		{
			return;
		}

		layersAdded++;

		for(int i = 0 ; i < extraLayers.Count ; i++)
		{
			extraLayers[i].SetActive(i < layersAdded);
		}

		detailsRead = false;
	}

	private void OnDestroy()
	{
		Lists.AllMapItems.Remove(this);
	}

	private void MakeConnections()
	{
		foreach(string _connectionName in connectionsToMake)
		{
			if(_connectionName != "")
			{
				Dev.Log("ConnectionCreation", "Created connection");
				MapConnection _newConnection = CreateConnection();
				_newConnection.CreateLabel(_connectionName);
				_newConnection.name = _connectionName + " connection";
			}

		}
	}

	/// <summary>
	/// Parented under the map's item container and moved to first sibling so it draws behind the
	/// items; adding it to currentConnections fixes its save index.
	/// </summary>
	public MapConnection CreateConnection()
	{
		MapConnection _connection = Instantiate(Managers.Prefab.mapConnection,
		                                        Managers.Map.mapItems).GetComponent<MapConnection>();
		_connection.sourceMapItem = this;
		_connection.transform.SetAsFirstSibling();
		currentConnections.Add(_connection);

		return _connection;
	}

	public MapConnection CreateConnectionWithLabel(string _labelName)
	{
		MapConnection _connection = CreateConnection();
		_connection.CreateLabel(_labelName);
		_connection.name = _labelName + " connection";

		return _connection;
	}


	/// <summary>
	/// Only logs disagreements between subItems, memberSlots and myGroup; it changes nothing. Runs
	/// every frame for groups.
	/// </summary>
	private void CheckGroupData()
	{
		foreach(MapItem _item in subItems)
		{
			if(_item.myGroup != this)
			{
				Dev.LogError("map item", _item, "is in", gameObject.name, "group but its mygroup is set to", _item.myGroup);
			}

			bool found = false;
			foreach(MapGroupSlot _slot in memberSlots)
			{
				if(_slot.item == _item && _slot.item != null)
				{
					if(found)
					{
						Dev.LogError("map item", _item, "is in", gameObject.name, "in multiple slots");
					}
					else
					{
						found = true;
					}
				}
			}

			if(!found)
			{
				Dev.LogError("map item", _item, "is in", gameObject.name, "subitems list but not in any slot");
			}
		}

		foreach(MapGroupSlot _slot in memberSlots)
		{
			if(!subItems.Contains(_slot.item) && _slot.item != null)
			{
				Dev.LogError("map item", _slot.item, "is in slot", _slot, "but not in", gameObject.name, "subitems list");
			}
		}
	}

	private void Update()
	{
		if(Mode.Map())
		{
			// Groups request a different click priority from single items.
			Wizards.Controls.ClickPriority _priority = Wizards.Controls.ClickPriority.mapItemGrabbingPriority;

			if(isGroup)
			{
				_priority = Wizards.Controls.ClickPriority.mapGroupGrabbingPriority;
				CheckGroupData();
			}

			// _anchorOnly is true when only the gamepad cursor's nearest anchor matches, not the
			// rects.
			bool hovering = MouseIsOverMe(out bool _anchorOnly);

			// Open when the zoom frame fills more than 75% of the screen height and this is the
			// clicked item; for example, a 900 px frame on a 1080 px screen gives 0.83.
			bool detailsOpen = zoomFrame.RealHeight()/Screen.height > 0.75f
					&& Managers.Map.clickedMapItem == this;

			if(hovering && Managers.ClickPriority.Request(_priority) && draggable)
			{
				Managers.Cursor.Set(CursorManager.CursorType.leftClick);

				bool inputIsPressed = Managers.Input.ControlIsPressed("MenuSelect");

				if(_anchorOnly)
				{
					// When matched only by anchor, a press counts only if it came from a gamepad.
					inputIsPressed &= Managers.Input.CurrentControlIsDevice("MenuSelect", Wizards.Controls.InputManager.Device.Gamepad);
				}

				if(inputIsPressed)
				{

					Vector3 _differenceFromLastUpdate = GetRelativeMousePosition() - mousePositionLastUpdate;
					distanceDragged += _differenceFromLastUpdate.magnitude;
					// Dragging starts once the cursor has moved over 15 units since the press;
					// three frames of 6 units give 18.
					if(distanceDragged > 15f)
					{
						dragging = true;
					}
				}
			}

			// Click-to-zoom happens on release, and the drag distance is reset here either way.
			if(Managers.Input.ControlUp("MenuSelect"))
			{

				if(!_anchorOnly || Managers.Input.CurrentControlIsDevice("MenuSelect", Wizards.Controls.InputManager.Device.Gamepad))
				{
					if(Managers.ClickPriority.Request(_priority))
					{
						// A release that ends a drag does not zoom, and groups never zoom.
						if(hovering && !Managers.ClickPriority.CurrentlyDraggingSomething() && !isGroup)
						{
							Dev.Log("ClickToZoom", distanceDragged);
							Managers.Map.detailsView = true;

							if(!detailsRead)
							{
								detailsRead = true;
								Managers.Sound.PlaySound(Managers.Map.detailsPeelSound, SoundType.Gameplay);
							}

							// The zoom-out state is saved only when details are not already open,
							// so clicking again while zoomed keeps the first return point.
							if(!detailsOpen)
							{
								Managers.Map.RememberZoomOutState();
							}
							Managers.Map.ZoomToRectTra(zoomFrame);
							if(!isGroup)
							{
								transform.SetAsLastSibling();
							}

							// Read by detailsOpen on later frames.
							Managers.Map.clickedMapItem = this;
						}
					}
				}

				distanceDragged = 0f;
			}

			// On release after a drag, the item leaves its old group and then joins the hovered
			// group, which DetectDraggedOverGroup only sets when a slot is free.
			if(dragging && !Managers.Input.ControlIsPressed("MenuSelect"))
			{
				// if it was in a group, remove it from the group
				if(myGroup!=null)
				{
					myGroup.RemoveGroupMember(this);
				}

				// add it to a new group if it should
				if(hoveredGroup != null)
				{
					AddMeToGroup(hoveredGroup);
				}

				distanceDragged = 0f;
			}

			// While dragging, the item moves by the cursor delta and carries its sub-items by the
			// same amount.
			if(Managers.ClickPriority.GetDraggingState(ref dragging))
			{
				Managers.ClickPriority.Request(Wizards.Controls.ClickPriority.alreadyDraggingPriority);

				Managers.VirtualCursor.LockAnchor(null);

				Vector3 moveAmount = GetRelativeMousePosition() - mousePositionLastUpdate;
				transform.position += moveAmount;

				// For group members
				Dev.Log("LinkedItems", "moveAmount", moveAmount);
				foreach(MapItem _item in subItems)
				{
					Dev.Log("LinkedItems", "item ", _item, "pos before", _item.transform.position);
					_item.transform.position += moveAmount;
					Dev.Log("LinkedItems", "item ", _item, "pos after", _item.transform.position);
				}

				Managers.Cursor.Set(CursorManager.CursorType.panAvailable);
			}

			// Optionals and sounds change only on the frame the open state flips.
			if(detailsView && !detailsOpen)
			{
				SetVisibilityOfOptionals(false);
				detailsView = false;
				Managers.Sound.PlaySound(detailsHideSound, SoundType.Gameplay);
			}
			else if(!detailsView && detailsOpen)
			{
				SetVisibilityOfOptionals(true);
				Managers.Sound.PlaySound(detailsShowSound, SoundType.Gameplay);
				detailsView = true;
			}

			// Stored after every use of the delta this frame.
			mousePositionLastUpdate = GetRelativeMousePosition();

			detailsButton.SetActive(!detailsView && !isGroup);
			newIcon.SetActive(!detailsRead);

			if(detailsView)
			{
				detailsRead = true;
			}
			else
			{
				bool mouseisOverNotDragging = false;

				// Hovering without dragging extends the details button and cancels any running
				// bounce.
				if(hovering && Managers.ClickPriority.Check(Wizards.Controls.ClickPriority.mapItemGrabbingPriority) && !dragging)
				{
					mouseisOverNotDragging = true;

					// if it's in the middle of doing its animation, stop and reset it
					if(detailsBounceRunning)
					{
						StopCoroutine(bounceRoutine);
						detailsBounceRunning = false;
					}

				}

				PlaceDetails(mouseisOverNotDragging);
			}

			DetectDraggedOverGroup();

			// prevent items from overlapping
			Dev.Log("AntiOverlap", gameObject.name, "starting loop");
			// Push-apart runs from the side of the item that is not being dragged.
			if(!dragging)
			{
				foreach(MapItem _otherItem in Lists.ActiveMapItems)
				{
					// A pair is pushed only when both items are ungrouped, neither is dragging,
					// the other is draggable, and both are groups or both are items.
					if(_otherItem != this
				   	&& !_otherItem.dragging
				   	&& _otherItem.draggable
				   	&& _otherItem.myGroup == null
				   	&& myGroup == null
				   	&& isGroup == _otherItem.isGroup)
					{
						// Thresholds are the summed sizes divided by 1.8; two 100-high items
						// overlap vertically below 111.1.
						float correctDistanceY = (_otherItem.rectTra.RealHeight() + this.rectTra.RealHeight()) / 1.8f;
						float correctDistanceX = (_otherItem.rectTra.RealWidth() + this.rectTra.RealWidth()) / 1.8f;

						float diffX = Mathf.Abs(transform.position.x - _otherItem.transform.position.x);
						float diffY = Mathf.Abs(transform.position.y - _otherItem.transform.position.y);
						Dev.Log("AntiOverlap", gameObject.name, diffX, correctDistanceX);

						// A total of exactly zero is excluded below because it divides the push
						// amount.
						float totalDistance = diffX + diffY;

						// push them apart
						if( diffX < correctDistanceX && diffY < correctDistanceY && totalDistance != 0f)
						{
							// move them apart by an amount that's the farther apart they are, the smaller the move effect is
							float quantity = 1f + (correctDistanceX + correctDistanceY)/(totalDistance * 100f);

							// quantity is above 1, so LerpUnclamped places the other item past its
							// current spot, away from this one. For thresholds 111 + 111 and a
							// total distance of 50, quantity = 1 + 222/5000 = 1.044, a 4.4% push.
							_otherItem.transform.position = Vector3.LerpUnclamped(transform.position, _otherItem.transform.position, quantity);
						}
					}
				}
			}

			if(dragTip != null)
			{
				dragTip.SetActive(Managers.Map.showDragTip);
			}
		}
	}

	private void AddMeToGroup(MapItem groupItem)
	{
		Dev.Log("GroupSlotsBrief", "Adding", gameObject, "to", groupItem.gameObject);
		groupItem.AddMember(this);
	}

	/// <summary>
	/// Clears every slot that holds the member, as well as subItems and myGroup.
	/// </summary>
	public void RemoveGroupMember(MapItem member)
	{
		Dev.Log("GroupSlotsBrief", "removing", member.gameObject, "from", gameObject);
		subItems.Remove(member);
		member.myGroup = null;

		foreach(MapGroupSlot _slot in memberSlots)
		{
			if(_slot.item == member)
			{
				_slot.item = null;
			}
		}
	}

	/// <summary>
	/// Picks the free slot nearest in world distance and snaps the member to it. If no slot is
	/// free, nothing changes and the member stays ungrouped.
	/// </summary>
	public void AddMember(MapItem member)
	{
		MapGroupSlot _closestSlot = null;
		float _smallestDistance = float.MaxValue;

		foreach(MapGroupSlot _slot in memberSlots)
		{
			Dev.Log("GroupSlots", _slot);

			if(_slot.item == null)
			{
				Dev.Log("GroupSlots", "item is null");

				float _distance = Vector3.Distance(member.transform.position, _slot.transform.position);
				Dev.Log("GroupSlots", _slot, "distance", _distance);

				if(_distance < _smallestDistance)
				{
					_closestSlot = _slot;
					_smallestDistance = _distance;
				}
			}
		}

		Dev.Log("GroupSlots", "closestSlot", _closestSlot);
		if(_closestSlot != null)
		{
			member.transform.position = _closestSlot.transform.position;
			_closestSlot.item = member;
			subItems.Add(member);
			member.myGroup = this;

			Managers.Map.OnAddToGroup();
		}
	}

	/// <summary>
	/// hoveredGroup is reset each frame. A dragged non-group item keeps the group under the cursor
	/// only if that group has a free slot, and shrinks to subItemScale as a preview; otherwise it
	/// stays at normal scale.
	/// </summary>
	private void DetectDraggedOverGroup()
	{

		hoveredGroup = null;

		if(dragging)
		{
			transform.localScale = normalScaleVector;

			if(!isGroup)
			{

				hoveredGroup = Managers.Map.MapItemUnderCursor(true);

				if(hoveredGroup != null)
				{
					foreach(MapGroupSlot _groupSlot in hoveredGroup.memberSlots)
					{
						if(_groupSlot.item == null)
						{
							transform.localScale = subItemScale;
							return;
						}
					}
				}

				hoveredGroup = null;
			}
		}
	}


	/// <summary>
	/// The details button and body rects take precedence; the gamepad anchor is the fallback.
	/// </summary>
	public bool MouseIsOverMe(out bool _anchorOnly)
	{
		_anchorOnly = false;

		if(detailsButtonTransform.Contains(Managers.Input.CursorPosition)
	    || rectTra.Contains(Managers.Input.CursorPosition))
		{
			return true;
		}
		else
		{
			var anchor = Managers.VirtualCursor.NearestAnchor as MapItemGamepadAnchor;

			if(anchor != null && anchor.item == this)
			{
                _anchorOnly = true;
                return true;
			}

			return false;
		}
	}

	public void DisconnectAllConnections()
	{

		foreach(MapConnection _connection in currentConnections)
		{
			if(_connection.IsConnected())
			{
				_connection.label.Disconnect();
			}
		}
	}

	public void DeleteAllUnsetConnections()
	{
		// Iterates a copy because removing from the list inside its own foreach would throw.
		List<MapConnection> _listCopy = new List<MapConnection>(currentConnections);
		foreach(MapConnection _connection in _listCopy)
		{
			if(!_connection.IsConnected())
			{
				currentConnections.Remove(_connection);
			}
		}
	}

	private void SetVisibilityOfOptionals(bool _visible)
	{

		if(isGroup)
		{
			_visible = false;
		}

		foreach(GameObject _thing in thingsToShowWhenSelected)
		{
			_thing.SetActive(_visible);
		}
	}


	private Vector3 GetRelativeMousePosition()
	{
		return rectTra.GetRelativePosition(Managers.Input.CursorPosition);
	}

	/// <summary>
	/// Finds the connection's index to build its key; if it is absent, logs and returns an empty
	/// string.
	/// </summary>
	public string GetSaveNameForConnection(MapConnection _thisConnection)
	{
		for(int i = 0 ; i < currentConnections.Count ; i ++)
		{
			if(currentConnections[i] == _thisConnection)
			{
				return GetSaveNameForConnection(i);
			}
		}

		Debug.LogError("Connection not in maptiem's list");
		return "";
	}


	public string GetSaveNameForConnection(int i)
	{
		// For example, SaveName Priest and index 2 give PriestConnection2.
		return SaveName + "Connection" + i;
	}

	private float DetailsOffsetScale()
	{
		// Lossy scale 1 gives log 0, which clamps to minBounce; scale 0.2 gives log 0.699, so
		// about 86% of the way to maxBounce. A smaller on-screen scale means a larger offset.
		return Mathf.InverseLerp(0.06f, 0.8f, Mathf.Log10(1f/detailsButtonTransform.lossyScale.x)) * (maxBounce-minBounce) + minBounce;
	}

    private void PlaceDetails(bool _extend)
    {
		Vector3 offset = bounceX ? Vector3.left : Vector3.down;
		Vector3 movingToPos = _extend ? detailsButtonLocalPos + offset * DetailsOffsetScale()
										: detailsButtonLocalPos;
		// Moves toward the extended or resting spot at ten offsets per second.
		detailsButtonTransform.localPosition = Vector3.MoveTowards(detailsButtonTransform.localPosition, movingToPos, DetailsOffsetScale() * Time.deltaTime * 10);
	}

	public int NumberOfConnectionsSet()
	{
		int setConnections = 0;
		foreach(MapConnection _connection in currentConnections)
		{
			if(_connection.IsConnected())
			{
				setConnections++;
			}
		}

		return setConnections;
	}

	private IEnumerator BounceRoutine()
	{

        detailsBounceRunning = true;
        // Holds the button at rest for a random delay, then plays the curve for 0.5 seconds,
        // stopping early once read or when the drag tip shows, and ends back at rest.
        float _delay = Random.Range(minDelay, maxDelay);
        float _timer = 0f;
		while(_timer <= _delay)
		{
			PlaceDetails(false);

			yield return null;

			_timer += Time.deltaTime;
		}

        _timer = 0f;
		const float time = 0.5f;
		while(_timer < time)
		{

			//cancel
			if(detailsRead || Managers.Map.showDragTip)
			{
				break;
			}

            Vector3 offset = bounceX ? Vector3.left : Vector3.down;
            float y = detailsButtonBounce.Evaluate(_timer / time);

			detailsButtonTransform.localPosition = detailsButtonLocalPos + offset * y * DetailsOffsetScale();

            yield return null;

			_timer += Time.deltaTime;
		}
		detailsButtonTransform.localPosition = detailsButtonLocalPos;

		detailsBounceRunning = false;
	}

	public void SaveData(IDataBlockRecorder _writer)
	{
		_writer.WriteData("visible", gameObject.activeSelf);
		_writer.WriteData("localPosition", transform.localPosition);
		_writer.WriteData("localScale", transform.localScale);
		_writer.WriteData("detailsRead", detailsRead);

		// Written only when nonzero; LoadData defaults a missing value to 0.
		if(layersAdded > 0)
		{
			_writer.WriteData("levelsAdded", layersAdded);
		}

		// An empty group name means ungrouped.
		string _groupName = "";
		if(myGroup != null)
		{
			_groupName = myGroup.itemName;
		}

		_writer.WriteData("groupName", _groupName);

		for(int i = 0 ; i < currentConnections.Count ; i ++)
		{
			currentConnections[i].SaveData(_writer, GetSaveNameForConnection(i));
		}
	}

	public void LoadData(DataBlock _data)
	{
		// An item with no saved visibility loads as hidden.
		gameObject.SetActive(_data.GetBoolValueOrDefault("visible", false));
		detailsRead = _data.GetBoolValueOrDefault("detailsRead", false);

		detailsReadPreviously = detailsRead;

		layersAdded = _data.GetIntValueOrDefault("levelsAdded", 0);

		for(int i = 0 ; i < extraLayers.Count ; i++)
		{
			extraLayers[i].SetActive(i < layersAdded);
		}

		string _groupName = _data.GetValueOrDefault("groupName", "");
		if(_groupName != "")
		{
			// Rejoining picks the nearest free slot, and it runs before the saved position is
			// applied below.
			AddMeToGroup(Managers.Map.FindMapItemByName(_groupName));
		}

		Dev.Log("DoubleConnections", gameObject.name, "loading data");
		// Existing connections are destroyed first so loaded ones do not add to them.
		foreach(MapConnection _conn in currentConnections)
		{
			Destroy(_conn.gameObject);
		}
		currentConnections.Clear();
		// Position is restored only for draggable items, and only when a value was saved
		// (nullVector marks absence).
		if(draggable)
		{
			Vector3 _lpos = _data.GetVector3ValueOrDefault("localPosition", Dev.nullVector);
			if(_lpos != Dev.nullVector)
			{
				transform.localPosition = _lpos;
			}
		}

        transform.localScale = _data.GetVector3ValueOrDefault("localScale", transform.localScale);

		// Connections load by consecutive index until the first missing key, up to 100; keys 0, 1
		// and 2 give three connections, and a gap stops loading.
		for(int i = 0 ; i < 100 ; i ++)
		{
			Dev.Log("DoubleConnections", "looking for", GetSaveNameForConnection(i));
			if(_data.GetValueOrDefault(GetSaveNameForConnection(i), "Not found") != "Not found")
			{
				Dev.Log("DoubleConnections", "found it");
				MapConnection _connection = CreateConnection();
				_connection.sourceMapItem = this;
				_connection.LoadData(_data, GetSaveNameForConnection(i));
			}
			else
			{
				break;
			}
		}
	}

	public void FinishLoadingData()
	{

	}
}
