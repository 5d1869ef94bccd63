using System.Collections.Generic;
using UnityEngine;
using Wizards.SaveSystem;

/// <summary>
/// Gives each enemy a look of its own: every slot (head, hair, outfit...) is a transform whose
/// children are alternatives, and one child per slot is shown. The choice is saved with the enemy.
/// </summary>
public class PersonAppearanceRandomiser : MonoBehaviour
{
    public List<Transform> slots = new List<Transform>();

    private int[] chosen;
    private int[] loaded;

    private void Awake()
    {
        chosen = new int[slots.Count];
        for (int i = 0; i < slots.Count; i++)
        {
            Show(i, Random.Range(0, slots[i].childCount));
        }
    }

    /// <summary>
    /// Back to the default look, the first alternative of every slot.
    /// </summary>
    public void Reset()
    {
        if (chosen == null)
        {
            chosen = new int[slots.Count];
        }
        for (int i = 0; i < slots.Count; i++)
        {
            Show(i, 0);
        }
    }

    public void SaveData(IDataBlockRecorder _writer)
    {
        for (int i = 0; i < chosen.Length; i++)
        {
            _writer.WriteData("appearance" + i, chosen[i]);
        }
    }

    /// <summary>
    /// Only reads the choice; ApplyLoadedData shows it once all data has loaded.
    /// </summary>
    public void LoadData(DataBlock _data)
    {
        loaded = new int[slots.Count];
        for (int i = 0; i < slots.Count; i++)
        {
            loaded[i] = _data.GetIntValueOrDefault("appearance" + i, -1);
        }
    }

    /// <summary>
    /// Slots missing from the save keep the look picked in Awake.
    /// </summary>
    public void ApplyLoadedData()
    {
        if (loaded == null)
        {
            return;
        }
        for (int i = 0; i < loaded.Length; i++)
        {
            if (loaded[i] >= 0 && loaded[i] < slots[i].childCount)
            {
                Show(i, loaded[i]);
            }
        }
        loaded = null;
    }

    private void Show(int _slot, int _choice)
    {
        chosen[_slot] = _choice;
        Transform slot = slots[_slot];
        for (int i = 0; i < slot.childCount; i++)
        {
            slot.GetChild(i).gameObject.SetActive(i == _choice);
        }
    }
}
