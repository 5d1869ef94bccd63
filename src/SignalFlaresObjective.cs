/*
 * A level objective that is complete once enough signal flares have been extinguished, counted
 * from FlareExtinguished messages. The constructor subscribes and OnRemoved unsubscribes. Both the
 * target and the running count are saved.
 */
using UnityEngine;
using Wizards.LevelBuilding;
using Wizards.SaveSystem;

public class SignalFlaresObjective : LevelObjective
{
	private int flaresDestroyed;

	public int flaresToDestroy;

	public override string Name => $"Extinguish at least {flaresToDestroy} signal flares ({flaresDestroyed} done)";

	public override string Description => "Too late to shake this chopper, but let's not attract any more.";

	public SignalFlaresObjective() : base()
	{
		Managers.Message.StartListening("FlareExtinguished", IncrementFlaresDestroyed);
	}

	public override void OnRemoved()
	{
		Managers.Message.StopListening("FlareExtinguished", IncrementFlaresDestroyed);
	}

	private void IncrementFlaresDestroyed()
	{
		flaresDestroyed++;
	}

	public override bool LevelEditorUI()
	{
		GUILayout.BeginHorizontal();
		GUILayout.Label("flaresToDestroy");
		int _old = flaresToDestroy;
		try
		{
			// The field accepts up to 3 characters. A parsed value is clamped to 1–100, and empty
			// or non-numeric text sets the target to 1. The return value reports whether the
			// target changed.
			flaresToDestroy = int.Parse(GUILayout.TextField(flaresToDestroy.ToString(), 3));
            flaresToDestroy = Mathf.Clamp(flaresToDestroy, 1, 100);
		}
		catch (System.FormatException)
		{
			flaresToDestroy = 1;
		}
		GUILayout.EndHorizontal();
		return _old != flaresToDestroy;
	}

	public override bool IsObjectiveComplete()
	{
		return flaresDestroyed >= flaresToDestroy;
	}
	
	public override void SaveData(IDataBlockRecorder _writer)
	{
		base.SaveData(_writer);
		_writer.WriteData(SaveName + "flaresToDestroy", flaresToDestroy);
		_writer.WriteData(SaveName + "flaresDestroyed", flaresDestroyed);
	}

	public override void LoadData(DataBlock _data)
	{
		base.LoadData(_data);
		// A missing key keeps the current value instead of resetting it.
		flaresToDestroy = _data.GetIntValueOrDefault(SaveName + "flaresToDestroy", flaresToDestroy);
		flaresDestroyed = _data.GetIntValueOrDefault(SaveName + "flaresDestroyed", flaresDestroyed);
	}
}
