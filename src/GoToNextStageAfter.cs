using UnityEngine;
using Wizards.SaveSystem;

public class GoToNextStageAfter: MonoBehaviour
{
    public float seconds;
    
    void Update()
    {
        seconds -= Time.deltaTime;
        // CompleteStage is called once when the time runs out, then this component disables
        // itself.
        if (seconds <= 0) {
            enabled = false;
            Managers.Stage.CompleteStage();
        }
    }
}
