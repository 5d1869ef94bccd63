// The level prefabs SaveManager.saveablesList names: what the shipped .lvl files instantiate by name.
using System.Collections.Generic;
using UnityEngine;
using Wizards.LevelBuilding;
using Wizards.People;
using Wizards.SaveSystem;
using static Placeholders;

public static class ExampleLevelPrefabs
{
    public static List<PrefabSaveBehaviour> Build() => new List<PrefabSaveBehaviour>
    {
        Tile("Floor", TileType.Floor, "Ground", new Vector3(0, -0.05f, 0), new Vector3(1, 0.1f, 1)),
        Tile("Wall", TileType.Wall, "Walls", new Vector3(0, 1, 0), new Vector3(1, 2, 1)),
        Person<Wizard>("Wizard Seer", ExampleAssets.Seer, "Wizards"),
        Person<Wizard>("Wizard Witch", ExampleAssets.Witch, "Wizards"),
        Person<Enemy>("Enemy Cop", ExampleAssets.Cop, "Enemies"),
    };

    /// <summary>The people's animator: one idle state holding the FidgetBehaviour that PersonAnimator asks for.</summary>
    static RuntimeAnimatorController PersonAnimations => new RuntimeAnimatorController
    {
        name = "Person",
        states = { new RuntimeAnimatorController.State { name = "Idle", behaviours = { ExampleAssets.Asset<Wizards.Animation.FidgetBehaviour>("Fidget", f => f.clipWeights = new[] { 1f }) } } },
    };

    /// <summary>A tileset with one blank art tile for every tile type, named after the type.</summary>
    public static Tileset Tileset(string name) => ExampleAssets.Asset<Tileset>(name, set =>
    {
        set.tiles = new List<ArtTile>();
        foreach (TileType type in System.Enum.GetValues(typeof(TileType)))
        {
            var art = Root(name + " " + type).AddComponent<ArtTile>();
            art.prefabName = type.ToString();
            art.type = type;
            art.tags = new List<string>();
            set.tiles.Add(art);
        }
    });

    /// <summary>A tile with its collider on the physics layer the grid queries look for (floor "Ground", wall "Walls").</summary>
    public static PrefabSaveBehaviour Tile(string name, TileType type, string layer, Vector3 center, Vector3 size)
    {
        var go = Root(name);
        go.layer = LayerMask.NameToLayer(layer);
        var tile = go.AddComponent<PlaceholderTile>();
        tile.type = type;
        tile.prefabName = name;
        tile.isStatic = true;
        var box = go.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        Fill(tile, go.transform, go.transform, 1);
        return tile;
    }

    public static PrefabSaveBehaviour Person<T>(string name, ClassData classData, string layer) where T : Person
    {
        var go = Root(name);
        go.layer = LayerMask.NameToLayer(layer);
        var save = go.AddComponent<PrefabSaveBehaviour>();
        save.prefabName = name;
        go.AddComponent<AudioSource>();
        var box = go.AddComponent<BoxCollider>();
        box.center = new Vector3(0, 1, 0);
        box.size = new Vector3(0.8f, 2, 0.8f);
        var person = go.AddComponent<T>();
        person.classSO = classData;
        if (person is Enemy) person.allegiance = Allegiance.Enemies; // set on the prefab, as the inspector would
        else person.displayName = classData.personalName; // a wizard's name is the prefab's (an enemy's comes from its class)
        var art = Child(go.transform, "Art");
        person.myArtPrefab = art.AddComponent<PersonArtPrefab>();
        person.myArtPrefab.muzzle = Child(art.transform, "Muzzle");
        art.AddComponent<Animator>().runtimeAnimatorController = PersonAnimations;
        var laser = Child(art.transform, "LaserSight");
        laser.AddComponent<LineRenderer>();
        person.myArtPrefab.laserSight = laser.AddComponent<Wizards.Effects.LaserSightEffect>();
        foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>(true)) Fill(mb, mb.transform, go.transform, 1);
        return save;
    }

    static GameObject Root(string name)
    {
        var go = new GameObject(name);
        Host.MakePrefab(go);
        return go;
    }
}
