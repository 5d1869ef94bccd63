/*
 * Reactive one-off remarks, each class a TriggeredCasualSpeechScript tied to one named game
 * message. The constructor subscribes a handler with Managers.Message and OnRemoveListeners
 * unsubscribes the same message and handler pair, so the two must change together. Handlers either
 * are TriggerSpeech itself or filter the event payload, keep any person they will need and then
 * call TriggerSpeech. PlaySpeech later fills the given CasualSpeechState with an optional start
 * delay and queued lines, which that state plays back on its own Update.
 */
using UnityEngine;
using Wizards.SaveSystem;
using Wizards.People;
using Wizards.Controls;

namespace Wizards.Dialog.Speech {
    // casual speech doesn't have exciting tricks like letting you focus the camera on people you're saying things about
    // but it is meant to be more passive and unobtrusive, short and catchy, sometimes reactions to things instead of setups
    public class BossZanReactionSpeech : TriggeredCasualSpeechScript {

        /// <summary>
        /// Set by BossZanShot just before TriggerSpeech and read by PlaySpeech to choose who
        /// reacts; it stays null until a qualifying victim arrives.
        /// </summary>
        private Person wizardVictim;

        public override string displayName { get { return "BossZanReactionSpeech"; } }
        public override string saveName { get { return "BossZanReactionSpeech"; } }

        public BossZanReactionSpeech() {
            Dev.Log("CasualSpeechDebug", "warlock starts listening");
            Managers.Message.StartListening<TargetableObject>("BossZanReactionFire", BossZanShot);
            Dev.Log("ZanBossReact", "StartListening for BossZanReactionFire");
        }

        public override void OnRemoveListeners() {
            Managers.Message.StopListening<TargetableObject>("BossZanReactionFire", BossZanShot);
        }

        /// <summary>
        /// Only a Wizard whose illusion flag is false counts; a null or non-Wizard payload leaves
        /// the stored victim unchanged and triggers nothing. There is no stage check here, so each
        /// qualifying hit calls TriggerSpeech again.
        /// </summary>
        public void BossZanShot (TargetableObject _victim) {
            Dev.Log("ZanBossReact", "BossZanShot", _victim);
            Wizard wiz = _victim as Wizard;
            if (wiz != null && !wiz.illusion) {
                Dev.Log("ZanBossReact", "is wizard", _victim);
                wizardVictim = (_victim as Person);
                TriggerSpeech();
            }

            Dev.Log("ZanBossReact", "stage is now", stage);

        }

        /// <summary>
        /// The exchange depends on the victim and on the other character being present and alive: a
        /// hit WitchCop with a living NavySeer gives one reply, a hit NavySeer with a living
        /// WitchCop gives the other. Any other mix queues no lines and only sets the one-second
        /// delay.
        /// </summary>
        public override void PlaySpeech(CasualSpeechState _state) {
            _state.SetSpeechDelay(1f);
            bool zanOnTeam = Managers.Characters.NavySeer != null && Managers.Characters.NavySeer.Alive();
            bool jenOnTeam = Managers.Characters.WitchCop != null && Managers.Characters.WitchCop.Alive();

            Dev.Log("ZanBossReact", "PlaySpeech", wizardVictim.classSO.character, "zanAlive", zanOnTeam, "jenAlive", jenOnTeam);
            if (wizardVictim.classSO.character == CharacterNames.WitchCop && zanOnTeam) {
                Dev.Log("ZanBossReact", "zanspeak");
                _state.Say(Managers.Characters.NavySeer, "Holy shit, that's a bit much!", 2f, true);
                _state.Say(CharacterNames.DreamZan, "Live life to the max!", 1f, true);
            } else if (wizardVictim.classSO.character == CharacterNames.NavySeer && jenOnTeam) {
                Dev.Log("ZanBossReact", "jenspeak");
                _state.Say(Managers.Characters.WitchCop, "Could you not?!", 1f, true);
                _state.Say(CharacterNames.DreamZan, "Live life to the max!", 1f, true);

            }
        }
    }

    public class DeathsDoorWarlockSpeech : TriggeredCasualSpeechScript {

        private Person personDoored;

        public override string displayName { get { return "DeathsDoorWarlockSpeech"; } }
        public override string saveName { get { return "DeathsDoorWarlockSpeech"; } }

        public DeathsDoorWarlockSpeech() {
            Dev.Log("CasualSpeechDebug", "warlock starts listening");
            Managers.Message.StartListening<Person>("PersonDeathsDoored", OnPersonDoored);
        }

        public override void OnRemoveListeners() {
            Managers.Message.StopListening<Person>("PersonDeathsDoored", OnPersonDoored);
        }

        public void OnPersonDoored(Person _person) {
            // Both checks must pass: the script is still at stage 0 and the doored person is the
            // Warlock. personDoored is stored before TriggerSpeech so PlaySpeech has a speaker.
            if (stage == 0 && _person.classSO.character == CharacterNames.Warlock) {
                personDoored = _person;
                TriggerSpeech();
            }
        }

        public override void PlaySpeech(CasualSpeechState _state) {

            _state.SetSpeechDelay(0.25f);

            // speakWhileDown is true so the line plays even if the Warlock's Alive() reports
            // false; otherwise the state would drop it and end the speech.
            _state.Say(personDoored, "Oh come <i>on!</i>", 1f, true);
        }
    }

    public class DreamZanDefenestratedSpeech : TriggeredCasualSpeechScript {

        public override string displayName { get { return "DreamZanDefenestratedSpeech"; } }
        public override string saveName { get { return "DreamZanDefenestratedSpeech"; } }

        /// <summary>
        /// TriggerSpeech is bound directly, so every DreamZanDefenestrated message triggers the
        /// speech with no payload or stage check.
        /// </summary>
        public DreamZanDefenestratedSpeech() {
            Managers.Message.StartListening("DreamZanDefenestrated", TriggerSpeech);
        }

        public override void OnRemoveListeners() {
            Managers.Message.StopListening("DreamZanDefenestrated", TriggerSpeech);
        }

        public override void PlaySpeech(CasualSpeechState _state) {

            _state.SetSpeechDelay(0.25f);
            
            // Looked up by name when queued; if DreamZan is not in gameplay the speaker is null
            // and the state ends the speech instead of showing the line.
            _state.Say(CharacterNames.DreamZan, "NO FEAAR!!", 2f, true);
        }
    }

    public class FirstDeathsDoorSpeech : TriggeredCasualSpeechScript {

        private Person personDoored;

        public override string displayName { get { return "First Enemy Deaths Doored"; } }
        public override string saveName { get { return "FirstDeathsDoor"; } }

        public FirstDeathsDoorSpeech() {
            Dev.Log("CasualSpeechDebug", "first dd starts listening");
            Managers.Message.StartListening<Person>("PersonDeathsDoored", OnPersonDoored);
        }

        public override void OnRemoveListeners() {
            Managers.Message.StopListening<Person>("PersonDeathsDoored", OnPersonDoored);
        }

        public void OnPersonDoored(Person _person) {
            Dev.Log("CasualSpeechDebug", "first dd onpersondoored");
            // This records the enemy and starts the speech.
            if (stage == 0) {
                // Only Enemies allegiance qualifies, and only while stage is 0, so doors on people
                // of any other allegiance never start it.
                if (_person.allegiance == Allegiance.Enemies) {
                    personDoored = _person;
                    TriggerSpeech();
                }
            }
        }

        public override void PlaySpeech(CasualSpeechState _state) {
            // The NecroMedic line uses the default speakWhileDown of false, so if the NecroMedic
            // is missing or not alive the state drops it and marks the speech complete.
            _state.Say(personDoored, "First deaths door!", 3f, true);
            _state.Say(CharacterNames.NecroMedic, "That probably hurt...", 3f);
        }
    }

    public class LivDuckPredictiveBolt : TriggeredCasualSpeechScript {

        public override string displayName { get { return "LivDuckPredictiveBolt"; } }
        public override string saveName { get { return "LivDuckPredictiveBolt"; } }

        public LivDuckPredictiveBolt() {
            Dev.Log("CasualSpeechDebug", "warlock starts listening");
            Managers.Message.StartListening("LivDuckedPredictiveBolt", LivDucked);
            Dev.Log("ZanBossReact", "StartListening for BossZanReactionFire");
        }

        public override void OnRemoveListeners() {
            Managers.Message.StopListening("LivDuckedPredictiveBolt", LivDucked);
        }

        private void LivDucked() {
            // start speech
            TriggerSpeech();
        }

        public override void PlaySpeech(CasualSpeechState _state) {
            // The slow motion starts as soon as PlaySpeech runs, before the 0.1 s delay and before
            // the line appears.
            Managers.Time.StandardActionSlowmo();
            _state.SetSpeechDelay(0.1f);
            // speakWhileDown is left false, so the speech ends without this line if Liv is not
            // found or not alive.
            _state.Say(CharacterNames.Liv, "Not falling for that one, Zan.", 2f);
        }
        // if liv ducks out of the way of a predicted bolt do this
        
    }

    public class PyroGhostTrafficSpeech : TriggeredCasualSpeechScript {

        public override string displayName { get { return "Less Lethal Pyromancer Ghost Traffic"; } }
        public override string saveName { get { return "PyroGhostTraffic"; } }

        public PyroGhostTrafficSpeech() {
            Managers.Message.StartListening<Person>("GhostCarHit", OnGhostCarHit);
        }

        public override void OnRemoveListeners() {
            Managers.Message.StopListening<Person>("GhostCarHit", OnGhostCarHit);
        }
        /// <summary>
        /// Neither line may be spoken while down: if the Pyromancer is not alive after the hit, the
        /// first line ends the speech and the Warlock's reply never plays.
        /// </summary>
        public override void PlaySpeech(CasualSpeechState _state) {
            _state.Say(CharacterNames.Pyromancer, "What the hell, Steve?", 2.5f);
            _state.Say(CharacterNames.Warlock, "Always look both ways, Bori.", 2.5f);
        }

        /// <summary>
        /// Hits on anyone but the Pyromancer are ignored; with no stage check, each Pyromancer hit
        /// triggers again.
        /// </summary>
        public void OnGhostCarHit (Person _person) {
            if (_person.classSO.character == CharacterNames.Pyromancer) {
                TriggerSpeech();
            }
        }
    }

    public class UnsupportiveFireSpeech : TriggeredCasualSpeechScript {

        public override string displayName { get { return "UnsupportiveFireSpeech"; } }
        public override string saveName { get { return "UnsupportiveFireSpeech"; } }

        public UnsupportiveFireSpeech() {
            // The message has no payload, so TriggerSpeech is bound directly and every
            // BadZanShootsZan message triggers it.
            Managers.Message.StartListening("BadZanShootsZan", TriggerSpeech);
        }

        public override void OnRemoveListeners() {
            Managers.Message.StopListening("BadZanShootsZan", TriggerSpeech);
        }

        public override void PlaySpeech(CasualSpeechState _state) {
            _state.SetSpeechDelay(1f);
            // NavySeer is taken straight from Managers.Characters, while DreamZan on the next line
            // is found in gameplay when queued; both may speak while down.
            _state.Say(Managers.Characters.NavySeer, "What the fuck, man!", 2f, true);
            _state.Say(CharacterNames.DreamZan, "You need some toughening up! No pain no gain!", 2f, true);
        }
    }

    public class UnsupportiveRevengeSpeech : TriggeredCasualSpeechScript {

        public override string displayName { get { return "UnsupportiveRevengeSpeech"; } }
        public override string saveName { get { return "UnsupportiveRevengeSpeech"; } }

        public UnsupportiveRevengeSpeech() {
            // Same shape as UnsupportiveFireSpeech on the opposite message, with no filtering.
            Managers.Message.StartListening("ZanShootsBadZan", TriggerSpeech);
        }

        public override void OnRemoveListeners() {
            Managers.Message.StopListening("ZanShootsBadZan", TriggerSpeech);
        }

        public override void PlaySpeech(CasualSpeechState _state) {
            _state.SetSpeechDelay(1f);
            _state.Say(CharacterNames.DreamZan, "Goddamn, there it is! Show those fangs, tiger!", 2f, true);
            _state.Say(Managers.Characters.NavySeer, "I don't know why I did that!", 2f, true);
            _state.Say(CharacterNames.DreamZan, "Killer instinct, baby!", 2f, true);
            
        }
    }
}
