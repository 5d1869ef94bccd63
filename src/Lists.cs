/*
 * Static lists shared by the whole game and filled by the objects themselves. AddPerson and
 * RemovePerson keep People, Wizards and Enemies in step; the other helpers each touch a single
 * list. The computed properties and most queries build a new list on every call, so callers may
 * change their copy. LivingPeopleHostileToAllegiance is the exception and stays lazy. Being
 * static, the lists outlive any one scene and keep whatever was added and not removed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wizards.Interactive;
using Wizards.People;

/// <summary>
/// The registry of the level's objects. Each kind adds itself while enabled and removes itself when
/// disabled; the lists no object fills are worked out from the ones that are, or from the scene.
/// </summary>
public static class Lists
{
    /// <summary>
    /// Wizards and Enemies are subsets of People kept in step only by AddPerson and RemovePerson.
    /// Adding to People directly leaves them out.
    /// </summary>
    public static readonly List<Person> People = new List<Person>();
    public static readonly List<Wizard> Wizards = new List<Wizard>();
    public static readonly List<Enemy> Enemies = new List<Enemy>();
    public static readonly List<TargetableObject> Targets = new List<TargetableObject>();
    public static readonly List<ActiveObject> ActiveObjects = new List<ActiveObject>();

    public static readonly List<Door> Doors = new List<Door>();
    public static readonly List<SecurityDoor> SecurityDoors = new List<SecurityDoor>();
    public static readonly List<EnemyDoor> EnemyDoors = new List<EnemyDoor>();
    public static readonly List<Window> Windows = new List<Window>();
    /// <summary>
    /// A set, so adding an Interactible twice keeps one entry. In the lists a double add leaves two
    /// entries, and each Remove takes out only the first.
    /// </summary>
    public static readonly HashSet<Interactible> Interactibles = new HashSet<Interactible>();
    public static readonly List<ControlTerminal> ControlTerminals = new List<ControlTerminal>();
    public static readonly List<ServerObjective> ServerObjectives = new List<ServerObjective>();
    public static readonly List<Grenade> Grenades = new List<Grenade>();
    public static readonly List<ShieldDrone> ShieldDrones = new List<ShieldDrone>();
    public static readonly List<ShieldGenerator> ShieldGenerators = new List<ShieldGenerator>();
    public static readonly List<ThrowableCover> ThrowableCover = new List<ThrowableCover>();
    public static readonly List<MildfireTile> MildfireTiles = new List<MildfireTile>();
    public static readonly List<BurnableMana> BurnableMana = new List<BurnableMana>();
    public static readonly List<ScriptingMarker> Markers = new List<ScriptingMarker>();
    public static readonly List<StartingPosition> StartingPositions = new List<StartingPosition>();
    public static readonly List<Alarm> Alarms = new List<Alarm>();
    public static readonly List<TrainBombPlacement> BombPlacements = new List<TrainBombPlacement>();
    public static readonly List<AllegianceSwitcher> AllegianceSwitchers = new List<AllegianceSwitcher>();
    public static readonly List<GamepadAnchor> GamepadAnchors = new List<GamepadAnchor>();
    public static readonly List<MapItem> ActiveMapItems = new List<MapItem>();
    public static readonly List<MapItem> AllMapItems = new List<MapItem>();

    /// <summary>
    /// Wizards that are not illusions.
    /// </summary>
    public static List<Wizard> RealWizards => Wizards.Where(_wizard => !_wizard.illusion).ToList();

    /// <summary>
    /// Doors first, then security doors. Enemy doors are not included.
    /// </summary>
    public static List<IDoor> OpenableDoors => Doors.Cast<IDoor>().Concat(SecurityDoors).ToList();

    public static List<Gangway> Gangways => SecurityDoors.OfType<Gangway>().ToList();

    /// <summary>
    /// Connections register nowhere, so they are found in the scene.
    /// </summary>
    public static List<MapConnection> MapConnections => Object.FindObjectsOfType<MapConnection>().ToList();

    public static void AddPerson(Person _person)
    {
        People.Add(_person);
        if (_person is Wizard _wizard)
        {
            Wizards.Add(_wizard);
        }
        if (_person is Enemy _enemy)
        {
            Enemies.Add(_enemy);
        }
    }

    public static void RemovePerson(Person _person)
    {
        People.Remove(_person);
        if (_person is Wizard _wizard)
        {
            Wizards.Remove(_wizard);
        }
        if (_person is Enemy _enemy)
        {
            Enemies.Remove(_enemy);
        }
    }

    public static void AddTarget(TargetableObject _target) => Targets.Add(_target);
    public static void RemoveTarget(TargetableObject _target) => Targets.Remove(_target);
    public static void AddActiveObject(ActiveObject _object) => ActiveObjects.Add(_object);
    public static void RemoveActiveObject(ActiveObject _object) => ActiveObjects.Remove(_object);

    public static List<Person> LivingPeopleOfAllegiance(Allegiance _allegiance)
    {
        return People.Where(_person => _person.Alive() && _person.allegiance == _allegiance).ToList();
    }

    public static List<Person> DeadPeopleOfAllegiance(Allegiance _allegiance)
    {
        return People.Where(_person => !_person.Alive() && _person.allegiance == _allegiance).ToList();
    }

    /// <summary>
    /// Friendly means the same allegiance only.
    /// </summary>
    public static List<Person> LivingPeopleFriendlyToAllegiance(Allegiance _allegiance)
    {
        return LivingPeopleOfAllegiance(_allegiance);
    }

    /// <summary>
    /// Wizards and Enemies are hostile to each other; non-combatants to nobody.
    /// </summary>
    public static IEnumerable<Person> LivingPeopleHostileToAllegiance(Allegiance _allegiance)
    {
        // Lazy: People is read when the result is enumerated, and changing People during that
        // enumeration throws. A NonCombatant caller gets nothing back, and NonCombatant people are
        // never counted as hostile.
        return People.Where(_person => _person.Alive()
            && _person.allegiance != _allegiance
            && _person.allegiance != Allegiance.NonCombatant
            && _allegiance != Allegiance.NonCombatant);
    }

    public static Person GetPersonByInstanceID(int _instanceID)
    {
        return GetInstanceByID(People, _instanceID);
    }

    public static T GetInstanceByID<T>(IEnumerable<T> _list, int _instanceID) where T : SaveableGameplayObject
    {
        // Null entries are skipped. The first match wins, and no match gives null.
        return _list.FirstOrDefault(_item => _item != null && _item.InstanceID == _instanceID);
    }

    public static ScriptingMarker FindMarker(string _type)
    {
        return Markers.FirstOrDefault(_marker => _marker.type == _type);
    }

    public static bool AllEnemiesNeutralised()
    {
        // True when no enemies are registered, because All holds on an empty list. BombPlaced and
        // AlarmSounded give false on empty lists.
        return Enemies.All(_enemy => _enemy.DealtWith());
    }

    public static bool BombPlaced()
    {
        return BombPlacements.Any(_placement => _placement.placed);
    }

    public static bool AlarmSounded()
    {
        return Alarms.Any(_alarm => _alarm.sounded);
    }

    /// <summary>
    /// Puts the enemies in acting order (Enemy.CompareTo).
    /// </summary>
    public static void ReorderEnemies()
    {
        // Uses Enemy's own comparison. List.Sort is not stable, so enemies that compare equal may
        // swap places.
        Enemies.Sort();
    }
}
