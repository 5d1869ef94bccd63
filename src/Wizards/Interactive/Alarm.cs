/*
 * Keeps itself in the shared Lists.Alarms registry while enabled. When used, it plays the alarm
 * sound and sets a flag that is saved and loaded under the key "sounded". On mouse-over it shows a
 * fixed info panel.
 */
using UnityEngine;
using Wizards.People;
using Wizards.SaveSystem;

namespace Wizards.Interactive
{
	public class Alarm : MonoBehaviour, ISaveableComponent, InfoPanelMouseOver, IEnemyUsable
	{
		public bool sounded;
		
		/// <summary>
		/// Half a unit in front of the object along its forward axis: at (0,0,0) facing +z this
		/// gives (0,0,0.5).
		/// </summary>
		public Vector3 LookAtPosition { get { return transform.position + transform.forward * 0.5f; } }
		
		private void OnEnable()
		{
			Lists.Alarms.Add(this);
		}
		
		private void OnDisable()
		{
			Lists.Alarms.Remove(this);
		}
		
		public void Use()
		{
			// Use never checks sounded, so each call plays the sound again.
			Managers.Sound.PlaySound(Managers.Sound.alarmSound, SoundType.Gameplay);
			sounded = true;
		}
		
		public void SaveData(IDataBlockRecorder _writer)
		{
			_writer.WriteData("sounded", sounded);
		}
		
		public void LoadData(DataBlock _data)
		{
			sounded = _data.GetBoolValueOrDefault("sounded");
		}
		
		public void FinishLoadingData()
		{
		}
		
		public void ShowInfoPanel()
		{
			Managers.UI.ShowInfoPanel("Alarm", "Officers sound the alarm when they reach this panel.");
		}
	}
}
