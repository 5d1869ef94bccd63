/// <summary>
/// Clicking completes the current stage through Managers.Stage after the base click handling.
/// </summary>
public class NextStageButton : Button {

    protected override void OnClicked() {
        base.OnClicked();
        Managers.Stage.CompleteStage();
    }
}
