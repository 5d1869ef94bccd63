/*
 * Swaps one scene object for another when its tag arrives. Start shows preChangeScene and hides
 * postChangeScene, and SwitchScenes reverses that. Either object may be left unassigned.
 * SwitchScenes is protected and virtual, so subclasses can call it on their own timing.
 */
using UnityEngine;

public class DialogSceneSwitcher : TagHandler
{
    public GameObject preChangeScene;
    public GameObject postChangeScene;

    protected override void Start()
    {
        base.Start();
        if(preChangeScene != null)
            preChangeScene.SetActive(true);
        if (postChangeScene != null)
            postChangeScene.SetActive(false);
    }

    protected override void TriggerChange()
    {
        SwitchScenes();
    }

    protected virtual void SwitchScenes()
    {
        if (preChangeScene != null)
            preChangeScene.SetActive(false);
        if (postChangeScene != null)
            postChangeScene.SetActive(true);
    }
}
