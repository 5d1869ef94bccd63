/*
 * Drives the vault scene's dialogue from a message and from per-frame checks. Stage 0 waits for
 * the warlockSeesJen message, which moves it to stage 1. Stage 1 queues the showdown exchange once
 * both named characters are alive, with two more lines if a third is alive too. Apart from the
 * stage, two one-second EggTimers trigger later lines, only while no unit is acting. One fires
 * after every vault glyph is used while both are alive. The other fires after the warlock dies
 * while the witch lives.
 */
using Wizards.Interactive;
using Wizards.Dialog.Speech;
using Wizards.People;

public class Vault2Speech : GameSpeechScript
{
    public override string displayName { get { return "Vault2Speech";  } }
    public override bool moveCameraToSpeaker { get { return true; } }
    /// <summary>
    /// The started checks below keep each timer from being started again once it has begun.
    /// </summary>
    EggTimer byeTimer = new EggTimer(1);
    EggTimer steveDownTimer = new EggTimer(1);
    public override void Update()
    {
        base.Update();
        if (stage == 1)
        {
            // If either one is dead, the stage stays at 1 and this is tried again every frame.
            if(CharacterIsAlive(CharacterNames.WitchCop) && CharacterIsAlive(CharacterNames.Warlock))
            {
                Managers.Speech.Say(CharacterNames.Warlock, "Welcome, Miss Kellen... to our final showdown.");
                Managers.Speech.Say(CharacterNames.WitchCop, "Oh for fuck's sake. ");
                Managers.Speech.Say(CharacterNames.WitchCop, "I don't have time for this, Steve.");
                Managers.Speech.Say(CharacterNames.Warlock, "Oh you have time... to die!");
                if (CharacterIsAlive(CharacterNames.RiotPriest))
                {
                    Managers.Speech.Say(CharacterNames.WitchCop, "Dall?");
                    Managers.Speech.Say(CharacterNames.RiotPriest, "On it.");
                }
                Progress();
            }
        }
        // All four conditions must hold in one frame; until they do, the timer stays unstarted.
        if (!byeTimer.started && !Managers.Turn.GetUnitIsActing() && CharacterIsAlive(CharacterNames.WitchCop)
            && CharacterIsAlive(CharacterNames.Warlock) && AllGlyphsPlaced())
            byeTimer.Start();

        if (byeTimer.ReadyToPing)
        {
            Dev.Log("SteveTimers", "<color=green>byeTimer elapsed!</color>");
            Managers.Speech.Say(CharacterNames.WitchCop, "Honestly Steve, I'm kinda past this.");
            Managers.Speech.Say(CharacterNames.Warlock, "I decide who gets past what! <i>I control the traffic!</i>");
            Managers.Speech.Say(CharacterNames.WitchCop, "OK. Bye though.");
            byeTimer.Ping();
        }

        // This needs the warlock dead and the witch alive, with no unit acting.
        if (!steveDownTimer.started && !Managers.Turn.GetUnitIsActing() && !CharacterIsAlive(CharacterNames.Warlock) && CharacterIsAlive(CharacterNames.WitchCop))
            steveDownTimer.Start();

        if (steveDownTimer.ReadyToPing)
        {
            Dev.Log("SteveTimers", "<color=green>steveDownTimer elapsed!</color>");
            Managers.Speech.Say(CharacterNames.WitchCop, "That man really needs to let this go.");
            steveDownTimer.Ping();
        }
        Dev.Log("SteveTimers", "byeTimer.Ticking", byeTimer.Ticking);
        Dev.Log("SteveTimers", "steveDownTimer.Ticking", steveDownTimer.Ticking);
        Dev.Log("SteveTimers", "AllGlyphsPlaced()", AllGlyphsPlaced());
        Dev.Log("SteveTimers", "CharacterIsAlive(CharacterNames.WitchCop)", CharacterIsAlive(CharacterNames.WitchCop));
        Dev.Log("SteveTimers", "CharacterIsAlive(CharacterNames.Warlock)", CharacterIsAlive(CharacterNames.Warlock));
    }

    public override void HandleMessage(Message message)
    {
        base.HandleMessage(message);
        // Only a matching message that arrives during stage 0 advances the stage; later copies are
        // ignored.
        if(message == GameSpeechManager.warlockSeesJen)
        {
            if (stage == 0)
                Progress();
        }
    }

    /// <summary>
    /// Returns true when no VaultBreachGlyph in the interactibles list is unused, including when
    /// the list holds none.
    /// </summary>
    bool AllGlyphsPlaced()
    {
        foreach(var i in Lists.Interactibles)
        {
            if(i is VaultBreachGlyph && !(i as VaultBreachGlyph).used)
                return false;
        }
        return true;
    }
}
