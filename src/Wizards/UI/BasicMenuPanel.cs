namespace Wizards.UI
{
	/// <summary>
	/// Panels which are active/inactive only depending on a MenuMode variable
	/// </summary>
	public class BasicMenuPanel : AbstractMenuPanel
	{
		public MenuMode menuMode;

		/// <summary>
		/// Visible only for exactly one mode.
		/// </summary>
		public override bool ShouldBeActive(MenuMode _mode)
		{
			return _mode == menuMode;
		}
	}
}
