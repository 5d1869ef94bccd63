/*
 * A callback for code to run when an action panel is closed.
 */
namespace Wizards.UI
{ 
    public interface CloseActionPanel
    {
        void OnPanelClosed();
    }
}
