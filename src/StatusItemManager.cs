/*
 * Builds a lookup from save names to StatusData assets on Awake and serves statuses by name, also
 * creating runtime copies of Condition assets.
 */
using System.Collections.Generic;
using UnityEngine;
using Wizards.People;

public class StatusItemManager : MonoBehaviour
{
    public StatusItem prefab;
    public StatusDataListSO statusDataList;

    private HashSet<string> conditionNames;
    private Dictionary<string, StatusData> statusDataMap;

    private void Awake()
    {
        statusDataMap = new Dictionary<string, StatusData>();
        conditionNames = new HashSet<string>();

        // Assets with a blank save name are skipped, and for a duplicate save name the first asset
        // wins; each case logs an error.
        foreach (var d in statusDataList.assets)
        {
            if (string.IsNullOrWhiteSpace(d.SaveName))
            {
                Dev.LogError("StatusItem", "StatusData SaveName not defined:", d.name);
                continue;
            }

            if (statusDataMap.ContainsKey(d.SaveName))
            {
                Dev.LogError("StatusItem", "Duplicate StatusData SaveName:", d.SaveName, "from", d.name, "and", statusDataMap[d.SaveName].name);
                continue;
            }
            statusDataMap.Add(d.SaveName, d);

            // Only Condition assets are recorded here, which lets GetConditionMaster reject the
            // names of other status types.
            if (d is Condition)
                conditionNames.Add(d.SaveName);
        }
    }

    public StatusData this[string _index] => GetStatusData(_index);
    public StatusData GetStatusData(string _name)
    {
        if (statusDataMap.ContainsKey(_name))
            return statusDataMap[_name];

        Dev.LogError("StatusItem", "No StatusData with name:", _name);
        // An unknown name logs an error and returns null, so callers of the indexer and this
        // method must handle null.
        return null;
    }

    public Condition GetConditionMaster(string _name)
    {
        if (conditionNames.Contains(_name) && statusDataMap.ContainsKey(_name))
            return statusDataMap[_name] as Condition;

        Dev.LogError("StatusItem", "No Condition with name:", _name);
        return null;
    }

    public Condition CreateCondition(string _name)
    {
        var master = GetConditionMaster(_name);
        if (master != null)
            return Instantiate(master);
        else
            return null;
    }

}
