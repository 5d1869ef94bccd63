/*
 * Abstract ScriptableObject list of assets that are looked up by a save name computed by
 * subclasses. The name map is built lazily from the assets list and rebuilt whenever it is null or
 * its count differs from the list's count. Assets with empty or duplicate names are left out of
 * the map, so either case makes the counts differ and forces a rebuild on every access.
 * AutoRefresh replaces the list with whatever FindAllAssets returns when that set differs from the
 * mapped assets.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class AssetListSO<T> : ScriptableObject, Dev.IAutoRefresh where T : Object
{
    public List<T> assets;
    private Dictionary<string, T> _assetMap;

    public abstract string GetAssetName(T _asset);
    public abstract IEnumerable<T> FindAllAssets();

    protected abstract T defaultValue { get; }

    protected Dictionary<string, T> assetMap
    {
        get
        {
            // The count check catches assets added to or removed from the list after the map was
            // built.
            if (_assetMap == null || _assetMap.Count != assets.Count)
            {
                CreateAssetMap();
            }
            return _assetMap;
        }
    }

    public void ClearAssetMap()
    {
        _assetMap = null;
    }

    void OnEnable()
    {
        ClearAssetMap();
    }

    void CreateAssetMap()
    {
        _assetMap = new Dictionary<string, T>();
        
        foreach (var asset in assets)
        {
            string name = GetAssetName(asset);
            if (string.IsNullOrEmpty(name))
            {
                Dev.LogWarning("AssetList", "Found asset:", asset.name, "with no save name, skipping");
                continue;
            }
            else if (_assetMap.ContainsKey(name))
            {
                Dev.LogError("AssetList", "Duplicate name", name, "in AssetListSO:", this.name);
            }
            else
            {
                _assetMap.Add(name, asset);
            }
        }
    }

    public T this[string _name]
    {
        get
        {
            // A missing name logs a warning and returns the subclass's defaultValue instead of
            // throwing.
            if (assetMap.ContainsKey(_name))
            {
                return assetMap[_name];
            }
            else
            {
                Dev.LogWarning("No asset with name", _name, "found in:", this.name);
                return defaultValue;
            }
        }
    }

    public bool ContainsName(string _name)
    {
        return assetMap.ContainsKey(_name);
    }

    public IEnumerable<string> GetAllNames()
    {
        return assetMap.Keys;
    }

    public IEnumerable<T> GetAllItems()
    {
        return assetMap.Values;
    }

    public bool AutoRefresh()
    {
        var allAssets = FindAllAssets();
        // The comparison uses the mapped values, so a skipped or duplicate asset also counts as a
        // difference.
        if (!new HashSet<T>(assetMap.Values).SetEquals(allAssets))
        {
            assets = allAssets.Where(_asset => (!string.IsNullOrEmpty(GetAssetName(_asset)))).ToList();

            ClearAssetMap();
            return true;
        }
        return false;
    }
}
