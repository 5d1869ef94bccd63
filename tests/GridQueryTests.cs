using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The grid and geometry queries of Dev that abilities and AI rest on: line of fire, cover, blasts,
// floors, each over a small level of unit tiles built from colliders on the game's layers.
public class GridQueryTests
{
    static GridPosition P(int x, int z) => new GridPosition(x, z);

    static GameObject Box(string layer, Vector3 center, Vector3 size, bool trigger = false)
    {
        GameObject go = new GameObject(layer);
        go.layer = LayerMask.NameToLayer(layer);
        go.transform.position = center;
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = trigger;
        return go;
    }

    // A fresh scene with a 6×6 floor of unit tiles (top at y=0) on the Ground layer, less the gaps.
    static void Level(params (int x, int z)[] gaps)
    {
        Host.Reset();
        for (int x = 0; x < 6; x++)
            for (int z = 0; z < 6; z++)
                if (System.Array.IndexOf(gaps, (x, z)) < 0)
                    Box("Ground", new Vector3(x, -0.1f, z), new Vector3(1f, 0.2f, 1f));
    }

    // A thin, three-unit-high barrier along the tile edge from (x0,z0) to (x1,z1).
    static GameObject Barrier(string layer, float x0, float z0, float x1, float z1)
    {
        return Box(layer, new Vector3((x0 + x1) / 2f, 1.5f, (z0 + z1) / 2f),
            new Vector3(Mathf.Max(Mathf.Abs(x1 - x0), 0.1f), 3f, Mathf.Max(Mathf.Abs(z1 - z0), 0.1f)));
    }

    static GameObject LowCover(int x, int z) => Box("Low Cover", new Vector3(x, 0.4f, z), new Vector3(1f, 0.8f, 1f));

    [Fact]
    public void WallsDoorsAndShieldsEachStopTheShotsOfTheirOwnQueries()
    {
        Level();
        Barrier("Walls", 2.5f, 1.5f, 2.5f, 2.5f);   // between (2,2) and (3,2)
        Barrier("Doors", 2.5f, 3.5f, 2.5f, 4.5f);   // between (2,4) and (3,4)
        Barrier("Shield", 2.5f, -0.5f, 2.5f, 0.5f); // between (2,0) and (3,0)
        LowCover(3, 5);

        Assert.True(Dev.NoWallsDoorsOrShieldsBetween(P(0, 1), P(5, 1)));

        Assert.False(Dev.NoWallsBetween(P(0, 2), P(5, 2)));
        Assert.False(Dev.NoWallsDoorsOrShieldsBetween(P(0, 2), P(5, 2)));

        Assert.True(Dev.NoWallsBetween(P(0, 4), P(5, 4)));
        Assert.False(Dev.NoWallsOrDoorsBetween(P(0, 4), P(5, 4)));

        Assert.True(Dev.NoWallsOrDoorsBetween(P(0, 0), P(5, 0)));
        Assert.False(Dev.NoWallsDoorsOrShieldsBetween(P(0, 0), P(5, 0)));

        // Sight passes over low cover; a shot at bullet height flies over it, one at low-cover height does not.
        Assert.True(Dev.NoWallsDoorsOrShieldsBetween(P(0, 5), P(5, 5)));
        Assert.True(Dev.NothingBetween(P(0, 5).AsVector3(), P(5, 5).AsVector3(), Layers.ShotBlockLayer));
        Assert.False(Dev.NothingBetween(P(0, 5).AsVector3(), P(5, 5).AsVector3(), Layers.ShotBlockLayer, Dev.lowCoverOffset));

        // Melee reaches a neighbour, diagonals too, but not through a door, nor two tiles away.
        Assert.True(Dev.CanMeleeFromAndTo(P(1, 1), P(2, 2)));
        Assert.False(Dev.CanMeleeFromAndTo(P(2, 4), P(3, 4)));
        Assert.False(Dev.CanMeleeFromAndTo(P(0, 1), P(2, 1)));
    }

    [Fact]
    public void LowCoverBesideAPositionShieldsItOnlyFromShootersOnItsSide()
    {
        Level();
        // Cover that is part of a level tile stands for the tile; other cover for its own object.
        GameObject tile = new GameObject("Tile", typeof(Wizards.LevelBuilding.PlaceholderTile));
        LowCover(3, 2).transform.SetParent(tile.transform, true);
        GameObject cover = LowCover(3, 4);
        cover.transform.SetParent(new GameObject("Room").transform, true);
        Barrier("Walls", 2.5f, 3.5f, 2.5f, 4.5f); // a wall between (2,4) and its cover

        Assert.True(Dev.PositionIsInCoverFrom(P(2, 2), P(5, 2)));
        Assert.True(Dev.PositionIsInCoverFrom(P(2, 2), P(4, 0)));   // flanking but still beyond the cover's side
        Assert.False(Dev.PositionIsInCoverFrom(P(2, 2), P(0, 2)));  // behind it
        Assert.False(Dev.PositionIsInCoverFrom(P(2, 2), P(2, 5)));  // square to the side
        Assert.False(Dev.PositionIsInCoverFrom(P(2, 4), P(5, 4)));  // cover it cannot reach past the wall

        Assert.Same(tile, Dev.CoverObjectAt(P(3, 2)));
        Assert.Same(cover, Dev.CoverObjectAt(P(3, 4)));
        Assert.Null(Dev.CoverObjectAt(P(2, 2)));
    }

    [Fact]
    public void ABlastReachesTilesInRangeThatNoWallOrDoorScreens()
    {
        Level();
        Barrier("Walls", 1.5f, -0.5f, 1.5f, 1.8f);
        Barrier("Doors", 1.5f, 1.8f, 1.5f, 5.5f);

        var reached = new List<(GridPosition, int)>();
        Dev.ForEachTileInExplosionIndexed(P(2, 2), 1, (tile, index) => reached.Add((tile, index)));
        // Indices run row by row over the whole 3×3 square; the x=1 row (0..2) is behind the wall and the door.
        Assert.Equal(new[] { (P(2, 1), 3), (P(2, 2), 4), (P(2, 3), 5), (P(3, 1), 6), (P(3, 2), 7), (P(3, 3), 8) }, reached);

        var plain = new List<GridPosition>();
        Dev.ForEachTileInExplosion(P(2, 2), 1, plain.Add);
        Assert.Equal(6, plain.Count);

        Assert.False(Dev.TileIsInExplosion(P(2, 2), P(5, 2), 2));
        Assert.True(Dev.TileIsInExplosion(P(2, 2), P(4, 0), 2));   // range is counted on the larger axis
    }

    [Fact]
    public void FloorsHolesCorridorsZonesAndWhatStandsOnATile()
    {
        Level((4, 4), (2, 2));
        Box("Hole In Floor", new Vector3(1f, 0f, 1f), new Vector3(1f, 0.1f, 1f), true);
        GameObject dark = Box("Dark Ground", new Vector3(2f, -0.1f, 2f), new Vector3(1f, 0.2f, 1f));
        Box("Green Zone", new Vector3(3f, 0.5f, 3f), new Vector3(1f, 1f, 1f), true);
        LowCover(4, 1);

        Assert.True(Dev.PositionIsOnGround(P(0, 0)));
        Assert.False(Dev.PositionIsOnGround(P(4, 4)));
        Assert.False(Dev.PositionIsOnGround(P(1, 1)));
        Assert.False(Dev.PositionIsOnGround(new Vector3(0f, 2f, 0f)));  // too far above the floor
        Assert.True(Dev.PositionIsOnGround(P(2, 2)));

        Assert.True(Dev.PositionIsCorridorFloor(P(2, 2)));
        Assert.False(Dev.PositionIsCorridorFloor(P(0, 0)));
        Assert.Same(dark, Dev.GroundObjectAt(P(2, 2).AsVector3()));

        Assert.True(Dev.PositionIsGreenZone(P(3, 3)));
        Assert.False(Dev.PositionIsGreenZone(P(0, 0)));

        Assert.True(Dev.PositionIsWalkableGround(P(0, 0)));
        Assert.False(Dev.PositionIsWalkableGround(P(4, 1)));
        Assert.True(Dev.PositionIsClearGround(P(0, 0)));
        Assert.False(Dev.PositionIsClearGround(P(4, 1)));
    }
}
