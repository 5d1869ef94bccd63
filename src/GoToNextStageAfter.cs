using UnityEngine;
using Wizards.SaveSystem;

public class GoToNextStageAfter: MonoBehaviour
{
    public float seconds;
    
    void Update()
    {
        seconds -= Time.deltaTime;
        // CompleteStage is called again every frame while this object stays active after the time
        // runs out.
        if (seconds <= 0) {
            Managers.Stage.CompleteStage();
        }
    }
}
