/*
 * Sends the "DreamZanDefenestrated" message after the base window-fall handling runs.
 */
using Wizards.People;

public class BadZan : Wizard
{
    protected override void FellOutOfWindow()
    {
        base.FellOutOfWindow();

        Managers.Message.SendMessage("DreamZanDefenestrated");
    }
}
