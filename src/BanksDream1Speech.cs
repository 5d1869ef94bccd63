 
/*
 * Plays a dream-level monologue in three steps: an opening pair of lines at once, a line once the
 * character has used up its move ability, and a closing exchange once the current instruction is
 * completed. The end screen is skipped.
 */
using Wizards.Dialog.Speech;
using Wizards.People;
using Wizards.Interactive;
 
public class BanksDream1Speech : GameSpeechScript
{
    public override bool skipEndScreen{ get { return true; } }
    public override string displayName{ get { return "BanksDream1Speech"; } }
 
    public override void Update()
    {
        base.Update();
        // Stage 1 reads this character's moveAbility, so that stage expects the character to be in
        // play.
        Person banks = Managers.Characters.FindCharacterInGameplay(CharacterNames.NecroMedic);
 
        if(stage == 0)
        {
            Managers.Speech.StartWithDelay(1.0f);
            Managers.Speech.Say(CharacterNames.NecroMedic, "Huh.");
            Managers.Speech.Say(CharacterNames.NecroMedic, "Always wondered what was inside one of these.");
            Progress();
        }
        else if(stage == 1)
        {
            // UsesRemaining below 1 means the last move has been spent.
            if(banks.moveAbility.UsesRemaining < 1)
            {
                Managers.Speech.Say(CharacterNames.NecroMedic, "My corpse, apparently.");
                Progress();
            }
        }
        else if(stage == 2)
        {
            Dev.Log("NecroDream",  "current inst", Managers.Instructions.CurrentInstruction);
            Dev.Log("NecroDream",  "Managers.Instructions.CurrentInstruction.completed", Managers.Instructions.CurrentInstruction.completed);
 
            if(Managers.Instructions.CurrentInstruction.completed)
            {
                Managers.Speech.Say(CharacterNames.NecroMedic, "Hey.");
                Managers.Speech.Say(CharacterNames.OtherNecro, "Hey.");
                Progress();
            }
        }
    }
}
