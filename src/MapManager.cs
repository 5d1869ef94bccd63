/*
 * Runs the interactive map stage. It keeps the list of map items and reveals delayed items each
 * frame. It checks the stage's completion rules, animates zoom and pan on the map transform, and
 * saves or loads map state through Managers.Save. Awake fills the connection-type string table,
 * and LoadScript must then be given a MapStageScript. LoadScript loads or wipes saved data before
 * calling Progress on the script, and later calls such as OnConnectionValidate call Progress again
 * when the objective is met. The zoom coroutines share zoomRunning and the remembered zoom-out
 * scale and position, so each new zoom stops the previous one first.
 */
using System;

using System.IO;



using System.Linq;



using System.Collections;



using System.Collections.Generic;







using UnityEngine;



using TMPro;







using Wizards.SaveSystem;







///Project files



using Wizards;



using Wizards.Stages;










public class MapManager : MonoBehaviour



{



    public float zoomScaleForZoomOutButton;



    public GameObject zoomOutButton;



    public GameObject disconnectTip;



    public MapSaveProgressButton saveMapProgressButton;







    /// <summary>
    /// Within this class it is filled only by ClearMapItems, with every child MapItem including
    /// inactive ones. The name lookups and the read counts search this list, while most completion
    /// checks use Lists.ActiveMapItems instead.
    /// </summary>
    public List<MapItem> allMapItems { get; private set; } = new List<MapItem>();







    public ConnectionType cursorType;



    public Color canSetColour, mustSetColour, presetColour, canSetLabelColour, mustSetLabelColour, presetLabelColour, labelTextColour, lowLightColour, hideableLabelColour, hideableStringColour;



    public AudioClip mapItemAppearSound, connectionConfirmedSound, allConnectionsCompleteSound, connectionDisconnectSound, detailsPeelSound;



    /// <summary>
    /// Filled in Awake and used both ways: enum to string for saving, string to enum for loading.
    /// Confirmed is stored as "PreSet".
    /// </summary>
    Dictionary<ConnectionType, string> connectionTypeStrings = new Dictionary<ConnectionType, string>();



    public RectTransform mapTransform, mapItems;







    public MapItem currentMapItem;



    public MapStageScript stageScript { get; private set; }







    public GameObject uiParent, doneButton;



    public MapDialogueBubble seerBubble, witchBubble;



    public MapDialogueBubble customBubble;



    public MapBehaviour mapBehaviour;







    /// <summary>
    /// zoomTime is the length of each animated zoom. postZoomDelay keeps zoomRunning true for a
    /// while after the map reaches its goal.
    /// </summary>
    public float zoomTime, postZoomDelay;



    public AnimationCurve zoomCurve;



    /// <summary>
    /// Set at the start of each zoom coroutine and cleared after postZoomDelay. A new zoom request
    /// checks it to stop the running one, so two zooms never fight over mapTransform.
    /// </summary>
    public bool zoomRunning;



    public bool ZoomInProgress



    { 



        get{



            return zoomRunning;



        }




    }



    public bool showDragTip;



    /// <summary>
    /// The world value is the cut-off in ClosestMapItemOrGroup, where it is compared against a
    /// distance that has already been divided by the map scale.
    /// </summary>
    public float dragReleaseConnectionDistance, dragReleaseConnectionDistanceWorld;



    /// <summary>
    /// One-frame signal: Update copies it into disconnectTip and then clears it, so a caller must
    /// set it again on every frame the tip should stay visible.
    /// </summary>
    public bool disconnectTipSignal = false;



    public bool showHiddenConnections;



    public bool anyHiddenConnectionsSignal;



    public MapItem clickedMapItem;



    /// <summary>
    /// Items waiting for their appear time. Update activates them, and ActivateMapItemIfInactive
    /// leaves them alone so their delay is kept.
    /// </summary>
    List<MapItem> pendingMapItems = new List<MapItem>();



    /// <summary>
    /// Dev.nullVector marks "nothing remembered". RememberZoomOutState fills both fields, and
    /// ZoomOutToPreviousState uses them once and then resets them.
    /// </summary>
    private Vector3 zoomedOutCenter = Dev.nullVector, zoomedOutLevel = Dev.nullVector;



    public bool detailsView;





    public bool hasInitialized{



        get;



        private set;



    }



    public float timeInMap { get; private set; }







    /// <summary>
    /// Update resets it to 2 on any frame where a bubble is showing and counts it down while all
    /// three are hidden. NoActiveDialogs needs it below 1. Example: a frame with a bubble showing
    /// sets 2, the next hidden frame gives 1 (still false), and the second hidden frame gives 0
    /// (true). Starting at -1 makes NoActiveDialogs true before the first Update.
    /// </summary>
    public int framesTilDialogsConsideredGone = -1;







    /// <summary>
    /// When non-empty, GetMetaMenuObjective returns this text in place of the computed connection
    /// count.
    /// </summary>
    string overrideMapObjective;



    public int hintCount;



    public int disconnectCount;







    /// <summary>
    /// Folder used by SaveMapAsNewFile. The trailing slash lets file names be appended directly.
    /// </summary>
    public string mapStatesPath = Application.streamingAssetsPath + "/MapStates/";



    



    /// <summary>
    /// Inactive items, including items still pending reveal, are not counted.
    /// </summary>
    public int UnreadItemCount



    {



        get



        {



            return allMapItems.Count(m => m.gameObject.activeInHierarchy && !m.detailsRead);



        }



    }



   



    public int ReadItemCount



    {



        get



        {



            return allMapItems.Count(m => m.gameObject.activeInHierarchy && m.detailsRead);



        }



    }



    /// <summary>
    /// Counts items read during this visit that had not been read on an earlier one.
    /// </summary>
    public int NewReadItemCount



    {



        get



        {



            return allMapItems.Count(m => m.gameObject.activeInHierarchy && m.detailsRead && !m.detailsReadPreviously);



        }



    }







    /// <summary>
    /// The type-string table is built here, so the string conversions work from the first frame.
    /// Dictionary.Add throws on a repeated key, which holds because Unity calls Awake once per
    /// component. Clearing loadedData makes the first LoadDataIfNeeded actually load.
    /// </summary>
    void Awake()



    {



        connectionTypeStrings.Add(ConnectionType.CanSet, "CanSet");



        connectionTypeStrings.Add(ConnectionType.MustSet, "MustSet");



        connectionTypeStrings.Add(ConnectionType.Confirmed, "PreSet");



        connectionTypeStrings.Add(ConnectionType.Lowlighted, "Lowlighted");



        connectionTypeStrings.Add(ConnectionType.None, "None");



        disconnectTip.SetActive(false);



        PutGroupsBeneathConnections();



        seerBubble.gameObject.SetActive(true);



        witchBubble.gameObject.SetActive(true);



        saveMapProgressButton.gameObject.SetActive(false);



        loadedData = false;



    }







    /// <summary>
    /// Start runs after Awake, so hasInitialized means both setup steps have run. Per-visit
    /// statistics start from zero here.
    /// </summary>
    void Start()



    {



        hasInitialized = true;



        timeInMap = 0;



        hintCount = 0;



        disconnectCount = 0;



    }







    void Update()



    {



        if (Mode.Map())



        {



            // Unscaled time keeps counting even when Time.timeScale is changed.
            timeInMap += Time.unscaledDeltaTime;



        }







        UpdateCreditsObjective();







        // Countdown for NoActiveDialogs: a dialog is treated as gone only after two consecutive
        // frames with every bubble hidden.
        if (seerBubble.IsHidden() && witchBubble.IsHidden() && customBubble.IsHidden())



        {



            framesTilDialogsConsideredGone--;



        }



        else



        {



            framesTilDialogsConsideredGone = 2;



        }



        uiParent.SetActive(Mode.Map());



        // currentMapItem keeps its last value when nothing is under the cursor or a drag is in
        // progress, so a drag does not switch items midway.
        MapItem underCursor = MapItemUnderCursor();



        if(underCursor != null && !Managers.ClickPriority.CurrentlyDraggingSomething())



        {



            currentMapItem = underCursor;



        }







        



        // Walking the list in reverse lets items be removed inside the loop without skipping the
        // next one.
        Dev.ForEachReversed(pendingMapItems, (MapItem _item) => {



            if(_item.DelayElapsed())



            {



                _item.gameObject.SetActive(true);



                Managers.Sound.PlaySound(mapItemAppearSound, SoundType.Gameplay);



                pendingMapItems.Remove(_item);



            }



        });







        // The zoom-out button is shown only while a details view is open.
        zoomOutButton.SetActive(InDetailsMode());



        disconnectTip.SetActive(disconnectTipSignal);



        disconnectTipSignal = false;



        // Developer-only save button. Its label shows whether this stage already has a saved
        // progress file that would be overwritten.
        if(Managers.Debug.DeveloperMode() && Managers.Stage.currentStage != null)



        {



            saveMapProgressButton.gameObject.SetActive(true);



            if(saveMapProgressButton.myText != null)



            {



                if(Managers.Save.StageHasMapProgressFile(Managers.Stage.currentStage.stageID))



                {



                    saveMapProgressButton.myText.text = "DEV: Overwrite Map Progress for this Stage\n" + Managers.Stage.currentStage.stageID;



                }



                else



                {



                    saveMapProgressButton.myText.text = "DEV: Save Map Progress for this Stage\n" + Managers.Stage.currentStage.stageID;



                }



            }



        }



        else



        {



            saveMapProgressButton.gameObject.SetActive(false);



        }



    }







    public bool InDetailsMode()



    {



        return detailsView;



    }



        



    /// <summary>
    /// Guards LoadMapData so the save is read at most once. LoadScript sets it on its load branches
    /// but not on the wipe branch.
    /// </summary>
    bool loadedData;



    /// <summary>
    /// Loads map data on the first call only. Later calls do nothing until Awake clears the flag
    /// again.
    /// </summary>
    public void LoadDataIfNeeded()



    {



        if(!loadedData)



        {



            Managers.Save.LoadMapData();



            loadedData = true;



        }



    }







    /// <summary>
    /// Uses the x component as the single scale factor, as the world/map position conversions below
    /// also do.
    /// </summary>
    public float GetScale()



    {



        return mapTransform.localScale.x;



    }







    /// <summary>
    /// Rebuilds allMapItems from every MapItem under mapItems, including inactive ones because of
    /// the true argument, then hides them all. Afterwards an item shows only once something
    /// activates it.
    /// </summary>
    public void ClearMapItems()



    {



        allMapItems.Clear();



        allMapItems.AddRange(mapItems.GetComponentsInChildren<MapItem>(true));



        foreach(MapItem _mapItem in allMapItems)



        {



            Dev.Log("MapNoPrefab", _mapItem.itemName);



            _mapItem.gameObject.SetActive(false);



        }



    }







    /// <summary>
    /// Adds a named MapStageScript component to this GameObject through the factory. That script is
    /// then expected to be passed to LoadScript.
    /// </summary>
    public void CreateMapScript(string _scriptName)



    {



        MapScriptFactory.AddMapStageScript(gameObject, _scriptName);



    }







    [HideInInspector]



    public TextMeshProUGUI creditsMapObjectiveText;



    [HideInInspector]



    public GameObject creditsMapObjectivePanel;







    /// <summary>
    /// Picks one of three paths. When wipeDataOnStart is set, it deletes the credits file or the
    /// normal map data and hides every item. For a credits stage, it loads the credits file and
    /// hides items that have no set outgoing connection and no incoming one. Otherwise it loads the
    /// normal map data. Progress runs last so the script sees the data already in place.
    /// </summary>
    public void LoadScript(MapStageScript script)



    {



        stageScript = script;







        //Load map data if needed



        if(stageScript.wipeDataOnStart)



        {



            if(stageScript.credits)



            {



                File.Delete(SaveManager.creditsMapFile);



            }



            else



            {



                Managers.Save.DeleteMapData();



            }



            ClearMapItems();



        }



        else if(stageScript.credits)



        {



            Managers.Save.LoadMapData(SaveManager.creditsMapFile);



            loadedData = true;



            foreach(MapItem _mapItem in allMapItems)



            {



                // Only items that both have zero set outgoing connections and are not the
                // destination of any connected connection are hidden.
                if(_mapItem.NumberOfConnectionsSet() == 0 && NumberOfConnectionsGoingTo(_mapItem) == 0)



                {



                    _mapItem.gameObject.SetActive(false);



                }



            }



        }



        else



        {



            Dev.Log("Mapsave", "loading map data");



            Managers.Save.LoadMapData();



            loadedData = true;



        }







        if(stageScript != null){



            stageScript.Progress();



        }



    }







    /// <summary>
    /// Stops at the first wrong label. _includeDependencies is passed to each label's own check.
    /// </summary>
    public bool AnyConnectionsAreWrong(bool _includeDependencies = false)



    {



        foreach(MapConnection _conn in Lists.MapConnections)



        {



            if(_conn.label.IsCurrentlyWrong(_includeDependencies))



            {



                return true;



            }



        }



        return false;



    }







    /// <summary>
    /// Counts connected connections, across all map connections, whose destination is this item.
    /// Connections that are not connected are skipped even if they point at it.
    /// </summary>
    public int NumberOfConnectionsGoingTo(MapItem item)



    {



        int _count = 0;



        foreach (MapConnection conn in Lists.MapConnections)



        {



            if (conn.IsConnected() && conn.destinationMapItem == item)



            {



                _count++;



            }



        }



        return _count;



    }







    /// <summary>
    /// Disconnects every label that reports itself wrong. Unlike AnyConnectionsAreWrong, it does
    /// not stop at the first one.
    /// </summary>
    public void DisconnectAllWrongConnections(bool _includeDependencies = false)



    {



        foreach(MapConnection _conn in Lists.MapConnections)



        {



            if(_conn.label.IsCurrentlyWrong(_includeDependencies))



            {



                _conn.label.Disconnect();



            }



        }



    }







    /// <summary>
    /// The seer bubble is activated even when no hintable connection exists, in which case no hint
    /// text is set.
    /// </summary>
    public void ShowHint()



    {



        seerBubble.gameObject.SetActive(true);



        MapConnection _conn = GetRandomHintableConnection();







        if(_conn != null)



        {



            seerBubble.ShowHintForConnection(_conn);



        }



    }







    /// <summary>
    /// Candidates are MustSet connections whose hint differs from the empty string, excluding the
    /// one the seer is showing now. This way, repeated hints change whenever more than one
    /// candidate exists. It returns null when none remain.
    /// </summary>
    public MapConnection GetRandomHintableConnection()



    {



        List<MapConnection> _hintableConnections = new List<MapConnection>();



        foreach(MapConnection _conn in Lists.MapConnections)



        {



            if(_conn.myType == ConnectionType.MustSet && _conn.hint != "" && _conn != seerBubble.currentConnection)



            {



                Dev.Log("HintBug", "adding hintable connection to list", _conn);



                _hintableConnections.Add(_conn);



            }



        }



        if(_hintableConnections.Count > 0)



        {



            return Dev.GetRandomElementFromList(_hintableConnections);



        }



        return null;



    }




    public void SeerSays(string _dialogue)



    {



        seerBubble.gameObject.SetActive(true);



        seerBubble.ShowDoneMessage(_dialogue);



    }







    /// <summary>
    /// Counts connections still of type MustSet. Once a connection changes type it no longer
    /// counts.
    /// </summary>
    public int GetConnectionsToSetCount()



    {



        int _count = 0;



        foreach(MapConnection _conn in Lists.MapConnections)



        {



            if(_conn.myType == ConnectionType.MustSet){



                _count++;



            }



        }



        return _count;



    }







    /// <summary>
    /// A set override wins. Otherwise the remaining MustSet count is shown, with the colour tag
    /// closed inside the pluralised word so only the number is green.
    /// </summary>
    public string GetMetaMenuObjective()



    {



        if(!string.IsNullOrEmpty(overrideMapObjective))



        {



            return overrideMapObjective;



        }



        int _count = GetConnectionsToSetCount();



        if(_count > 0)



        {



            return "<color=green>" + Dev.CountStringPluralised(_count, "</color>Connection") + " left to make";



        }



        return "no connections left to make";



    }







    /// <summary>
    /// Hides the panel every frame, then shows it again only on credits stages: with an unread
    /// count for ReadAllItems while anything is unread, or a fixed choice prompt for CreditsChoice.
    /// Other objectives leave it hidden.
    /// </summary>
    private void UpdateCreditsObjective()



    {



        if(creditsMapObjectivePanel != null)



        {



            creditsMapObjectivePanel.SetActive(false);



            if(stageScript?.credits ?? false){



                if(stageScript.objective == MapStageScript.MapStageObjectives.ReadAllItems)



                {



                    int _count = UnreadItemCount;



                    if(_count > 0)



                    {



                        creditsMapObjectiveText.text = Dev.CountStringPluralised(_count, "<color=black>item") + " unread</color>";



                        creditsMapObjectivePanel.SetActive(true);



                    }



                }



                else if(stageScript.objective == MapStageScript.MapStageObjectives.CreditsChoice)



                {



                    creditsMapObjectiveText.text = "1 <color=black>choice to make</color>";



                    creditsMapObjectivePanel.SetActive(true);



                }



            }



        }



    }







    public void SetMapObjective(string _objective)



    {



        overrideMapObjective = _objective;



    }







    public void ClearMapObjective()



    {



        overrideMapObjective = null;



    }







    /// <summary>
    /// Items in the pending list are skipped so their delayed reveal, with its sound, is not
    /// bypassed.
    /// </summary>
    public void ActivateMapItemIfInactive(MapItem _item)



    {



        if(!_item.gameObject.activeInHierarchy && !pendingMapItems.Contains(_item))



        {



            _item.gameObject.SetActive(true);



        }



    }







    /// <summary>
    /// The appear time uses real time since startup, so timeScale does not stretch it. Example: a
    /// call at 10.0 s with a 2 s delay gives whenToAppear 12.0, and Update activates the item once
    /// its DelayElapsed reports true.
    /// </summary>
    public void AddPendingMapItem(MapItem _mapItem, float _delay)



    {



        pendingMapItems.Add(_mapItem);



        _mapItem.whenToAppear = Time.realtimeSinceStartup + _delay;



    }







    /// <summary>
    /// Called after a connection is confirmed. It plays the sound and refreshes the meta-menu
    /// counts, then advances the script when the stage objective is met. MakeConnections needs
    /// AllConnectionsMade. CreditsChoice needs every active single-outgoing item to have exactly
    /// one set connection.
    /// </summary>
    public void OnConnectionValidate()



    {



        Managers.Sound.PlaySound(connectionConfirmedSound, SoundType.Gameplay);



        if(Managers.MetaMenu != null)



        {



            Managers.MetaMenu.UpdateButtonCounts();



        }







        if(AllConnectionsMade() && stageScript != null && stageScript.objective == MapStageScript.MapStageObjectives.MakeConnections)



        {



            stageScript.Progress();



        }







        // Items without canOnlyHaveOneOutgoingConnection are ignored. If no active item has that
        // flag, the check passes and Progress runs.
        if(stageScript.objective == MapStageScript.MapStageObjectives.CreditsChoice)



        {



            Dev.Log("CreditsObj", "checking if credits choice is done");



            bool _thingIsCreditsChoice = true;



            foreach(MapItem _item in allMapItems)



            {



                Dev.Log("CreditsObj", "checking", _item);



                if(_item.gameObject.activeInHierarchy && _item.canOnlyHaveOneOutgoingConnection && _item.NumberOfConnectionsSet() != 1)



                {



                    Dev.Log("CreditsObj", _item, "has", _item.NumberOfConnectionsSet(), "connections set");



                    _thingIsCreditsChoice = false;



                }



            }



            



            if(_thingIsCreditsChoice)



            {



                stageScript.Progress();



            }



        }



    }







    public void OnAddToGroup()



    {



        PutGroupsBeneathConnections();



    }







    /// <summary>
    /// Reverse lookup by value. An unknown string gives None, the same result as the stored "None".
    /// </summary>
    public ConnectionType ConnectionTypeFromString(string _string)



    {



        Dev.Log("ConnectionTypeLoading", "Read in type:", _string);



        Dev.Log("ConnectionTypeLoading", "connectionTypeStrings", connectionTypeStrings);



        if(connectionTypeStrings.Any(x => x.Value == _string))



        {



            return connectionTypeStrings.First(x => x.Value == _string).Key;



        }



        return ConnectionType.None;



    }







    /// <summary>
    /// The indexer throws KeyNotFoundException for any type not added in Awake.
    /// </summary>
    public string StringFromConnectionType(ConnectionType _type)



    {



        return connectionTypeStrings[_type];



    }







    /// <summary>
    /// Hides the label of each connection whose two ends sit in the same non-null group.
    /// Connections with no destination are skipped before their group is read.
    /// </summary>
    public void HideConnectionsWithinGroups()



    {



        foreach(MapConnection _conn in Lists.MapConnections)



        {



            if(_conn.destinationMapItem == null)
            {
                continue;
            }
            Dev.Log("GroupHide", "checking", _conn, "its group is", _conn.destinationMapItem.myGroup);



            if(_conn.destinationMapItem.myGroup != null && _conn.destinationMapItem.myGroup == _conn.sourceMapItem.myGroup)



            {



                Dev.Log("GroupHide", "they match, hiding");



                _conn.label.Hide();



            }



        }



    }



    







    /// <summary>
    /// Any type not listed, including None, is drawn grey.
    /// </summary>
    public Color ColorForConnectionType(ConnectionType _type)



    {



        if(_type == ConnectionType.CanSet){



            return canSetColour;



        }



        if(_type == ConnectionType.MustSet){



            return mustSetColour;



        }



        if(_type == ConnectionType.Confirmed){



            return presetColour;



        }



        if(_type == ConnectionType.Lowlighted){



            return lowLightColour;



        }



        return Color.grey;



    }



    



    /// <summary>
    /// Fits the view to every active item. The Select is lazy, so the RectTransforms are fetched
    /// when the zoom coroutine computes the bounding rect.
    /// </summary>
    public void ZoomAllTheWayOut()



    {



        IEnumerable<RectTransform> recs = Lists.ActiveMapItems.Select((_item) => _item.GetComponent<RectTransform>());



        Dev.Log("MapNoPrefab", recs);



        ZoomToRectTra(recs);



    }







    public void ZoomToFit(IEnumerable<MapItem> _items)



    {



        IEnumerable<RectTransform> recs = _items.Select((_item) => _item.GetComponent<RectTransform>());



        ZoomToRectTra(recs);



    }







    /// <summary>
    /// Lowlighted labels share the preset label colour. Any other type falls back to grey.
    /// </summary>
    public Color LabelColourForConnectionType(ConnectionType _type)



    {



        if(_type == ConnectionType.CanSet){



            return canSetLabelColour;



        }



        if(_type == ConnectionType.MustSet){



            return mustSetLabelColour;



        }



        if(_type == ConnectionType.Confirmed){



            return presetLabelColour;



        }



        if(_type == ConnectionType.Lowlighted){



            return presetLabelColour;



        }



        return Color.grey;



    }







    /// <summary>
    /// StopAllCoroutines ends every coroutine on this component, not only the zoom, before the new
    /// zoom starts.
    /// </summary>
    public void ZoomToRectTra(IEnumerable<RectTransform> _goalRect)



    {



        mapBehaviour.desiredZoom = -1;



        if(zoomRunning)



        {



            StopAllCoroutines();



        }



        StartCoroutine(ZoomPanRoutine(_goalRect));



    }







    /// <summary>
    /// Wraps a single rect in a one-element sequence so both overloads share the same path.
    /// </summary>
    public void ZoomToRectTra(RectTransform _goalRect)



    {



        ZoomToRectTra(Enumerable.Repeat(_goalRect, 1));



    }







    /// <summary>
    /// The log runs before the assignment, so it prints the values being replaced. Saves the
    /// current scale and position for ZoomOutToPreviousState.
    /// </summary>
    public void RememberZoomOutState()



    {



        Dev.Log("ZoomState", "rembembering levels", zoomedOutLevel, "at", zoomedOutCenter);



        zoomedOutLevel = mapTransform.localScale;



        zoomedOutCenter = mapTransform.position;



    }







    /// <summary>
    /// Returns false when nothing was remembered. Because the stored state is reset once the zoom
    /// starts, a second call returns false until RememberZoomOutState runs again. It also leaves
    /// the details view.
    /// </summary>
    public bool ZoomOutToPreviousState()



    {



        if(zoomedOutCenter != Dev.nullVector)



        {



            detailsView = false;



            Dev.Log("ZoomState", "Zooming out to prev level", zoomedOutLevel, "at", zoomedOutCenter);



            mapBehaviour.desiredZoom = -1;



            if(zoomRunning)



            {



                StopAllCoroutines();



            }



            StartCoroutine(ZoomPanRoutine(zoomedOutLevel, zoomedOutCenter));



            zoomedOutCenter = Dev.nullVector;



            zoomedOutLevel = Dev.nullVector;



            Dev.Log("ZoomState", "Reset levels to", zoomedOutLevel, "at", zoomedOutCenter);



            return true;



        }



        return false;



    }







    /// <summary>
    /// Scales so the rect plus 20% padding fits the screen on its tighter axis. Example: a 500x200
    /// rect on a 1000x800 screen becomes 600x240, the ratios are 800/240≈3.33 and 1000/600≈1.67, so
    /// the scale is multiplied by 1.67. The factor is relative, so it compounds with the current
    /// scale.
    /// </summary>
    void SetZoomForRect(Rect _rect)



    {



        float _padding = 1.2f;



        float _desiredHeight = _rect.height * _padding;



        float _desiredWidth = _rect.width * _padding;



        float _multiplier = Mathf.Min(Screen.height / _desiredHeight, Screen.width / _desiredWidth);



        mapTransform.localScale *= _multiplier;



    }







    /// <summary>
    /// Moves the map so the given point lands at screen centre. Example: on 1920x1080 the centre is
    /// (960,540), so a point at (800,500) shifts the map by (160,40).
    /// </summary>
    void SetCenter(Vector2 _center)



    {



        Vector3 _offset = new Vector3(Screen.width / 2f, Screen.height / 2f, 0) - new Vector3(_center.x, _center.y, 0);



        mapTransform.position += _offset;



    }



    /// <summary>
    /// Finds the goal by actually applying SetZoomForRect and SetCenter to mapTransform and reading
    /// the result back. The loop then animates from the saved start. WorldRect is taken again after
    /// scaling, so the centre uses the scaled positions. All of this happens before the first
    /// yield, so no frame is drawn at the goal before the animation.
    /// </summary>
    IEnumerator ZoomPanRoutine(IEnumerable<RectTransform> _goalRect)



    {



        zoomRunning = true;



        Vector3 _initialZoom = mapTransform.localScale;



        Vector3 _initialPos = mapTransform.position;



        SetZoomForRect(_goalRect.WorldRect());



        SetCenter(_goalRect.WorldRect().center);



        Vector3 _goalZoom = mapTransform.localScale;



        Vector3 _goalPos = mapTransform.position;







        if(_goalZoom != _initialZoom || _goalPos != _initialPos)



        {



            // The timer advances by scaled deltaTime, and a zoomTime of zero skips the loop. The
            // assignments after the loop snap to the exact goal, because t never reaches 1 inside
            // it.
            for(float _timer = 0; _timer < zoomTime; _timer += Time.deltaTime)



            {



                float t = zoomCurve.Evaluate(_timer / zoomTime);



                mapTransform.localScale = Vector3.Lerp(_initialZoom, _goalZoom, t);



                mapTransform.position = Vector3.Lerp(_initialPos, _goalPos, t);







                yield return null;



            }



        }







        mapTransform.localScale = _goalZoom;



        mapTransform.position = _goalPos;







        // zoomRunning stays true through this wait, so ZoomInProgress covers the settle time too.
        yield return new WaitForSeconds(postZoomDelay);



        zoomRunning = false;



    }







    /// <summary>
    /// Same animation as the rect version, but toward a scale and position given directly, as
    /// ZoomOutToPreviousState uses.
    /// </summary>
    IEnumerator ZoomPanRoutine(Vector3 _goalZoom, Vector3 _goalPos)



    {



        zoomRunning = true;



        Vector3 _initialZoom = mapTransform.localScale;



        Vector3 _initialPos = mapTransform.position;







        if(_goalZoom != _initialZoom || _goalPos != _initialPos)



        {



            for(float _timer = 0; _timer < zoomTime; _timer += Time.deltaTime)



            {



                float t = zoomCurve.Evaluate(_timer / zoomTime);



                mapTransform.localScale = Vector3.Lerp(_initialZoom, _goalZoom, t);



                mapTransform.position = Vector3.Lerp(_initialPos, _goalPos, t);







                yield return null;



            }



        }







        mapTransform.localScale = _goalZoom;



        mapTransform.position = _goalPos;







        yield return new WaitForSeconds(postZoomDelay);



        zoomRunning = false;



    }







    IEnumerator ZoomRoutine(float newScale)



    {



        zoomRunning = true;



        Vector3 _initialZoom = mapTransform.localScale;



        Vector3 _initialPos = mapTransform.position;



        Vector3 _goalZoom = mapTransform.localScale;



        Vector3 _goalPos = mapTransform.position;







        if(_goalZoom != _initialZoom || _goalPos != _initialPos)



        {



            for(float _timer = 0; _timer < zoomTime; _timer += Time.deltaTime)



            {



                float t = zoomCurve.Evaluate(_timer / zoomTime);



                mapTransform.localScale = Vector3.Lerp(_initialZoom, _goalZoom, t);



                mapTransform.position = Vector3.Lerp(_initialPos, _goalPos, t);







                yield return null;



            }



        }







        mapTransform.localScale = _goalZoom;



        mapTransform.position = _goalPos;







        yield return new WaitForSeconds(postZoomDelay);



        zoomRunning = false;



    }







    public void OnSaveMapProgressClick()



    {



    }







    /// <summary>
    /// Tries "Map State 0.txt" up to "Map State 999.txt" and saves to the first name that does not
    /// exist. If all 1000 exist, nothing is written.
    /// </summary>
    public void SaveMapAsNewFile()



    {



        for(int i = 0; i < 1000; i++)



        {



            string _attempt = mapStatesPath + "Map State " + i + ".txt";



            if(!File.Exists(_attempt))



            {



                Managers.Save.SaveMapData(_attempt);



                return;



            }



        }



    }



    /// <summary>
    /// Walks each active item's own connections. Any MustSet connection with no destination, or
    /// with a destination whose name differs from correctDestinationName, fails the check. Other
    /// types are ignored, and with no active items it returns true.
    /// </summary>
    public bool AllConnectionsMade()



    {



        foreach(MapItem _item in Lists.ActiveMapItems)



        {



            foreach(MapConnection _connection in _item.currentConnections)



            {



                if(_connection.myType == ConnectionType.MustSet)



                {



                    if(_connection.destinationMapItem == null)



                    {



                        return false;



                    }



                    if(_connection.destinationMapItem.itemName != _connection.correctDestinationName)



                    {



                        return false;



                    }



                }



            }



        }



        return true;



    }







    



    /// <summary>
    /// Items whose belongsInGroup differs from the empty string must be in a group whose itemName
    /// equals it. Items with no requirement always pass.
    /// </summary>
    public bool AllGroupableItemsGrouped()



    {



        Dev.Log("Ungrouped", "starting group check");



        foreach(MapItem _item in Lists.ActiveMapItems)



        {



            if(_item.belongsInGroup != "")



            {



                Dev.Log("Ungrouped", _item.itemName, "must be in group");



                if(_item.myGroup == null)



                {



                    Dev.Log("Ungrouped", "And it's not, check failed");



                    return false;



                }



                if(_item.myGroup.itemName != _item.belongsInGroup)



                {



                    return false;



                }



                Dev.Log("Ungrouped", _item.itemName, "is in group", _item.myGroup.itemName);



            }



        }



        return true;



    }







    /// <summary>
    /// Fails on the first hideable label that should still be visible.
    /// </summary>
    public bool AllHideablesHidden()



    {



        foreach(MapItem _item in Lists.ActiveMapItems)



        {



            foreach(MapConnection _connection in _item.currentConnections)



            {



                if(_connection.label.hideable && _connection.label.ConnectionShouldBeVisible())



                {



                    return false;



                }



            }



        }



        return true;



    }







    public bool NoActiveDialogs(){



        return framesTilDialogsConsideredGone < 1;



    }







    /// <summary>
    /// Returns false when nothing is active. It walks Lists.AllMapItems, so an inactive item whose
    /// delay has not elapsed also fails the check. Each active item must be read and must not be in
    /// its details view. _anyChecked makes the result false if no active item was found during the
    /// walk.
    /// </summary>
    public bool AllDetailsRead()



    {



        Dev.Log("AllRead", "check start");



        if(Lists.ActiveMapItems.Count == 0)



        {



            Dev.Log("AllRead", "false because none active");



            return false;



        }



        bool _anyChecked = false;



        foreach(MapItem _item in Lists.AllMapItems)



        {



            if(!_item.DelayElapsed())



            {



                Dev.Log("AllRead", "false because delay not elapsed:", _item.itemName);



                return false;



            }



            if(_item.gameObject.activeInHierarchy)



            {



                Dev.Log("AllRead", "checking active item", _item.itemName, _item.detailsRead);







                _anyChecked = true;



                if(!_item.detailsRead)



                {



                    Dev.Log("AllRead", "false because this one not read:", _item.itemName);



                    return false;



                }



                if(_item.detailsView)



                {



                    Dev.Log("AllRead", "false because this one in details view:", _item.itemName);



                    return false;



                }



            }



        }



        Dev.Log("AllRead", "hit no falses,_anychecked:", _anyChecked);



        return _anyChecked;



    }









    /// <summary>
    /// SetAsFirstSibling makes each group render before, and so beneath, the other children. Groups
    /// visited later end up earlier in the order.
    /// </summary>
    public void PutGroupsBeneathConnections()



    {



        foreach(MapItem _item in Lists.ActiveMapItems)



        {



            if(_item.isGroup)



            {



                _item.transform.SetAsFirstSibling();



            }



        }



    }







    /// <summary>
    /// Linear search of allMapItems. The first item with the exact name is returned, and null if
    /// none matches.
    /// </summary>
    public MapItem FindMapItemByName(string _name)



    {



        foreach(MapItem _item in allMapItems)



        {



            Dev.Log("MapNames", "Checking item with name", _item.itemName);



            if(_item.itemName == _name)



            {



                Dev.Log("MapNames", "matches", _name);



                return _item;



            }



            Dev.Log("MapNames", "does not match", _name);



        }



        return null;



    }







    /// <summary>
    /// The result follows the order of allMapItems, not of _names. A name repeated in _names does
    /// not add its item twice.
    /// </summary>
    public List<MapItem> FindMapItemsByName(params string[] _names)



    {



        List<MapItem> _found = new List<MapItem>();



        foreach(MapItem _item in allMapItems)



        {



            if(_names.Contains(_item.itemName))



            {



                _found.Add(_item);



            }



        }



        return _found;



    }







    /// <summary>
    /// The search text is upper-cased, so it matches only labels whose GetLabelText returns
    /// upper-case text. The first match over all items' connections wins.
    /// </summary>
    public MapConnection FindConnection(string _labelName)



    {



        _labelName = _labelName.ToUpper();



        foreach(MapItem _item in allMapItems)



        {



            foreach(MapConnection _conn in _item.currentConnections)



            {



                if(_conn.GetLabelText() == _labelName)



                {



                    return _conn;



                }



            }



        }



        return null;



    }







    /// <summary>
    /// Matches on correctDestinationName, the intended target, not on where the connection
    /// currently points.
    /// </summary>
    public MapConnection FindConnection(MapItem fromItem, MapItem toItem)



    {



        if(fromItem == null || toItem == null)



        {



            Dev.Log("ChangeConnection", "a parameter was null");



            return null;



        }



        foreach(MapConnection _conn in fromItem.currentConnections)



        {



            if(_conn.correctDestinationName == toItem.itemName)



            {



                return _conn;



            }



        }



        Dev.Log("ChangeConnection", "both items valid but connection not found");



        return null;



    }







    /// <summary>
    /// Retargets a connection by names. The correct name is updated before reconnecting, so the new
    /// link counts as correct, and the old link is disconnected before ConnectTo.
    /// </summary>
    public void ChangeConnectionTarget(string fromName, string oldToName, string newToName)



    {



        MapItem _from = FindMapItemByName(fromName);



        MapItem _to = FindMapItemByName(oldToName);



        MapItem _newTo = FindMapItemByName(newToName);



        Dev.Log("ChangeConnection", _from, _to, _newTo);



        MapConnection _connection = FindConnection(_from, _to);







        _connection.correctDestinationName = _newTo.itemName;



        _connection.label.Disconnect();



        _connection.ConnectTo(_newTo);



    }







    /// <summary>
    /// Plain items are tried first and groups only as a fallback, so an item in range wins over a
    /// nearer group.
    /// </summary>
    public MapItem ClosestMapItemInDragDropRange(){



        MapItem _closestMapItem = ClosestMapItemOrGroup(false);







        if(_closestMapItem == null)



        {



            _closestMapItem = ClosestMapItemOrGroup(true);



        }



        return _closestMapItem;



    }







    /// <summary>
    /// Distance from each candidate's pin to the cursor is divided by the map scale so the
    /// threshold is in unscaled map units. Example: at scale 2, a world distance of 100 counts as
    /// 50. Hovering over an item that is not the selected object counts as distance 0. If the best
    /// distance exceeds the threshold, or no candidate exists, it returns null.
    /// </summary>
    public MapItem ClosestMapItemOrGroup(bool lookForGroups)



    {



        float _bestDistance = -1;







        MapItem _closestMapItem = null;



        Dev.Log("DragRange", "dragReleaseConnectionDistanceWorld", dragReleaseConnectionDistanceWorld);







        foreach(MapItem _item in Lists.ActiveMapItems)



        {



            if(_item.isGroup == lookForGroups)



            {



                float _dist = Vector3.Distance(_item.pin.transform.position, Managers.Input.CursorPosition) / mapTransform.localScale.x;



                bool _isSelectedObject;



                if(_item.MouseIsOverMe(out _isSelectedObject) && !_isSelectedObject)



                {



                    _dist = 0;



                }







                if(_dist < _bestDistance || _closestMapItem == null)



                {



                    _closestMapItem = _item;



                    _bestDistance = _dist;



                }



            }



        }







        if(_bestDistance > dragReleaseConnectionDistanceWorld)



        {



            _closestMapItem = null;



        }







        Dev.Log("DragRange", "_bestDistance", _bestDistance);



        return _closestMapItem;



    }







    /// <summary>
    /// Among the items the mouse is over, it picks the one whose transform centre is nearest the
    /// cursor. groupsOnly restricts the candidates to groups.
    /// </summary>
    public MapItem MapItemUnderCursor(bool groupsOnly = false)



    {



        float _bestDist = -1;



        MapItem _underCursor = null;







        foreach(MapItem _item in Lists.ActiveMapItems)



        {



            if(!groupsOnly || _item.isGroup)



            {



                bool _isSelectedObject;



                if(_item.MouseIsOverMe(out _isSelectedObject))



                {



                    float _dist = Vector3.Distance(_item.transform.position, Managers.Input.CursorPosition);



        



        



                    if(_bestDist == -1 || _dist < _bestDist)



                    {



                        _bestDist = _dist;



                        _underCursor = _item;



                    }



                }



            }



        }



        return _underCursor;



    }







    /// <summary>
    /// Inverse of GetWorldPositionFromMapPosition. Example: map at (100,0) with scale 2 turns world
    /// (300,0) into map (100,0), and back gives 100 + 100·2 = 300.
    /// </summary>
    public Vector3 GetMapPositionFromWorldPosition(Vector3 _worldPos)



    {



        return (_worldPos - mapTransform.position) / mapTransform.localScale.x;



    }







    public Vector3 GetWorldPositionFromMapPosition(Vector3 _mapPos)



    {



        return mapTransform.position + _mapPos * mapTransform.localScale.x;



    }







    /// <summary>
    /// For a normal map it completes the stage without loading the next one, saves map and stage
    /// data, and unlocks and refreshes the meta menu. A credits stage only shows the done button,
    /// and FinishCreditsStage does the saving later.
    /// </summary>
    public void StageDone()



    {



        if(!stageScript.credits)



        {



            Managers.Stage.CompleteStageOfTypeWithoutLoadingNext(StageType.Map);



            Managers.Save.SaveMapData();



            Managers.Save.SaveStageData();



            Managers.MetaMenu.mapLock = false;



            Managers.MetaMenu.UpdateButtonCounts();



        }



        else



        {



            doneButton.SetActive(true);



        }



    }







    /// <summary>
    /// Removes the unset connections of single-choice items first, so the saved credits map holds
    /// only the choices actually made, before completing the stage and saving.
    /// </summary>
    public void FinishCreditsStage()



    {



        foreach(MapItem _mapItem in allMapItems)



        {



            if(_mapItem.canOnlyHaveOneOutgoingConnection)



            {



                _mapItem.DeleteAllUnsetConnections();



            }



        }



        //save map



        Managers.Stage.CompleteStageOfType(StageType.MapCredits);



        Managers.Save.SaveMapData(SaveManager.creditsMapFile);



        Managers.Save.SaveStageData();



    }



}
