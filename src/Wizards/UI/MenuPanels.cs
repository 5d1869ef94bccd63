/*
 * Keeps a stack of menu modes over a default root and tells each panel the current mode, which is
 * the stack top, or the default when the stack is empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace Wizards.UI
{
	public class MenuPanels
	{
		private List<AbstractMenuPanel> panels;
		private Stack<MenuMode> modeStack;
		public MenuMode defaultMenuMode;

		public MenuMode menuMode { get { return (modeStack.Count > 0) ? modeStack.Peek() : defaultMenuMode; } }
		public AbstractMenuPanel ActivePanel {
			get
			{
				// The first match in list order wins, so panel order matters when several accept a
				// mode.
				return panels.FirstOrDefault(_panel => _panel.ShouldBeActive(menuMode));
			}
		}


		public MenuPanels(IEnumerable<AbstractMenuPanel> _allPanels)
		{
			modeStack = new Stack<MenuMode>();
			defaultMenuMode = MenuMode.main;
			panels = new List<AbstractMenuPanel>(_allPanels);
		}


		public void Update()
		{
			foreach (var panel in panels)
			{
				panel.UpdatePanel(menuMode);
			}
		}


		public void ClearModes()
		{
			modeStack.Clear();
		}


		public void PushMenuMode(MenuMode _mode)
		{
			// Pushing the root mode empties the stack instead, returning to root.
			if (_mode == defaultMenuMode) // Equal to root -- clear the stack and return
			{
				modeStack.Clear();
				return;
			}
			modeStack.Push(_mode);
		}


		public void ParentClosed()
		{
			foreach (var panel in panels)
			{
				panel.MainMenuClosed();
			}
		}


		public bool SubMenuBack()
		{
			// Close is signalled before popping, while ActivePanel still resolves to the closing
			// panel; false means already at root.
			this.OnClosePanel();
			if (modeStack.Count > 0) // Remove the last submenu if there is one
			{
				modeStack.Pop();
				return true;
			}
			return false;
		}

		public void OnClosePanel()
		{
			if (ActivePanel is CloseActionPanel actionPanel)
			{
				actionPanel.OnPanelClosed();
			}
		}
	}
}
