/*
 * A developer-mode button that rewinds conversation history, labelled "Paused" while the
 * conversation is paused.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DialogueRewindButton : Button
{
    /// <summary>
    /// Re-runs Awake's setup, then deactivates the object outside developer mode, so Update never
    /// runs there.
    /// </summary>
    protected void Start()
    {
        Awake();
        if(Managers.Debug.DeveloperMode() == false)
        {
            gameObject.SetActive(false);
        }
    }

    protected override void Update()
    {
        base.Update();
        if (Managers.Conversation.paused) { myText.text = "Paused"; } 
        else { myText.text = "REWIND"; }
    }

protected override void OnClicked()
    {
        base.OnClicked();
        Managers.Conversation.RewindHistory();
    }

    /// <summary>
    /// Visible only in dialogue mode, without the fade and UI checks of the base visibility rule.
    /// </summary>
    protected override bool ShouldBeVisible()
    {
        return Mode.Dialogue();
    }
}
