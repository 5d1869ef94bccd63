/*
 * Base for main-menu panels that switch themselves on or off as the menu mode changes. A subclass
 * decides visibility through ShouldBeActive. Its per-frame UpdatePanel hook runs only while the
 * panel is active. OnActivatePanel gathers every child MainMenuButton, including inactive ones, so
 * ContextMessage can report the one being hovered.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Wizards.UI
{
	public abstract class AbstractMenuPanel : MonoBehaviour
	{
		public bool mainMenuZoom = false;
		private bool everActivated = false;
		private List<MainMenuButton> buttons;

		public abstract bool ShouldBeActive(MenuMode _mode);

		public bool IsActive
		{
			get
			{
				return gameObject.activeInHierarchy;
			}
		}

		public virtual string ContextMessage
		{
			get
			{
				return buttons.FirstOrDefault(_button => _button.isHovering)?.ContextMessage;
			}
		}

		public void UpdatePanel(MenuMode _mode)
		{
			if (ShouldBeActive(_mode) && !IsActive)
			{
				gameObject.SetActive(true);
				OnActivatePanel();
			}
			else if (IsActive && !ShouldBeActive(_mode))
			{
				gameObject.SetActive(false);
			}

			// Second activation check: a panel already active in the hierarchy before its first
			// update skips the branch above, so it still gets OnActivatePanel once here. A panel
			// switched on above has already set everActivated, so it is not initialised twice.
			if (IsActive)
			{
				if (!everActivated)
				{
					OnActivatePanel();
				}
				UpdatePanel();
			}
		}

		protected virtual void UpdatePanel() { }

		public virtual void MainMenuClosed()
		{
			gameObject.SetActive(false);
		}

		public virtual void OnActivatePanel()
		{
			everActivated = true;

			buttons = new List<MainMenuButton>(GetComponentsInChildren<MainMenuButton>(true));
		}
	}
}
