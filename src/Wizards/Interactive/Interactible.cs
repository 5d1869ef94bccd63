/*
 * Base class for objects a Person can use through a granted ability. Instances register in
 * Lists.Interactibles while enabled. When a wizard stands where interaction is allowed,
 * GiveWizardOurAbilityIfTheyCanUseUsFromHere copies abilityMaster onto the wizard, links the copy
 * back to this object and sets its mana cost from ManaGain. Using the object sets used, which
 * blocks further targeting. Of its own fields, the class saves only the used flag, keyed by
 * saveName.
 */
using Wizards.Dialog.Speech;
using Wizards.People;
using Wizards.SaveSystem;

using UnityEngine.Serialization;

namespace Wizards.Interactive
{
    public class Interactible : SaveableGameplayObject, Wizards.SaveSystem.ISaveableComponent
    {
        public UseInteractibleSO abilityMaster;

        public bool used;

        public string displayName;
        public string abilityName;
        public string abilityDescription;
        public UnityEngine.Sprite icon;

        [UnityEngine.Serialization.FormerlySerializedAs("grantsMana")]
        public bool alwaysGrantsMana;
        public string saveName;

        public bool isObjective;
        public bool isSpell;

        virtual protected void OnEnable()
        {
            Lists.Interactibles.Add(this);
        }

        virtual protected void OnDisable()
        {
            Lists.Interactibles.Remove(this);
        }

        virtual public bool GiveWizardOurAbilityIfTheyCanUseUsFromHere(Wizard wizard, GridPosition position)
        {
            // All four conditions must hold. A missing abilityMaster, a position that cannot reach
            // the object, an existing linked ability or a failed qualification returns false.
            if (abilityMaster != null &&
                CanTargetPositionFrom(gridPosition, position) &&
                WizardAlreadyHasThisAbility(wizard) == false &&
                WizardQualifiesForAbility(wizard))
            {
                GiveUserAbility(wizard);

                if (abilityMaster is BlinkOutPrologue)
                {
                    Managers.Speech.HandleMessage(GameSpeechManager.readyToBlinkOutMessage);
                }

                return true;
            }

            return false;
        }

        virtual protected bool WizardQualifiesForAbility(Wizard wizard)
        {
            return true;
        }

        virtual public bool CanTargetPositionFrom(GridPosition targetPosition, GridPosition fromPosition)
        {
            // Requires the object to be unused, the target to be its own tile, and interaction to
            // be allowed from the given position.
            return used == false && targetPosition == gridPosition && InteractingIsAllowedFromAndTo(fromPosition, targetPosition);
        }

        virtual public bool InteractingIsAllowedFromAndTo(GridPosition _fromPosition, GridPosition _targetPosition)
        {
            // Allowed only between orthogonally adjacent tiles with no wall or door between them.
            return Dev.PositionsAreOrthogonallyAdjacent(_fromPosition, _targetPosition) && 
                Dev.NoWallsOrDoorsBetween(_fromPosition, _targetPosition);
        }

        virtual public void StartOfLevel()
        {
        }

        virtual public void UsedBy(Person person)
        {
            used = true;
        }

        virtual public bool OnCursorOver()
        {
            return false;
        }

        bool WizardAlreadyHasThisAbility(Wizard wizard)
        {
            foreach (AbilitySO _ability in wizard.abilityInstanceList)
            {
                var _interactibleUseAbility = _ability as UseInteractibleSO;
                // Matched by the instance's link to this object rather than by master asset, so
                // objects sharing a master are tracked separately.
                if (_interactibleUseAbility != null && _interactibleUseAbility.myInteractible == this)
                {
                    Dev.Log("ContextDupes", "already have ability for", this);
                    return true;
                }
            }

            return false;
        }

        virtual public AbilitySO GiveUserAbility(Person user)
        {
            var _useInteractibleInstance = (UseInteractibleSO)user.AddAbilityFromMasterAsset(abilityMaster);
            _useInteractibleInstance.myInteractible = this;

            // The custom description and name are applied only when icon is set.
            if (icon != null)
            {
                _useInteractibleInstance.icon = icon;
                _useInteractibleInstance.description = abilityDescription;
                _useInteractibleInstance.displayName = abilityName;
            }

            // A zero cost becomes the negated mana gain, so using the object gives mana. For
            // example, a ManaGain of 2 sets the cost to -2.
            if (_useInteractibleInstance.inspectorManaCost == 0)
                _useInteractibleInstance.inspectorManaCost = ManaGain() * -1;

            _useInteractibleInstance.isSpell = isSpell;

            return _useInteractibleInstance;
        }

        virtual public int ManaGain()
        {
            int _amount = 0;
            if (isObjective)
            {
                _amount = Managers.Options.ManaFromObjectives;
            }

            if (alwaysGrantsMana)
            {
                // For example, an objective with ManaFromObjectives 0 and alwaysGrantsMana returns
                // 1, while a value of 3 stays 3.
                _amount = UnityEngine.Mathf.Max(_amount, 1);
            }

            return _amount;
        }

        virtual public void SaveData(IDataBlockRecorder _writer)
        {
            // The key is saveName followed by "used", so objects with different save names write
            // separate entries.
            _writer.WriteData(saveName + "used", used);
        }

        virtual public void LoadData(DataBlock data)
        {
            // Keeps the current value when the key is missing from the data block.
            used = data.GetBoolValueOrDefault(saveName + "used", used);
        }

        virtual public void FinishLoadingData()
        {
        }
    }
}
