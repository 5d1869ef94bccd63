/*
 * Refreshes every child control icon each frame; the children are collected once on Awake, so only
 * those active then are included.
 */
using UnityEngine;


namespace Wizards.UI
{
	public class MainMenuControlPanel : MonoBehaviour
	{
		private MainMenuDisplayControl[] controls;

		private void Awake()
		{
			controls = GetComponentsInChildren<MainMenuDisplayControl>();
		}


		private void Update()
		{
			foreach (var control in controls)
			{
				control.UpdateControlIcon();
			}
		}

		
	}
}
