/*
 * Runs the player-side Wizard on a stage: selection, ability buttons and auto-selection, context
 * abilities for the current tile, tracking whether enemies have seen it, damage and mana handling,
 * and save/load of its runtime state. It also drives "false prophet" illusions. ConfigureProphet
 * strips abilities according to perks. Arriving on a tile starts a coroutine that hands the
 * illusion to the turn manager. The manager then performs FalseProphetActionQueueEntry steps that
 * call TakeFalseProphetTurn or FalseProphetDisappearAfterTurn. The big and small class panels are
 * created in Awake, toggled every Update and destroyed with the wizard.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using Wizards;
using Wizards.AI;
using Wizards.Controls;
using Wizards.Dialog.Speech;
using Wizards.Interactive;
using Wizards.Perks;
using Wizards.SaveSystem;
using Wizards.Stages;
using Wizards.TileSprite;

namespace Wizards.People
{
    public partial class Wizard: Person
    {
        //SELECTION
        [FormerlySerializedAs("missionSelectCannotReplace")]
        public bool flashbackCannotReplace;
        public int stylePoints;
        public int successPoints;
        public Color selectedTileColour;
        /// <summary>
        /// Sticky flag: VisibleToAI is seeded with the current value, so once true it stays true
        /// until Awake or StartOfLevel resets it.
        /// </summary>
        private bool seenByAI;
        /// <summary>
        /// Time of the last Select call, used by SelectFadeIn to fade in the selected-tile sprite.
        /// </summary>
        private float selectStartTime = -1;
        /// <summary>
        /// Started on each arrival. TurnToFacePosition is ignored until it completes, so the wizard
        /// does not rotate for half a second after reaching a tile.
        /// </summary>
        private ManualTimer waitToRotateTimer = new ManualTimer(0.5f);
        public override ClickPriority clickPriority {get {return ClickPriority.unitSelectPriority;}}
        /// <summary>
        /// When false, SetUpContextAbilitiesForCurrentPosition offers no interactible abilities to
        /// this wizard.
        /// </summary>
        protected virtual bool HasHands
        {
            get
            {
                return true;
            }
        }
        protected GameObject myClassPanelObject;
        protected GameObject mySmallClassPanelObject;
        
        public bool illusion;
        /// <summary>
        /// Instance ID of the person who owns this illusion. -1 means no owner; LoadData uses that
        /// as its default.
        /// </summary>
        public int illusionOwnerID;
        
        /// <summary>
        /// Set when TakeFalseProphetTurn finds nothing more to do. It is saved only for illusions
        /// and loads as true when absent.
        /// </summary>
        public bool illusionTurnCompleted;
        
        /// <summary>
        /// Instance IDs of interactibles this illusion has used during its current turn, so it does
        /// not use the same one twice. The set is created or cleared at the start of each prophet
        /// turn.
        /// </summary>
        private HashSet<int> prophetInteractedWith;

        /// <summary>
        /// While a preview position is set, this also tests visibility from that previewed tile
        /// without storing the result in seenByAI. VisibleToAI still marks any enemy that can see
        /// it as having seen a wizard.
        /// </summary>
        public override bool SeenByAI
        {
            get {
                if (PreviewPositionSet) {
                    return seenByAI || VisibleToAI(seenByAI);
                } else {
                    return seenByAI;
                }
            }
        }
        
        [System.NonSerialized]
        public bool ignoreHardStartingMana;
        
        [System.NonSerialized]
        public bool hasTapePlayer;
        
        public string lastAbilityUsed;
        
        public bool stoodUpThisTurn;

        /// <summary>
        /// Without a UI manager the wizard is in a non-stage scene. The script disables itself and
        /// adds a DialogWizard that gets the same art and class. On a stage it creates both class
        /// panels and marks the rotate timer complete, so turning is not blocked before the first
        /// arrival.
        /// </summary>
        protected override void Awake()
        {
            if (Managers.UI == null) {
                enabled = false;
                var dialogWizard = this.gameObject.AddComponent<DialogWizard>();
                dialogWizard.myArtPrefab = myArtPrefab;
                dialogWizard.classSO = classSO;
                Dev.Log("Wizard", "Wizard", this.name, "loaded with scene, not stage.  Deactivating Wizard script, Adding DialogWizard script.");
            } else {
                base.Awake();
                seenByAI = false;
                allegiance = Allegiance.Wizards;
                myClassPanelObject = Managers.UI.CreateClassPanelFor(this, big: true);
                mySmallClassPanelObject = Managers.UI.CreateClassPanelFor(this, big: false);
                Dev.Log("Premonition", "wizard awake", name);
                waitToRotateTimer.SetComplete();
            }
        }

        /// <summary>
        /// Team health scales max health, rounded to an int; for example, 4 with a 0.75 option
        /// gives 3. Wizards marked dead at start of level keep their current health. Starting mana
        /// is 1 when ignoreHardStartingMana is set, otherwise the options value.
        /// </summary>
        protected override void SetStartingData()
        {
            base.SetStartingData();
            maxHealth = Mathf.RoundToInt(maxHealth * Managers.Options.TeamHealth);
            if (!deadAtStartOfLevel)
            {
                currentHealth = maxHealth;
            }
            if (ignoreHardStartingMana)
            {
                mana = 1;
            }
            else
            {
                mana = Managers.Options.StartingMana;
            }
        }

        /// <summary>
        /// Each panel is deactivated before Destroy because Unity destroys objects at the end of
        /// the frame. Deactivating first hides the panel immediately.
        /// </summary>
        public void DestroyClassPanel()
        {
            myClassPanelObject.SetActive(false);
            Destroy(myClassPanelObject);
            mySmallClassPanelObject.SetActive(false);
            Destroy(mySmallClassPanelObject);
        }

        private bool IllusionCanAttack {
            get { return HasPerk(Managers.Perks.falseProphetCanAttack); }
        }
        private bool IllusionCanUseAbilities {
            get { return HasPerk(Managers.Perks.falseProphetUseAbilities); }
        }
        private bool IllusionCanInteract {
            get { return HasPerk(Managers.Perks.falseProphetCanInteract); }
        }
        
        /// <summary>
        /// Turns this wizard into an illusion with 1 health, 0 mana and the owner's ID. It iterates
        /// a copy because abilities are removed from the list. With the use-abilities perk,
        /// everything except FalseProphet is kept. Otherwise only Move is kept, plus SeerShot when
        /// the attack perk is present. Removed abilities are destroyed. Without either perk, its
        /// action points drop to 0.
        /// </summary>
        public void ConfigureProphet(int _ownerID)
        {
            illusion = true;
            illusionOwnerID = _ownerID;
            displayName = "False Prophet";
            myHealthUI.UpdateName();
            mana = 0;
            maxHealth = 1;
            currentHealth = 1;
            
            foreach (var oldAbility in new List<AbilitySO>(abilityInstanceList)) {
                bool save = false;
                if (IllusionCanUseAbilities) {
                    save = !(oldAbility is FalseProphet);
                } else if (oldAbility is SeerShot && IllusionCanAttack) {
                    save = true;
                } else if (oldAbility is Move) {
                    save = true;
                }
                if (!save) {
                    abilityInstanceList.Remove(oldAbility);
                    Destroy(oldAbility);
                }
            }
            if (!IllusionCanAttack && !IllusionCanUseAbilities) {
                actionPointsRemaining = 0;
            }
            
        }
        
        /// <summary>
        /// On a dialog stage the script disables itself. A dead illusion waits until no unit is
        /// acting, then vanishes instead of running the normal update.
        /// </summary>
        protected override void Update()
        {
            if (Managers.Stage != null && Managers.Stage.loadedStageType == StageType.Dialog) {
                enabled = false;
                return;
            }
            if (illusion && !Alive() && !Managers.Turn.GetUnitIsActing()) {
                FalseProphetDisappear();
                return;
            }
            base.Update();
            Dev.Log("HostileList", GetHostileTargetsList());
            var p = this;
            // The selected-tile sprite and target highlights are drawn only for the selected
            // wizard, and only while wizard and ability selection is allowed.
            if (Managers.Control.GetSelectedWizard() == p && Managers.Control.CanSelectWizardsAndAbilities())
            {
                if (IsDeployed && !HidePersonUI)
                {
                    Managers.TileSprite.PlaceTileSprite(TileSpriteType.SelectedUnit, gridPosition, SelectFadeIn());
                }
                if (SelectedAbility != null)
                {
                    if (canHighlightSelectedAbilityPositions)
                    {
                        HighlightTargetablePositions(SelectedAbility);
                    }
                    SelectedAbility.ShowEveryonesHealthIfNeeded();
                }
            }
            // Reset after use each frame, so setting it false suppresses target highlighting for a
            // single frame only.
            canHighlightSelectedAbilityPositions = true;
            // Visibility is rechecked every frame while a unit acts. Otherwise, a selected ability
            // that has become unavailable is replaced by auto-selection.
            if (Managers.Turn.GetUnitIsActing())
            {
                CheckSeenByAI();
            }
            else if (SelectedAbility != null && !SelectedAbility.IsAvailable())
            {
                AutoSelectAbility();
            }
            // The big panel shows for the selected wizard and the small panel for the others. Both
            // are hidden for illusions and for wizards dead since the level started.
            bool changeSmallPanelActiveSelf = Managers.Control.GetSelectedWizard() != this;
            bool changeBigPanelActiveSelf = Managers.Control.GetSelectedWizard() == this;
            if (illusion) {
                changeSmallPanelActiveSelf = false;
                changeBigPanelActiveSelf = false;
            }
            if (deadAtStartOfLevel && !Alive()) {
                changeSmallPanelActiveSelf = false;
                changeBigPanelActiveSelf = false;
            }
            mySmallClassPanelObject.ChangeActive(changeSmallPanelActiveSelf);
            myClassPanelObject.ChangeActive(changeBigPanelActiveSelf);
            // The art shows when deployed, or when this selected wizard has a preview position
            // set.
            myArtPrefab.gameObject.ChangeActive(IsDeployed || (PreviewPositionSet && Managers.Control.GetSelectedWizard() == this));
        }
        
        void StartFalseProphetTurn()
        {
            StartCoroutine(StartFalseProphetTurnCoroutine());
        }
        
        /// <summary>
        /// Resets the per-turn interactible record and flags a pending reaction phase. It then
        /// waits until no unit is acting, plus one frame, before the turn manager starts this
        /// prophet's reactive actions.
        /// </summary>
        IEnumerator StartFalseProphetTurnCoroutine()
        {
            if (prophetInteractedWith == null) {
                prophetInteractedWith = new HashSet<int>();
            } else {
                prophetInteractedWith.Clear();
            }
            Managers.Turn.pendingReactionPhase = true;
            while (Managers.Turn.GetUnitIsActing()) {
                yield return null;
            }
            yield return null;// another frame for good measure
            Managers.Turn.StartReactiveActionsForFalseProphet(this);
        }
        
        /// <summary>
        /// Only illusions can produce prophet actions; any other wizard throws. The false flag
        /// makes the entry run TakeFalseProphetTurn.
        /// </summary>
        public IActionQueueEntry GetFalseProphetTurnAction()
        {
            if (!this.illusion) {
                throw new System.InvalidOperationException("Cannot GetFalseProphetAction on Wizard where illusion == false" );
            }
            return new FalseProphetActionQueueEntry(this, false);
        }
        /// <summary>
        /// The true flag makes the entry run FalseProphetDisappearAfterTurn.
        /// </summary>
        public IActionQueueEntry GetFalseProphetDisappearAction()
        {
            if (!this.illusion) {
                throw new System.InvalidOperationException("Cannot GetFalseProphetAction on Wizard where illusion == false");
            }
            return new FalseProphetActionQueueEntry(this, true);
        }
        
        /// <summary>
        /// Performs one step per call. First it tries the main ability at its best position. If
        /// that does nothing and the interact perk is present, it rebuilds context abilities and
        /// commits the first available interactible marked usable by illusions that it has not used
        /// this turn, recording its ID. It returns false after a successful action. When nothing
        /// happened, it marks the turn complete and returns true.
        /// </summary>
        public bool TakeFalseProphetTurn()
        {
            bool anyMoved = false;
            if (CanTakeTurn()) {
                
                var abl = GetMainAbility();
                if (abl != null && abl.IsAvailable()) {
                    anyMoved = abl.CommitAbilityAtBestPosition();
                }
                if (!anyMoved && IllusionCanInteract) {
                    SetUpContextAbilitiesForCurrentPosition(_autoSelect: true);
                    foreach (var abl2 in abilityInstanceList) {
                        var interactAbl = abl2 as UseInteractibleSO;
                        if (interactAbl != null && interactAbl.useableByIllusions && interactAbl.IsAvailable()) {
                            if (!prophetInteractedWith.Contains(interactAbl.myInteractible.InstanceID)) {
                                anyMoved = abl2.CommitAbilityAtBestPosition();
                                if (anyMoved) {
                                    prophetInteractedWith.Add( interactAbl.myInteractible.InstanceID );
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            if (!anyMoved) {
                illusionTurnCompleted = true;
                return true;
            } else {
                return false;
            }
        }
        
        /// <summary>
        /// A living illusion signals that a unit is acting and then vanishes; a dead one is left
        /// alone. Either way the action reports finished.
        /// </summary>
        public bool FalseProphetDisappearAfterTurn()
        {
            if (Alive()) {
                Managers.Turn.UnitIsActingSignal();
                FalseProphetDisappear();
            }
            return true;
        }
        
        /// <summary>
        /// Spawns the vanish effect at the wizard's pose. The event log entry is written only if
        /// the illusion is still alive, so a killed illusion disappears without a log line. The
        /// object is deactivated before its deferred Destroy.
        /// </summary>
        private void FalseProphetDisappear()
        {
            Dev.InstantiateOrPool(
                Managers.Effects.illusionVanishEffect, 
                transform.position, 
                transform.rotation
            );
            if (Alive()) {
                Managers.Events.SetColour(GetUIColour());
                Managers.Events.Log(displayName, "vanished");
            }
            gameObject.SetActive(false);
            Destroy(gameObject);
        }

        /// <summary>
        /// For an illusion, collects the enemies whose predicted ability can be baited and is aimed
        /// at it. For a real wizard the result is always empty.
        /// </summary>
        public IEnumerable<Enemy> FindEnemiesTargettingProphet()
        {
            if (illusion) {
                var result = new List<Enemy>();
                foreach (var enemy in Lists.Enemies) {
                    if (enemy.predictedAbility != null && enemy.predictedAbility.canBeBaited && enemy.predictedAbility.IsTargetting(this)) {
                        result.Add(enemy);
                    }
                }
                return result;
            } else {
                return Enumerable.Empty<Enemy>();
            }
        }

        public void AddStylePoints(int _amount)
        {
            stylePoints += _amount;
        }

        public void AddSuccessPoints(int _amount)
        {
            successPoints += _amount;
        }

        /// <summary>
        /// Rebuilds context abilities with auto-selection and then the buttons. It optionally
        /// auto-selects again, and records the time that drives the tile fade-in.
        /// </summary>
        public void Select(bool _selectAnAbility)
        {
            SetUpContextAbilitiesForCurrentPosition(_autoSelect: true); // may set false later if needed
            SetUpAbilityButtons();
            if (_selectAnAbility)
            {
                AutoSelectAbility();
            }
            this.selectStartTime = Time.time;
        }
        /// <summary>
        /// Fraction of the fade completed, clamped to 0..1. For example, with a wizardSelectTime of
        /// 0.25 seconds, 0.1 seconds after selection gives 0.4.
        /// </summary>
        float SelectFadeIn()
        {
            return Mathf.Clamp01((Time.time - selectStartTime) / Managers.TileSprite.wizardSelectTime);
        }

        public void Deselect()
        {
            Managers.UI.ClearAllAbilityButtons();
        }

        /// <summary>
        /// Buttons exist only for the selected wizard. Sorting first means buttons appear in the
        /// same order AutoSelectAbility scans.
        /// </summary>
        protected void SetUpAbilityButtons()
        {
            if (Managers.Control.GetSelectedWizard() == this)
            {
                Managers.UI.StartRebuildingAbilityButtons();
                SortAbilities();
                foreach (var ability in abilityInstanceList)
                {
                    Managers.UI.CreateButtonForAbility(ability, this);
                    Dev.Log("AbButtonRefresh", "created new button for ability", ability);
                }
            }
        }

        /// <summary>
        /// Orders the ability list in place with Dev.Prioritize using the rules below. The last
        /// rule compares autoselectPriority.
        /// </summary>
        protected void SortAbilities()
        {
            Dev.Prioritize(abilityInstanceList,
                Dev.FirstIf<AbilitySO>(_abl => _abl == moveAbility),
                Dev.FirstIf<AbilitySO>(_abl => _abl.isMainAbility),
                Dev.FirstIf<AbilitySO>(_abl => _abl.actionPointCost > 0),
                Dev.FirstIf<AbilitySO>(_abl => _abl.inspectorManaCost > 0),
                Dev.LastIf<AbilitySO>(_abl => (_abl.isContextAbility)),
                Dev.LastIf<AbilitySO>(_abl => (_abl is TakeCover)),
                Dev.LastIf<AbilitySO>(_abl => (_abl is LeaveCover)),
                Dev.LastIf<AbilitySO>(_abl => (_abl is DogBecomeHuman)),
                Dev.LastIf<AbilitySO>(_abl => (_abl is ThrowTapePlayer)),
                Dev.Descending<AbilitySO>(_abl => _abl.autoselectPriority)
            );
        }

        /// <summary>
        /// Sealed rooms are recalculated before CheckSeenByAI, because EnemyCanSeeWizard narrows
        /// vision for enemies inside sealed rooms. Context abilities are refreshed without
        /// auto-selecting. A living illusion begins its automated turn here, and the rotate timer
        /// restarts.
        /// </summary>
        public override void OnArrive()
        {
            base.OnArrive();
            Managers.Rooms.RecalculateSealedRooms();
            SetUpContextAbilitiesForCurrentPosition(_autoSelect: false); // may set true later if needed
            CheckSeenByAI();
            if (Managers.Speech.currentScript is Vault2Speech && ICanSeeCharacter(CharacterNames.WitchCop, CharacterNames.Warlock)) {
                Managers.Speech.HandleMessage(GameSpeechManager.warlockSeesJen);
            }
            if (illusion && Alive()) {
                StartFalseProphetTurn();
            }
            waitToRotateTimer.Start();
            Dev.Log("OnPathArrive", "ObjectiveUse");
        }

        /// <summary>
        /// True only when this wizard's character is _me and some living person friendly to the
        /// enemy side, with character _them, has no walls or doors between them and this wizard.
        /// </summary>
        bool ICanSeeCharacter(CharacterNames _me, CharacterNames _them)
        {
            Dev.Log("Mines2Speech", "Checking see", _me, _them);
            if (classSO.character != _me) {
                return false;
            }
            foreach (var friend in Lists.LivingPeopleFriendlyToAllegiance(Allegiance.Enemies)) {
                if (friend.classSO.character == _them && Dev.NoWallsOrDoorsBetween(gridPosition, friend.gridPosition)) {
                    return true;
                }
            }
            return false;
        }

        public override void TurnToFacePosition(GridPosition _position)
        {
            if (this.waitToRotateTimer.Complete) {
                base.TurnToFacePosition(_position);
            }
        }

        /// <summary>
        /// Removes the old context abilities and adds those that fit the current tile. Illusions
        /// never get Reposition or blink-out. Whether anything was added or removed decides if
        /// buttons are rebuilt.
        /// </summary>
        public void SetUpContextAbilitiesForCurrentPosition(bool _autoSelect = true)
        {
            Dev.Log("BreachDestroy", "SetUpContextAbilitiesForCurrentPosition called from", UnityEngine.StackTraceUtility.ExtractStackTrace());
            bool changed = ClearContextAbilities();
            //reposition doesn't go in clearadjacentabilities because they may redone (ie, they could be exit)
            if (!illusion && !this.HasAbilityOfType<Reposition>() && Reposition.RepositionsExistForUser(this)) {
                AddAbilityFromMasterAsset(Managers.Prefab.repositionAbilityMaster);
                changed = true;
            }
            
            if (!illusion && !this.HasAbilityOfType<BlinkOutSurvive>()) {
                Dev.Log("BlinkOut", "nromal checks passed");
                // The blink-out variant depends on the mode the instruction manager reports; any
                // other mode adds nothing.
                if (Managers.Instructions.CanBlinkOut() == BlinkOutSurvive.Mode.Survive) {
                    Dev.Log("BlinkOut", "LevelHasObjectiveOfType");
                    AddAbilityFromMasterAsset(Managers.Prefab.blinkOutAbilityMaster);
                    changed = true;
                } else if (Managers.Instructions.CanBlinkOut() == BlinkOutSurvive.Mode.Sequential) {
                    Dev.Log("BlinkOut", "LevelHasObjectiveOfType");
                    AddAbilityFromMasterAsset(Managers.Prefab.blinkOutSequentialAbilityMaster);
                    changed = true;
                }
            }
            
            // A wizard in cover always gets a LeaveCover ability. It has one use, or none if the
            // wizard already stood up this turn.
            if (IsTakingCover()) {
                AbilitySO abl = this.GetAbilityOfType<LeaveCover>();
                if (abl == null) {
                    abl = AddAbilityFromMasterAsset(Managers.Prefab.leaveCoverAbilityMaster);
                    changed = true;
                }
                abl.UsesRemaining = stoodUpThisTurn ? 0 : 1;
            }
            
            if (illusion && !IllusionCanUseAbilities && !IllusionCanInteract) {
                // false prophets interact WITH objectives, but don't have the same ability to press buttons etc as normal
            } else {
                if (HasHands) {
                    foreach (var interaction in Lists.Interactibles)
                    {
                        if (interaction.GiveWizardOurAbilityIfTheyCanUseUsFromHere(this, gridPosition))
                        {
                            changed = true;
                        }
                    }
                }
            }
            
            if (changed) {
                SetUpAbilityButtons();
            }
            // Auto-selection runs when requested, or when the current selection is unavailable or
            // missing after the rebuild.
            if (_autoSelect || ((SelectedAbility != null && !SelectedAbility.IsAvailable()) || this.SelectedAbilityMissing)) {
                AutoSelectAbility();
            }
        }

        /// <summary>
        /// Iterates a copy because the list is modified. Context abilities still running
        /// (secondsSinceOrderGiven &gt;= 0) are skipped. Returns whether any were removed.
        /// </summary>
        protected bool ClearContextAbilities()
        {
            bool result = false;
            foreach (var ability in new List<AbilitySO>(abilityInstanceList))
            {
                if (ability.isContextAbility)
                {
                    if (ability.secondsSinceOrderGiven >= 0)
                    {
                        // Rune Shapers mark 'vanish' while running, removing them breaks things.
                        Dev.LogError("Wizard", "Trying to Clear Context Ability " + ability.displayName + " from " + ability.user.name + " while it's running.");
                        continue;
                    }
                    abilityInstanceList.Remove(ability);
                    Destroy(ability);
                    result = true;
                }
            }
            return result;
        }

        public bool HasBreachAbility()
        {
            return abilityInstanceList.Any(_ability => _ability is BreachDoor);
        }

        public void ActivateBreachAbility()
        {
            // Uses the first BreachDoor in the list, if any.
            var breachAbility = abilityInstanceList.Select(_ability => _ability as BreachDoor).FirstOrDefault(_ability => _ability != null);
            if (breachAbility != null) {
                breachAbility.CommitAbilityAtBestPosition();
            }
        }

        public bool BreachAbilityInProgress ()
        {
            return abilityInstanceList.Select(_ability => _ability as BreachDoor).ExcludeNull().Any(_breach => _breach.AbilityInProgress);
        }

        /// <summary>
        /// Buttons are rebuilt so the removed ability's button disappears.
        /// </summary>
        public override void RemoveAbility(AbilitySO _ability)
        {
            base.RemoveAbility(_ability);
            SetUpAbilityButtons();
        }

        /// <summary>
        /// Context abilities and visibility are refreshed for the new turn, and the turn is
        /// recorded in the level's ability stats.
        /// </summary>
        public override void StartOfTurn()
        {
            base.StartOfTurn();
            SetUpContextAbilitiesForCurrentPosition(_autoSelect: true);
            CheckSeenByAI();
            AutoSelectAbility();
            Managers.Level.abilityStats.AdjustAbilityTurnCounts(this);
        }

        /// <summary>
        /// Levels that ignore the actions difficulty give exactly 1 action point; otherwise the
        /// count comes from the options.
        /// </summary>
        public override void ThingsToResetAtStartOfTurn()
        {
            base.ThingsToResetAtStartOfTurn();
            if (Managers.Level.ignoreActionsDifficulty) {
                actionPointsRemaining = 1;
            } else {
                actionPointsRemaining = Managers.Options.ActionsPerTurn;
            }
        }

        /// <summary>
        /// seenByAI is cleared before rechecking, because VisibleToAI would otherwise keep an
        /// earlier true.
        /// </summary>
        public override void StartOfLevel()
        {
            base.StartOfLevel();
            seenByAI = false;
            CheckSeenByAI();
        }

        /// <summary>
        /// Shooting an illusion always sends the instruction message, even with no damage. Health
        /// is compared before and after the base call, so blocked hits skip slow motion, stats and
        /// mana gain. For example, 5 to 3 records 2 damage.
        /// </summary>
        public override void TakeDamage(int _damage, Vector3 _sourcePosition, Person _damageDealer, bool _ignoreArmour = false)
        {
            int oldHealth = currentHealth;
            if (illusion) {
                Managers.Instructions.HandleMessage(InstructionManager.falseProphetShot);
            }
            base.TakeDamage(_damage, _sourcePosition, _damageDealer, _ignoreArmour);
            if (currentHealth < oldHealth) {
                Managers.Time.StandardActionSlowmo();
                Managers.Level.stats.OnWizardDamage(oldHealth - currentHealth);
                if (classSO.manaGainedWhenDamageTaken > 0)
                {
                    AddMana(classSO.manaGainedWhenDamageTaken);
                    Managers.Events.SetColour(GetManaGainColour());
                    Managers.Events.Log(displayName, "gained", classSO.manaGainedWhenDamageTaken, "mana from incoming damage");
                }
            }
        }

        /// <summary>
        /// When an owned illusion dies, an owner with the FalseProphetHealth special perk gains 1
        /// mana.
        /// </summary>
        public override void GetKilled()
        {
            if (illusion && illusionOwnerID != -1) {
                var owner = Lists.GetPersonByInstanceID(illusionOwnerID) as Wizard;
                if (owner != null && owner.HasSpecialPerk("FalseProphetHealth")) {
                    owner.AddMana(1);
                }
            }
            base.GetKilled();
        }

        /// <summary>
        /// Illusions never count as alive and real.
        /// </summary>
        public override bool AliveAndReal()
        { 
            
            return base.AliveAndReal() && !illusion;
        }

        /// <summary>
        /// An illusion's mana goes to its owner instead. If the owner ID no longer resolves, the
        /// mana is dropped. An illusion with no owner (-1) keeps it.
        /// </summary>
        public override void AddMana(int _difference, bool _playSound = true)
        {
            if (illusion) {
                if (illusionOwnerID != -1) {
                    var owner = Lists.GetPersonByInstanceID(illusionOwnerID);
                    if (owner != null) {
                        owner.AddMana(_difference, _playSound);
                    }
                } else {
                    base.AddMana(_difference, _playSound);
                }
            } else {
                base.AddMana(_difference, _playSound);
            }
        }

        public void DeselectAbility()
        {
            Dev.Log("Deselect", "Deselecting");
            SetSelectedAbilityClassName(null);
        }

        /// <summary>
        /// Toggles move: when asked, a selected move is deselected. Otherwise move is selected if
        /// available, and the selection is cleared if not.
        /// </summary>
        public void SelectMoveOrDeselect(bool _deselectIfAlreadyMove)
        {
            Dev.Log("Deselect", "_deselectIfAlreadyMove", _deselectIfAlreadyMove, "selected is move", SelectedAbility == moveAbility);
            if (_deselectIfAlreadyMove && SelectedAbility == moveAbility)
            {
                Dev.Log("Deselect", "doing it");
                DeselectAbility();
            }
            else
            {
                if (moveAbility.IsAvailable())
                {
                    SetSelectedAbilityClassName(moveAbility);
                }
                else
                {
                    DeselectAbility();
                }
            }
        }

        /// <summary>
        /// In gamepad mode, move is always the default. Otherwise the highest autoselectPriority
        /// wins among abilities that are available and not used immediately on selection. Starting
        /// at -1 lets priority 0 qualify, and the strict comparison keeps the earliest in sorted
        /// order on ties. For example, priorities 2, 5, 5 select the first 5. If none qualify,
        /// nothing is selected.
        /// </summary>
        public override void AutoSelectAbility()
        {
            Dev.Log("Autoselect", "selected");
            if (Managers.Input.GamepadMode) {
                SelectMoveOrDeselect(false);
                return;
            }
            SortAbilities();
            SetSelectedAbilityClassName(null);
            int candidatePriority = -1;
            foreach (var ability in abilityInstanceList)
            {
                if (ability.IsAvailable() && !ability.useImmediatelyWhenSelected)
                {
                    if (ability.autoselectPriority > candidatePriority) {
                        SetSelectedAbilityClassName(ability);
                        candidatePriority = ability.autoselectPriority;
                    }
                }
            }
        }

        /// <summary>
        /// Precise abilities test the exact world position from the wizard's tile; others test the
        /// grid cell containing the position. A dead wizard, or a missing or unavailable ability,
        /// gives false.
        /// </summary>
        public bool CanUseSelectedAbilityOnPosition(Vector3 _position)
        {
            if (Alive() && SelectedAbility != null && SelectedAbility.IsAvailable())
            {
                if (SelectedAbility is WizardPreciseAbility precise)
                {
                    return precise.CanTargetPositionFrom(_position, gridPosition);
                }
                else
                {
                    return SelectedAbility.CanTargetPosition(_position.AsGridPosition());
                }
            }
            return false;
        }

        /// <summary>
        /// Commits only after the same check, so a false return means nothing was committed.
        /// </summary>
        public bool TryToUseSelectedAbilityOnPosition(Vector3 _position)
        {
            if (CanUseSelectedAbilityOnPosition(_position))
            {
                if (SelectedAbility is WizardPreciseAbility precise)
                {
                    precise.CommitAbility(_position);
                }
                else
                {
                    SelectedAbility.CommitAbility(_position.AsGridPosition());
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null whenever the selected ability cannot be used on the position.
        /// </summary>
        public string GetAbilityUsageString(Vector3 _position)
        {
            if (CanUseSelectedAbilityOnPosition(_position))
            {
                if (SelectedAbility is WizardPreciseAbility precise)
                {
                    return precise.GetUsageString(_position);
                }
                else
                {
                    return SelectedAbility.GetUsageString(_position.AsGridPosition());
                }
            }
            return null;
        }

        public override IEnumerable<Person> GetFriendlyTargetsList(bool _includeSelf = true)
        {
            var result = Lists.LivingPeopleFriendlyToAllegiance(Allegiance.Wizards);
            if (_includeSelf)
            {
                return result;
            }
            else
            {
                return result.Except(this);
            }
        }

        /// <summary>
        /// The exclusion flag is not used; every living person hostile to wizards is returned.
        /// </summary>
        public override IEnumerable<Person> GetHostileTargetsList(bool _excludeNonAITargets = true)
        {
            return Lists.LivingPeopleHostileToAllegiance(Allegiance.Wizards);
        }

        void CheckSeenByAI()
        {
            seenByAI = VisibleToAI(seenByAI);
        }

        /// <summary>
        /// Tested from the previewed position. Enemies in a sealed room see only within
        /// Dev.enemyVisionAngle of their flattened facing and within
        /// Dev.enemySealedRoomVisionDistance. Elsewhere any line free of walls and doors is enough.
        /// </summary>
        bool EnemyCanSeeWizard(Enemy _enemy)
        {
            if (Dev.NoWallsOrDoorsBetween(PreviewedPosition, _enemy.transform.position)) {
                if (Managers.Rooms.PositionIsInSealedRoom(_enemy.gridPosition)) {
                    // confine vision

                    var toMe = (this.PreviewedGridPosition - _enemy.gridPosition).AsVector3();
                    var forwardFlat = Dev.Flatten(_enemy.transform.forward);
                    bool outsideCone = Vector3.Angle(toMe, forwardFlat) > Dev.enemyVisionAngle;
                    bool outsideDistance = toMe.magnitude > Dev.enemySealedRoomVisionDistance;
                    if (outsideCone || outsideDistance) {
                        return false;
                    }
                }
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Marks every living enemy that can see the wizard. After one has been found, enemies
        /// already marked are skipped. The result is true if the wizard was already seen or any
        /// enemy sees it now.
        /// </summary>
        bool VisibleToAI(bool _alreadySeen)
        {
            bool anyToSet = _alreadySeen;
            foreach (var enemy in Lists.Enemies.Where(_enemy => _enemy.Alive())) {
                
                if (enemy.hasSeenWizard && anyToSet) continue;
                if (EnemyCanSeeWizard(enemy)) {
                    enemy.hasSeenWizard = true;
                    anyToSet = true;
                }
            }
            return anyToSet;
        }

        /// <summary>
        /// Places a line-of-sight marker on every living enemy that could hit the wizard at its
        /// previewed tile.
        /// </summary>
        public void PreviewEnemiesSeeingWizard()
        {
            foreach (var enemy in Lists.Enemies.Where(_enemy => _enemy.Alive())) {
                if (Dev.ShooterCanHitVictimFrom(this, enemy, PreviewedGridPosition)) {
                    Managers.TileSprite.PlaceWorldUISprite(TileSpriteType.EnemyLineOfSight, enemy.gridPosition);
                }
            }
        }

        /// <summary>
        /// Only meaningful on corridor floor. Picks the door corridor tile with the smallest nav
        /// distance, ignoring doors without one. Returns NullGridPosition when off corridor or when
        /// no door qualifies.
        /// </summary>
        public GridPosition NearestEntrance()
        {
            if (Dev.PositionIsCorridorFloor(gridPosition)) {
                GridPosition nearest = GridPosition.NullGridPosition;
                float nearestDist = float.MaxValue;
                foreach (var length in Lists.OpenableDoors) {
                    var pos = length.CorridorPosition();
                    if (pos != GridPosition.NullGridPosition) {
                        float dist = Dev.FindNavDistanceFromAndTo(gridPosition, pos);
                        if (dist < nearestDist) {
                            nearest = pos;
                            nearestDist = dist;
                        }
                    }
                }
                return nearest;
            } else {
                return GridPosition.NullGridPosition;
            }
        }

        /// <summary>
        /// The panels are separate objects, so they are destroyed together with the wizard.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            Destroy(myClassPanelObject);
            Destroy(mySmallClassPanelObject);
        }

        /// <summary>
        /// ignoreHardStartingMana and hasTapePlayer are written only when true, and the owner and
        /// turn state only for illusions. In the level editor all runtime state is left out.
        /// </summary>
        public override void SaveData(IDataBlockRecorder writer)
        {
            base.SaveData(writer);
            writer.WriteComment("Wizard");
            if (ignoreHardStartingMana)
            {
                writer.WriteData("ignoreHardStartingMana", ignoreHardStartingMana);
            }
            if (!Managers.Save.inLevelEditor) {
                writer.WriteData("seenByAI", seenByAI);
                writer.WriteData("illusion", illusion);
                if (illusion) {
                    writer.WriteData("illusionOwnerID", illusionOwnerID);
                    writer.WriteData("illusionTurnCompleted", illusionTurnCompleted);
                }
                writer.WriteData("lastAbilityUsed", lastAbilityUsed);
                writer.WriteData("stoodUpThisTurn", stoodUpThisTurn);
                
                if (hasTapePlayer) {
                    writer.WriteData("hasTapePlayer", hasTapePlayer);
                }
            }
            
        }

        /// <summary>
        /// Context abilities are set up before this class's fields are read back. Missing keys fall
        /// back to: owner -1, turn completed true, an empty last ability, and the current
        /// stoodUpThisTurn value.
        /// </summary>
        public override void LoadData(DataBlock data)
        {
            base.LoadData(data);
            SetUpContextAbilitiesForCurrentPosition(_autoSelect: false); // may set true later if needed
            
            seenByAI = data.GetBoolValueOrDefault("seenByAI");
            illusion = data.GetBoolValueOrDefault("illusion");
            illusionOwnerID = data.GetIntValueOrDefault("illusionOwnerID", -1);
            illusionTurnCompleted = data.GetBoolValueOrDefault("illusionTurnCompleted", true);
            lastAbilityUsed = data.GetValueOrDefault("lastAbilityUsed", "");
            stoodUpThisTurn = data.GetBoolValueOrDefault("stoodUpThisTurn", stoodUpThisTurn);
            ignoreHardStartingMana = data.GetBoolValueOrDefault("ignoreHardStartingMana", false);
            hasTapePlayer = data.GetBoolValueOrDefault("hasTapePlayer", false);
        }

        /// <summary>
        /// Illusions loaded dead are removed. Living ones go through ConfigureProphet again, which
        /// resets their health to 1 and mana to 0 and strips abilities by perk.
        /// </summary>
        public override void FinishLoadingData()
        {
            base.FinishLoadingData();
            myClassPanelObject.GetComponent<ClassPanel>().StopManaAnimation();
            
            // extra loading for false prophet
            if (illusion) {
                if (!Alive()) {
                    gameObject.SetActive(false);
                    Destroy(gameObject);
                } else {
                    ConfigureProphet(illusionOwnerID);
                }
            }
        }
    }
}
