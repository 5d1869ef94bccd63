/*
 * Drives a staged map puzzle. Each MapStageScript subclass hands itself to Managers.Map on Start.
 * Every call to Progress bumps a shared stage counter and resets the objective to MakeConnections.
 * The subclass then branches on the new stage to reveal map items, zoom, and add the connections
 * the player must make. Update polls the map for the non-connection objectives and calls Progress
 * when one is met, and the branch past the last stage calls Finish, which reports StageDone.
 * MapScriptFactory attaches a stage script by class name, and the remaining classes are map
 * buttons plus a string image stretched between two pins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// Button that, after the base click handling, writes map progress for the current stage through
/// the save manager.
/// </summary>
public class MapSaveProgressButton : MapButton
{
    protected override void OnClicked()
    {
        base.OnClicked();

        // I'm just going to save the progress when they click done.
        Managers.Save.SaveMapProgressForStage();
    }
}
/// <summary>
/// Holds one lazily built ClassNameComponentFactory shared by both members, so the first use of
/// either Names or AddMapStageScript creates it and later calls reuse the same instance.
/// </summary>
public static class MapScriptFactory
{
    static ClassNameComponentFactory<MapStageScript> factory;

    /// <summary>
    /// Uses the null-coalescing assignment idiom, so reading Names alone is enough to build the
    /// factory.
    /// </summary>
    public static IEnumerable<string> Names => (factory ?? (factory = new ClassNameComponentFactory<MapStageScript>())).Names;
    /// <summary>
    /// Adds the MapStageScript subclass chosen by _name to _object and returns whatever the
    /// factory's AddComponent returns; the null check mirrors the lazy setup in Names.
    /// </summary>
    public static MapStageScript AddMapStageScript(GameObject _object, string _name)
    {
        if (factory == null)
            factory = new ClassNameComponentFactory<MapStageScript>();

        return factory.AddComponent(_object, _name);
    }
}
/// <summary>
/// Script with three scripted stages; the fourth Progress call reaches the else branch and
/// finishes.
/// </summary>
public class MapStageKalan1 : MapStageScript
{
    public override void Progress()
    {
        base.Progress();

        // Each ActivateMapItemByName below uses delayReset += delay, so successive items are
        // queued at growing delays: 0.7, 1.4, 2.1 and 2.8 for the four items in stage 1, giving a
        // staggered reveal.
        float delay = .7f;
        float delayReset = 0;

        // stage has already been incremented by base.Progress, so the first call lands here with
        // stage 1.
        if (stage == 1)
        {
            ProgressMapItemToLevelByName("Necro", 1);

            // Dims existing connections so the new ones stand out; LowlightConnection logs an
            // error if a pair has no connection.
            LowlightConnection("Seer", "Druid");
            LowlightConnection("Witch", "Druid");
            LowlightConnection("Sickness", "Necro");
            LowlightConnection("EnemyTeam", "Kalan");

            Managers.Map.witchBubble.ShowCustomMessage("Let's start getting the Kalan situation on here.", textDelay:2);
            // Zooms out while the named items are briefly switched on, before they are queued for
            // activation below.
            ZoomToIncludeInactiveItems("Priest", "RebelHideout", "Chapel", "Medil");

            ActivateMapItemByName("RebelHideout", delayReset += delay);
            ActivateMapItemByName("Priest", delayReset += delay);
            ActivateMapItemByName("Chapel", delayReset += delay);
            ActivateMapItemByName("Medil", delayReset += delay);

            // MustSet connections are the ones the player has to drag; the last argument is the
            // hint text stored on the connection.
            CreateConnection("Priest", "RebelHideout", "Sheltered us at", ConnectionType.MustSet, "We'd be screwed if Dall hadn't taken us underground.");
            CreateConnection("Chapel", "Medil", "About to invade", ConnectionType.MustSet, "The First Chaplain said Chapel are going to declare war on Medil on Friday.");

        }
        else if (stage == 2)
        {
            Managers.Map.witchBubble.ShowCustomMessage("And how this recording fits in.");
            ZoomToIncludeInactiveItems("ClosedFist", "Recording", "ManaMines");

            ActivateMapItemByName("ClosedFist", delayReset += delay);
            ActivateMapItemByName("Recording", delayReset += delay);
            ActivateMapItemByName("CivilTongue", delayReset += delay);

            // Connections are created after the items are queued; CreateConnection activates
            // either end that is still inactive.
            CreateConnection("Recording", "Chapel", "Revealed motives of", ConnectionType.MustSet, "The recording completely contradicts why the Chapel say they're invading Medil.");
            CreateConnection("Recording", "ClosedFist", "Made at", ConnectionType.MustSet, "Getting a recording of a private meeting at the Chapel of the Closed Fist is no mean feat.");
            CreateConnection("OurTeam", "Recording", "Obtained", ConnectionType.MustSet, "We grabbed that recording pretty cleanly - I hope it buys us some favour with resistance command.");
            CreateConnection("Recording", "CivilTongue", "Must be broadcast at", ConnectionType.MustSet, "Dall says the Chapel of the Civil Tongue is the only place we can get the recording out to the Kalani public.");

        }
        else if (stage == 3)
        {
            Managers.Map.witchBubble.ShowCustomMessage("All of which adds up to...");
            ZoomToMapItems("Reactor", "ManaOre", "ManaMines", "Chapel");
            // A delay of 0 queues both items with no stagger, unlike the earlier stages.
            ActivateMapItemByName("ManaMines", 0);
            ActivateMapItemByName("ManaOre", 0);

            // Shown as Confirmed with no player action needed, while the two connections after it
            // are still MustSet.
            CreateAlreadyMadeConnection("ManaOre", "ManaMines", "From");
            CreateConnection("Chapel", "ManaOre", "Motive for invasion", ConnectionType.MustSet, "The First Chaplain said the Medil invasion is all about controlling their mana reserves.");
            CreateConnection("Reactor", "ManaOre", "Has military use for", ConnectionType.MustSet, "On the recording they said Reactor already has a way to use mana to make super soldiers.");
            
        }
        else
        {
            Finish();
        }
    }
}
/// <summary>
/// Two-stage script: stage 1 waits on a grouping objective instead of connections, and stage 2 adds
/// two more connections before the next Progress call finishes.
/// </summary>
public class MapStageKalan2 : MapStageScript
{
    public override void Progress()
    {
        base.Progress();

        if (stage == 1)
        {
            ProgressMapItemToLevelByName("Necro", 1);

            // Turns every Confirmed connection on active items to Lowlighted; the renames below
            // set their connections back to Confirmed, so those stand out.
            LowlightAllConnections();

            ZoomToMapItems("OurTeam", "EnemyTeam", "Druid", "Warlock", "Pyro", "Seer", "Witch", "Liv");
            // RenameConnection matches on the correct destination name that CreateConnection
            // stored, so this updates existing connections rather than adding new ones; if none
            // match, nothing changes.
            RenameConnection("Chapel", "Medil", "Can no longer invade", ConnectionType.Confirmed);
            RenameConnection("Recording", "Chapel", "Exposed motives of", ConnectionType.Confirmed);

            Managers.Map.witchBubble.ShowCustomMessage("Hey Rion, can we move you to our team? Don't answer that I'm doing it.");
            Managers.Map.SetMapObjective("Move Rion to our team");
            // Must come after base.Progress, which resets objective to MakeConnections; Update
            // then calls Progress once AllGroupableItemsGrouped reports true.
            objective = MapStageObjectives.GroupItems;
            // Records the wanted group name on the item's belongsInGroup field.
            MustBeGrouped("Druid", "OurTeam");
        }
        else if(stage == 2)
        {
            ZoomToMapItems("Sickness", "ManaOre", "Reactor", "Medil");
            Managers.Map.witchBubble.ShowCustomMessage("Now we get to click the last few pieces into place...");

            CreateConnection("Sickness", "ManaOre", "Caused by", ConnectionType.MustSet, "So Liv's not just sick, she's in mana withdrawal");
            CreateConnection("Reactor", "Medil", "Planning a coup", ConnectionType.MustSet, "Even for Reactor, seizing a whole country is absurd");
        }
        else
        {
            Finish();
        }
    }
}
/// <summary>
/// Three-branch script whose first stage is a grouping task and whose second adds new connections.
/// </summary>
public class MapStageLiboli1 : MapStageScript
{
    public override void Progress()
    {
        base.Progress();

        float delay = .7f;
        float delayReset = 0;

        if (stage == 1)
        {
            // Set straight after base.Progress so the MakeConnections reset does not override it;
            // Update starts polling AllGroupableItemsGrouped from the next frame.
            objective = MapStageObjectives.GroupItems;

            LowlightConnection("Seer", "Liv");
            LowlightConnection("Liv", "Rushwater");
            LowlightConnection("Mana", "Stonecliff");
            LowlightConnection("Necro", "Blacksite");

            ProgressMapItemByName("Necro");
            ActivateMapItemByName("Bar", delayReset += delay);

            ZoomToIncludeInactiveItems("Druid", "EnemyTeam");
            
            // Asks the map to change the target of the existing connection from Reactor, passing
            // EnemyTeam as the new target argument.
            Managers.Map.ChangeConnectionTarget("Reactor", "Liv", "EnemyTeam");
            
            Managers.Map.witchBubble.ShowCustomMessage("This is getting messy, I'm gonna group some of these together.", textDelay:1);
            Managers.Map.SetMapObjective("Group every character");
            ActivateMapItemByName("EnemyTeam", delayReset += delay);
            ActivateMapItemByName("OurTeam", delayReset += delay);
            ActivateMapItemByName("Druid", delayReset += delay);

            // Seven items receive a group name; the grouping objective set above waits until the
            // map reports all groupable items grouped.
            MustBeGrouped("Liv", "EnemyTeam");
            MustBeGrouped("Druid", "EnemyTeam");
            MustBeGrouped("Pyro", "EnemyTeam");
            MustBeGrouped("Warlock", "EnemyTeam");

            MustBeGrouped("Seer", "OurTeam");
            MustBeGrouped("Witch", "OurTeam");
            MustBeGrouped("Necro", "OurTeam");

        }
        else if (stage == 2)
        {
            Managers.Map.witchBubble.ShowCustomMessage("Alright, now we've got space for the new stuff.", 2, 10);
            // delayReset starts again at 0 on each Progress call, so this stage's first item is
            // queued at 0.7.
            ActivateMapItemByName("Sickness", delayReset += delay);
            ZoomToIncludeInactiveItems("Sickness", "Bar", "Kalan");

            CreateConnection("Seer", "Druid", "Poisoned by", ConnectionType.MustSet, "Banks says Rion's the one who poisoned us.");
            CreateConnection("Witch", "Druid", "Poisoned by", ConnectionType.MustSet, "Banks says Rion's the one who poisoned us.");
            CreateConnection("Liv", "Sickness", "Repeatedly suffered", ConnectionType.MustSet, "Sounds like Liv got sick over and over again.");
            CreateConnection("Sickness", "Necro", "“Cured” by", ConnectionType.MustSet, "Banks said she had to rez Liv each time she got sick.");
            CreateConnection("EnemyTeam", "Kalan", "Headed to", ConnectionType.MustSet, "Liv said their team is leaving for Kalan tonight.");
        }
        else
        {
            // Zooms fully out before reporting the stage done.
            Managers.Map.ZoomAllTheWayOut();
            Finish();
        }
    }
}
/// <summary>
/// Two stages that log each step under the MapProgress channel, finishing on the third call.
/// </summary>
public class MapStageMedil1 : MapStageScript
{
    public override void Progress()
    {
        // Logged before base.Progress, so this shows the stage being left.
        Dev.Log("MapProgress", "progressing from stage", stage);

        base.Progress();

        float delay = .7f;
        float delayReset = 0;

        if (stage == 1)
        {
            ProgressMapItemToLevelByName("Necro", 1);
            Dev.Log("MapProgress", "stage start", stage, "obj", objective);

            Managers.Map.witchBubble.ShowCustomMessage("Let's put the Villa on here.", textDelay:3);

            LowlightAllConnections();

            // Runs after LowlightAllConnections so this one connection returns to Confirmed;
            // HighlightConnection changes it only if it is currently Lowlighted.
            HighlightConnection("Reactor", "ManaOre");

            ZoomToMapItems("Reactor", "VillaMedil", "Militia");
            
            // Militia is still inactive at this point; CreateConnection, reached through
            // CreateAlreadyMadeConnection, activates both source and destination if they are
            // inactive.
            CreateAlreadyMadeConnection("Militia", "ManaOre", "Wants to eradicate");
            
            ActivateMapItemByName("Militia", delayReset += delay);
            ActivateMapItemByName("FortOsprey", delayReset += delay);
            ActivateMapItemByName("VillaMedil", delayReset += delay);

            CreateConnection("Reactor", "VillaMedil", "JUST Seized", ConnectionType.MustSet, "Reactor took the Villa to pave the way for capturing the mines.");
            CreateConnection("Militia", "VillaMedil", "Next Move", ConnectionType.MustSet, "We need to burn out the whole mine, and the reserve, or this is just gonna keep happening.");
        }
        else if (stage == 2)
        {
            Dev.Log("MapProgress", "stage start", stage, "obj", objective);

            Managers.Map.witchBubble.ShowCustomMessage("And why we need it.", textDelay:1);
            ZoomToMapItems("VillaMedil", "Militia", "MedilDefenses");

            // Passes delay itself rather than accumulating it, since only one item is queued in
            // this stage.
            ActivateMapItemByName("MedilDefenses", delay);

            CreateConnection("MedilDefenses", "VillaMedil", "Controlled From", ConnectionType.MustSet, "The Villa's the nerve center for all of Medil's defenses.");
            // ManaMines is not queued in this stage; CreateConnection activates it if it is
            // inactive.
            CreateConnection("MedilDefenses", "ManaMines", "Protects", ConnectionType.MustSet, "We won't get close to the mines without taking back control of Medil's defenses.");


        }
        else
        {
            Dev.Log("MapProgress", "stage start", stage, "obj", objective);

            Finish();
        }

    }
}
/// <summary>
/// Base for the stage scripts: stage starts at 0 and is advanced by Progress, and objective decides
/// which condition Update polls each frame.
/// </summary>
public abstract class MapStageScript : MonoBehaviour
{
    protected int stage = 0;
    public MapStageObjectives objective;
    /// <summary>
    /// Both flags return false here; MapStageTrailer and MapStageWitch1 override wipeDataOnStart to
    /// true.
    /// </summary>
    public virtual bool wipeDataOnStart => false;
    public virtual bool credits => false;

    /// <summary>
    /// Update polls GroupItems, HideConnections, ReadAllItems and DismissDialog; MakeConnections,
    /// CreditsChoice and None trigger nothing there.
    /// </summary>
    public enum MapStageObjectives
    {
        MakeConnections,
        HideConnections,
        GroupItems,
        CreditsChoice,
        ReadAllItems,
        DismissDialog,
        None
    }

    /// <summary>
    /// Registers this script with the map manager when the component starts.
    /// </summary>
    protected virtual void Start()
    {
        Managers.Map.LoadScript(this);
    }
    /// <summary>
    /// Subclasses call this first so that stage is incremented before they branch on it; the first
    /// call takes stage from 0 to 1.
    /// </summary>
    public virtual void Progress()
    {
        Dev.Log("MapProgress", "Progressing from stage", stage, "with objective", objective);

        // Skips the sound on the first call, when stage is still 0, so the noise marks a completed
        // stage rather than the start.
        if(stage > 0)
        {
            // play a progress noise
            Managers.Sound.PlaySound(Managers.Map.allConnectionsCompleteSound);
        }

        stage++;
        Managers.Map.ClearMapObjective();
        // Every stage begins expecting connections; a subclass that wants another objective must
        // assign it after calling base.Progress.
        objective = MapStageObjectives.MakeConnections;
    }

    //creates a connection, but doesn't require the user to make it
    protected void CreateAlreadyMadeConnection(string from, string to, string label)
    {
        // The current objective is saved, set to None for the duration of CreateConnection, then
        // restored, so the stage's objective is unchanged afterwards.
        var tempobj = objective;
        objective = MapStageObjectives.None;
        CreateConnection(from, to, label, ConnectionType.Confirmed);
        // Points the new connection at its destination through the map, the step that spares the
        // player from making the drag.
        Managers.Map.ChangeConnectionTarget(from, to, to);

        objective = tempobj;
    }
    /// <summary>
    /// Labels are upper-cased. If the source is missing, an error is logged and nothing is created.
    /// Otherwise both ends are activated if inactive, and the connection is built on the source
    /// item.
    /// </summary>
    protected void CreateConnection(string _sourceName, string _correctDestinationName, string _nameOfConnection, ConnectionType _type, string _hint)
    {
        _nameOfConnection = _nameOfConnection.ToUpper();

        MapItem source = Managers.Map.FindMapItemByName(_sourceName);
        if (source == null)
        {
            Dev.LogError("Couldn't find a mapitem by name of", _sourceName, "when creating connection");
            return;
        }
        Managers.Map.ActivateMapItemIfInactive(source);

        MapItem destination = Managers.Map.FindMapItemByName(_correctDestinationName);
        Managers.Map.ActivateMapItemIfInactive(destination);


        MapConnection connection = source.CreateConnectionWithLabel(_nameOfConnection);
        connection.SetType(_type);
        // correctDestinationName is the key RenameConnection later matches on, and hint is the
        // text kept with this connection.
        connection.correctDestinationName = _correctDestinationName;
        connection.hint = _hint;
        
        // The meta menu may be absent, so button counts are refreshed only when it exists.
        if(Managers.MetaMenu != null)
            Managers.MetaMenu.UpdateButtonCounts();
    }
    /// <summary>
    /// Changes the label, GameObject name and type of every connection on the source whose correct
    /// destination matches; with no match nothing happens, and a missing source logs an error.
    /// </summary>
    protected void RenameConnection(string _sourceName, string _correctDestinationName, string _nameOfConnection, ConnectionType _type)
    {
        // if you refer to the same destination again, it should update the existing connection
        _nameOfConnection = _nameOfConnection.ToUpper();

        MapItem source = Managers.Map.FindMapItemByName(_sourceName);
        if (source == null)
        {
            Dev.LogError("Couldn't find a mapitem by name of", _sourceName, "when creating connection");
            return;
        }

        MapItem destination = Managers.Map.FindMapItemByName(_correctDestinationName);

        foreach (var connection in source.currentConnections)
        {
            if(connection.correctDestinationName == _correctDestinationName)
            {
                connection.gameObject.name = _nameOfConnection;
                connection.label.SetLabel(_nameOfConnection);
                connection.SetType(_type);
            }
        }
    }
    /// <summary>
    /// Runs each frame. When the polled condition holds, Progress resets objective to
    /// MakeConnections, so the check fires once unless the next stage sets the same objective
    /// again.
    /// </summary>
    protected virtual void Update()
    {
        // use this to check for certain conditions, like all items grouped, all connections hidden, etc

        if(objective == MapStageObjectives.GroupItems)
        {
            if (Managers.Map.AllGroupableItemsGrouped())
            {
                Progress();
            }
        }
        else if(objective == MapStageObjectives.HideConnections)
        {
            if(Managers.Map.AllHideablesHidden())
            {
                Progress();
            }
        }
        else if(objective == MapStageObjectives.ReadAllItems)
        {
            if (Managers.Map.AllDetailsRead())
            {
                Progress();
            }
        }
        else if(objective == MapStageObjectives.DismissDialog)
        {
            if(Managers.Map.NoActiveDialogs())
            {
                Progress();
            }
        }

        // Developer-mode shortcut that jumps straight to StageDone without running the remaining
        // stages.
        if (Managers.Input.ControlDown("SkipLevel") && Managers.Debug.DeveloperMode())
            Managers.Map.StageDone();
    }

    /// <summary>
    /// Overload that passes an empty hint.
    /// </summary>
    protected void CreateConnection(string _sourceName, string _correctDestinationName, string _nameOfConnection, ConnectionType _type)
    {
        CreateConnection(_sourceName, _correctDestinationName, _nameOfConnection, _type, "");
    }
    protected void ActivateMapItemByName(string _name)
    {
        ActivateMapItemByName(_name, 0);
    }
    /// <summary>
    /// Queues the item on the map with the given delay rather than activating it here; an unknown
    /// name is logged, not thrown.
    /// </summary>
    protected void ActivateMapItemByName(string _name, float _delay)
    {
        var item = Managers.Map.FindMapItemByName(_name);
        if (item != null)  Managers.Map.AddPendingMapItem(item, _delay);
        else               Dev.LogError("Map item not found by name:", _name);
    }
    /// <summary>
    /// Adds one layer to the item; ProgressMapItemToLevelByName passes a level to AddNewLayer
    /// instead.
    /// </summary>
    protected void ProgressMapItemByName(string _name)
    {
        var item = Managers.Map.FindMapItemByName(_name);
        if (item != null) item.AddNewLayer();
        else              Dev.LogError("Map item not found by name:", _name);
    }
    protected void ProgressMapItemToLevelByName(string _name, int _level)
    {
        var item = Managers.Map.FindMapItemByName(_name);
        if (item != null) item.AddNewLayer(_level);
        else              Dev.LogError("Map item not found by name:", _name);
    }
    protected void MustBeGrouped(string _itemName, string _groupName)
    {
        var item = Managers.Map.FindMapItemByName(_itemName);
        if (item != null) item.belongsInGroup = _groupName;
        else              Dev.LogError("Map item not found by name:", _itemName);
    }
    /// <summary>
    /// Sets hideable on the connection's label; if no connection is found, the looked-up items are
    /// logged.
    /// </summary>
    protected void MakeConnectionHideable(string fromName, string toName)
    {
        var from = Managers.Map.FindMapItemByName(fromName);
        var to = Managers.Map.FindMapItemByName(toName);
        var connection = Managers.Map.FindConnection(from, to);

        if(connection != null)
        {
            connection.label.hideable = true;
        }
        else
        {
            Dev.LogError("connection not found between", from, to);
        }
    }
    /// <summary>
    /// Sets the connection between two named items to Lowlighted, whatever its current type.
    /// </summary>
    protected void LowlightConnection(string fromName, string toName)
    {
        var from = Managers.Map.FindMapItemByName(fromName);
        var to = Managers.Map.FindMapItemByName(toName);
        var connection = Managers.Map.FindConnection(from, to);

        if (connection != null)
        {
            connection.SetType(ConnectionType.Lowlighted);
        }
        else
        {
            Dev.LogError("connection not found between", from, to);
        }
    }
    protected void LowlightAllConnections()
    {
        // lowlight every confirmed connection on the active items

        foreach(var item in Lists.ActiveMapItems)
        {
            foreach(var con in item.currentConnections)
            {
                Dev.Log("Lowlighting", "checking", con, "type", con.myType);
                // MustSet and other types are left as they are; only Confirmed connections are
                // dimmed.
                if (con.myType == ConnectionType.Confirmed)
                {
                    Dev.Log("Lowlighting", "lowlilghting");
                    con.SetType(ConnectionType.Lowlighted);
                }
            }
        }
    }
    /// <summary>
    /// Reverses a lowlight; a missing connection, or one of another type, is left alone without
    /// logging.
    /// </summary>
    protected void HighlightConnection(string fromName, string toName)
    {
        var from = Managers.Map.FindMapItemByName(fromName);
        var to = Managers.Map.FindMapItemByName(toName);
        var connection = Managers.Map.FindConnection(from, to);
        if (connection != null && connection.myType == ConnectionType.Lowlighted)
        {
            Dev.Log("Lowlighting", "lowlilghting");
            connection.SetType(ConnectionType.Confirmed);
        }
    }
    /// <summary>
    /// Hidden items are switched on only for the ZoomToFit call so the fit includes them, then
    /// switched off again, leaving their activation to ActivateMapItemByName.
    /// </summary>
    protected void ZoomToMapItems(params string[] _names)
    {
        var items = Managers.Map.FindMapItemsByName(_names);

        //briefly activate the items
        List<MapItem> inactives = items.Where(_item => _item.gameObject.activeSelf == false).ToList();
        inactives.ForEach(_item => _item.gameObject.SetActive(true));

        //zoom
        Managers.Map.ZoomToFit(items);

        //turn the new ones off
        inactives.ForEach(_item => _item.gameObject.SetActive(false));
    }
    protected void ZoomToIncludeInactiveItems(params string[] _names)
    {
        // Only items that are already inactive are toggled, and the zoom itself is a full zoom out
        // that takes no item list.
        var items = Managers.Map.FindMapItemsByName(_names).Where(_item => _item.gameObject.activeSelf == false).ToList();

        //briefly activate the items
        items.ForEach(_item => _item.gameObject.SetActive(true));

        //zoom
        Managers.Map.ZoomAllTheWayOut();

        //turn the new ones off
        items.ForEach(_item => _item.gameObject.SetActive(false));
    }

    /// <summary>
    /// Shows the done message on the seer bubble, then tells the map the stage is done; subclasses
    /// may override.
    /// </summary>
    protected virtual void Finish()
    {
        Managers.Map.seerBubble.ShowDoneMessage("Hey, that all makes sense to me! No rush if you wanna re-arrange or go over the details, though.", 8);

        Managers.Map.StageDone();
    }
}
/// <summary>
/// Builds the whole sequence of items and connections in a single stage, then finishes on the next
/// Progress call.
/// </summary>
public class MapStageTrailer : MapStageScript
{
    public override bool wipeDataOnStart => true;
    public override void Progress()
    {
        base.Progress();

        float delay = .7f;
        float delayReset = 0;


        if (stage == 1)
        {
            // The stagger keeps growing across the stage: the first four items are queued at 0.7,
            // 1.4, 2.1 and 2.8, then Warlock at 3.5, Pyro at 4.2, and the last three at 4.9, 5.6
            // and 6.3.
            ZoomToIncludeInactiveItems("Witch", "Seer");
            ActivateMapItemByName("Witch", delayReset += delay);
            ActivateMapItemByName("Seer", delayReset += delay);
            CreateConnection("Witch", "Seer", "Old Friends", ConnectionType.MustSet, "So how does this work, you drag string between us to prove we're friends?");
            ZoomToIncludeInactiveItems("Rushwater", "Liv");
            ActivateMapItemByName("Rushwater", delayReset += delay);
            ActivateMapItemByName("Liv", delayReset += delay);
            CreateConnection("Seer", "Liv", "Served Under", ConnectionType.MustSet, "I was Kennedy's second for years, on some of her most infamous ops.");
            CreateConnection("Liv", "Rushwater", "Led strike on", ConnectionType.MustSet, "It was Kennedy's new team that hit your department.");

            ZoomToIncludeInactiveItems("Necro");
            // Necro and Reactor pass delay itself, so each is queued at 0.7 and the running total
            // stays at 2.8.
            ActivateMapItemByName("Necro", delay);
            CreateConnection("Liv", "Necro", "Abducted", ConnectionType.MustSet, "Banks is the one they broke out of jail. But why?");
            
            ZoomToIncludeInactiveItems("Reactor");
            ActivateMapItemByName("Reactor", delay);
            CreateConnection("Reactor", "Liv", "Employs", ConnectionType.MustSet, "Kennedy's working for Reactor, I'm sure of it.");


            ZoomToIncludeInactiveItems("Pyro", "Traffic Warlock");
            ActivateMapItemByName("Warlock", delayReset += delay);
            ActivateMapItemByName("Pyro", delayReset += delay);
            CreateConnection("Pyro", "Liv", "Takes orders from", ConnectionType.MustSet, "A Less Lethal Pyromancer, a Traffic Warlock - Liv's assembling a strange team.");
            CreateConnection("Warlock", "Liv", "Takes orders from", ConnectionType.MustSet, "A Less Lethal Pyromancer, a Traffic Warlock - Liv's assembling a strange team.");
            
            
            ZoomToIncludeInactiveItems("Mana", "Stonecliff", "Mas Place");
            ActivateMapItemByName("Stonecliff", delayReset += delay);
            ActivateMapItemByName("Mana", delayReset += delay);
            ActivateMapItemByName("Mas", delayReset += delay);

            CreateConnection("Pyro", "Mana", "Burned", ConnectionType.MustSet, "I guess if you want to burn a lot of mana, you hire a Pyromancer.");
            CreateConnection("Mana", "Stonecliff", "Stored at", ConnectionType.MustSet, "The mana they burned was at the Stonecliff Evidence Lockup.");

        }
        else
        {
            Finish();
        }


    }

    ManualTimer seerLineDelay = new ManualTimer(3);
}
/// <summary>
/// A timer moves this script from stage 1 to a hint in stage 2 without player input, then stages 3
/// and 4 add connections.
/// </summary>
public class MapStageWitch1 : MapStageScript
{
    public override bool wipeDataOnStart => true;

    public override void Progress()
    {
        base.Progress();

        float delay = .7f;
        float delayReset = 0;

        if (stage == 1)
        {
            ZoomToIncludeInactiveItems("Witch", "Seer");
            ActivateMapItemByName("Witch", delayReset += delay);
            ActivateMapItemByName("Seer", delayReset += delay);
            CreateConnection("Witch", "Seer", "Old Friends", ConnectionType.MustSet, "So how does this work, you drag string between us to prove we're friends?");
            // Starts the timer that Update watches; when it completes, Progress moves to stage 2.
            seerLineDelay.Start();
            Managers.Map.showDragTip = true;
        }
        else if(stage == 2)
        {
            // Stage 2 only asks the map to show a hint and adds no connections.
            Managers.Map.ShowHint();
        }
        else if(stage == 3)
        {
            ZoomToIncludeInactiveItems("Rushwater", "Liv");
            ActivateMapItemByName("Rushwater", delayReset += delay);
            ActivateMapItemByName("Liv", delayReset += delay);
            CreateConnection("Seer", "Liv", "Served Under", ConnectionType.MustSet, "I was Kennedy's second for years, on some of her most infamous ops.");
            CreateConnection("Liv", "Rushwater", "Led strike on", ConnectionType.MustSet, "It was Kennedy's new team that hit the Rushwater station.");

        }
        else if(stage == 4)
        {
            ZoomToIncludeInactiveItems("Necro", "Reactor");
            ActivateMapItemByName("Necro", delayReset += delay);
            ActivateMapItemByName("Reactor", delayReset += delay);
            CreateConnection("Liv", "Necro", "Abducted", ConnectionType.MustSet, "Banks is the one they broke out of jail. But why?");
            CreateConnection("Reactor", "Liv", "Employs", ConnectionType.MustSet, "Kennedy's working for Reactor, I'm sure of it.");
        }
        else
        {
            Finish();
        }
    }
    /// <summary>
    /// Runs the base objective polling, then advances once the timer has completed, stopping it
    /// before calling Progress.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        if (seerLineDelay.Complete)
        {
            seerLineDelay.Stop();
            Progress();
        }
    }

    ManualTimer seerLineDelay = new ManualTimer(2);
}
/// <summary>
/// Three stages, each opening with a message on the seer bubble, then finishes on the fourth call.
/// </summary>
public class MapStageWitch2 : MapStageScript
{
    public override void Progress()
    {
        base.Progress();

        float delay = .7f;
        float delayReset = 0;

        if (stage == 1)
        {
            Managers.Map.seerBubble.ShowCustomMessage("Alright, let's get Liv's team on here.", 2);
            ZoomToIncludeInactiveItems("Pyro", "Traffic Warlock");
            ActivateMapItemByName("Warlock", delayReset += delay);
            ActivateMapItemByName("Pyro", delayReset += delay);
            CreateConnection("Pyro", "Liv", "Takes orders from", ConnectionType.MustSet, "A Less Lethal Pyromancer, a Traffic Warlock - Liv's assembling a strange team.");
            CreateConnection("Warlock", "Liv", "Takes orders from", ConnectionType.MustSet, "A Less Lethal Pyromancer, a Traffic Warlock - Liv's assembling a strange team.");
        }
        else if(stage == 2)
        {
            Managers.Map.seerBubble.ShowCustomMessage("And the mana stockpile.", 2);
            ZoomToIncludeInactiveItems("Mana", "Stonecliff", "Mas Place");
            ActivateMapItemByName("Stonecliff", delayReset += delay);
            ActivateMapItemByName("Mana", delayReset += delay);
            ActivateMapItemByName("Mas", delayReset += delay);

            CreateConnection("Pyro", "Mana", "Burned", ConnectionType.MustSet, "I guess if you want to burn a lot of mana, you hire a Pyromancer.");
            CreateConnection("Mana", "Stonecliff", "Stored at", ConnectionType.MustSet, "The mana they burned was at the Stonecliff Evidence Lockup.");
        }
        else if(stage == 3)
        {
            Managers.Map.seerBubble.ShowCustomMessage("And here's the blacksite.", 1);
            // Uses ZoomToMapItems rather than ZoomToIncludeInactiveItems, so the view is fitted to
            // these two items.
            ZoomToMapItems("Necro", "Blacksite");
            ActivateMapItemByName("Blacksite", delayReset += delay);
            CreateConnection("Necro", "Blacksite", "Taken to", ConnectionType.MustSet, "Your spell said Banks was heading north, right? To their blacksite, I bet.");
        }
        else
        {
            Finish();
        }
    }
}

/// <summary>
/// Steps back to the previous zoom state; when ZoomOutToPreviousState returns false, it falls back
/// to zooming all the way out.
/// </summary>
public class MapZoomOutButton : MapButton
{
    protected override void OnClicked()
    {
        base.OnClicked();
        if(!Managers.Map.ZoomOutToPreviousState())
        {
            Managers.Map.ZoomAllTheWayOut();
        }
    }
}

/// <summary>
/// Each frame, writes map data to DevMapState.txt while the MenuClick control is down with the
/// cursor inside this rect.
/// </summary>
public class SaveMapButton : MonoBehaviour
{
    /// <summary>
    /// Cached in Awake; Update dereferences it, so the GameObject needs a RectTransform.
    /// </summary>
    RectTransform rectTra;
    void Awake()
    {
        rectTra = GetComponent<RectTransform>();
    }

    void Update()
    {
        if (rectTra.CenteredContains(Managers.Input.CursorPosition) && Managers.Input.ControlDown("MenuClick"))
        {
            Managers.Save.SaveMapData("DevMapState.txt");
        }
    }
}
/// <summary>
/// Draws a string image between a source rect and a destination rect, following the source item's
/// pin each frame.
/// </summary>
public class SimpleMapConnection : MonoBehaviour
{
    private Image stringImage;
    public Color factColour;
    public Color speculationColour;

    public RectTransform sourceTransform;
    public RectTransform destinationTransform;

    public MapItem sourceMapItem;
    public MapItem destinationMapItem;

    public float standardThickness;
    public float labelThickness;

    private MapConnectionLabel label;
    public GameObject labelPrefab;

    private RectTransform rectTra;


    public bool set = false;
    void Start()
    {
        rectTra = GetComponent<RectTransform>();
        stringImage = GetComponent<Image>();
    }
    /// <summary>
    /// Taken from the source item's x scale and multiplied into the string thickness; it stays 1
    /// when there is no source item.
    /// </summary>
    float minScale = 1;
    /// <summary>
    /// Reassigns sourceTransform from the item's pin every frame so the string follows it, and
    /// hides the image when either end is missing or inactive.
    /// </summary>
    void Update()
    {
        if (sourceMapItem != null)
        {
            sourceTransform = sourceMapItem.pin;
            minScale = sourceMapItem.transform.localScale.x;
        }

        if (IsStretched())
        {
            stringImage.enabled = true;
            StretchBetweenSourceAndDestination();
        }
        else
        {
            stringImage.enabled = false;
        }
    }

    /// <summary>
    /// Toggles between the two colours; any colour other than factColour becomes factColour.
    /// </summary>
    public void CycleType()
    {
        if (stringImage.color == factColour)
            stringImage.color = speculationColour;
        else
            stringImage.color = factColour;
    }
    /// <summary>
    /// Depends on both MapItem fields, not on the transforms that IsStretched checks.
    /// </summary>
    public bool IsConnected()
    {
        return sourceMapItem != null && destinationMapItem != null;
    }
    public bool IsStretched()
    {
        return sourceTransform != null && destinationTransform != null &&
               sourceTransform.gameObject.activeInHierarchy && destinationTransform.gameObject.activeInHierarchy;
    }
    /// <summary>
    /// Places the rect at the source, sets its width to the world distance divided by lossyScale.x
    /// to get local units, then rotates it toward the destination. Example: source (0,0),
    /// destination (3,4) and a lossy scale of 0.5 give a distance of 5, a width of 10 and an angle
    /// of about 53.13 degrees.
    /// </summary>
    private void StretchBetweenSourceAndDestination()
    {
        transform.position = sourceTransform.position;
        var distance = Vector3.Distance(sourceTransform.position, destinationTransform.position);
        rectTra.sizeDelta = new Vector2(distance / rectTra.lossyScale.x, minScale * standardThickness);

        // A zero-length string skips the rotation and keeps the previous one.
        if (Vector3.Distance(sourceTransform.position, destinationTransform.position) > Mathf.Epsilon)
        {
            float opposite = (destinationTransform.position.y - sourceTransform.position.y);
            float _adjacent = (destinationTransform.position.x - sourceTransform.position.x);

            var angle = Mathf.Atan2(opposite, _adjacent) * Mathf.Rad2Deg;
            Dev.Log("Angles", "opp", opposite, "_adjacent", _adjacent, "angle", angle);

            rectTra.rotation = Quaternion.Euler(0, 0, angle);
        }
    }
}
/// <summary>
/// Done button that fades out and completes the stage, guarded so the routine starts once.
/// </summary>
public class StageDoneButton : Button
{
    bool clicked = false;

    /// <summary>
    /// Uses activeColour while hovered and textColor otherwise.
    /// </summary>
    protected override void UpdateTextColour()
    {
        if (isHovering)
            myText.color = activeColour;
        else
            myText.color = textColor;
    }
    protected override void OnClicked()
    {
        base.OnClicked();

        // clicked is set inside the routine, but StartCoroutine runs it up to its first yield at
        // once, so the flag is true before this method returns and later clicks are ignored.
        if (!clicked)
        {
            StartCoroutine(StageCompleteRoutine());
        }

        IEnumerator StageCompleteRoutine()
        {
            clicked = true;
            // CompleteStage waits until the fade-out has finished.
            yield return Managers.Fade.FadeOut();
            Managers.Stage.CompleteStage();
        }
    }


    /// <summary>
    /// Visible whenever the GameObject is active in the hierarchy.
    /// </summary>
    protected override bool ShouldBeVisible()
    {
        return gameObject.activeInHierarchy;
    }
}
