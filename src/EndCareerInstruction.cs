/*
 * A failure-mode instruction that, on receiving the commit-turn message, marks itself completed
 * and asks the turn manager to complete the level on the next frame.
 */
using Wizards.Instructions;

public class EndCareerInstruction: Instruction
{
    protected override string Text {
        get { return "End your career in disgrace"; }
    }

    public override bool failureMode {
        get { return true; }
    }

    public override void OnStart() {
        base.OnStart();
    }

    public override void Update() {
        base.Update();
    }

    public override void HandleMessage(Message _message) {
        base.HandleMessage(_message);
        if (_message == InstructionManager.commitTurnMessage) {
            completed = true;
            Managers.Turn.CompleteLevelNextFrame();
        }
    }
}
