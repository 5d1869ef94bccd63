using System.Collections.Generic;

/// <summary>
/// Tiles that the planned actions of this turn will hit. Enemy planning and safe path finding
/// avoid them. Secretly dangerous tiles count as dangerous too, but nothing is shown for them.
/// </summary>
public class HazardTileManager
{
	private HashSet<GridPosition> dangerousTiles = new HashSet<GridPosition>();
	private HashSet<GridPosition> secretlyDangerousTiles = new HashSet<GridPosition>();

	public void SetTileAsDangerous(GridPosition _tile)
	{
		dangerousTiles.Add(_tile);
	}

	public void SetTileAsSecretlyDangerous(GridPosition _tile)
	{
		secretlyDangerousTiles.Add(_tile);
	}

	public bool TileIsDangerous(GridPosition _tile)
	{
		return dangerousTiles.Contains(_tile) || secretlyDangerousTiles.Contains(_tile);
	}

	public void ClearDangerousTiles()
	{
		dangerousTiles.Clear();
		secretlyDangerousTiles.Clear();
	}
}
