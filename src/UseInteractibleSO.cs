using Wizards.SaveSystem;
using UnityEngine;
using Wizards.People;
using Wizards.LevelBuilding;
using Wizards.Interactive;

/// <summary>
/// Lets a person use something on the level that wizards can interact with.
/// keypad/door
/// computer/security camera
/// computer/lock down doors
/// 
/// The effect is defined by the interactible this ability belongs to.
/// </summary>
[CreateAssetMenu(menuName="Abilities/Use Interactible")]
public class UseInteractibleSO : AbilitySO
{
    /// <summary>
    /// Must be assigned; targeting, facing and the effect all read it without a null check.
    /// </summary>
    public Interactible myInteractible;
    public bool useableByIllusions;
    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        return myInteractible.CanTargetPositionFrom(_targetPosition, _fromPosition);
    }

    protected override void StartAction (GridPosition _position)
    {
        Dev.Log("TurretOff","Start action");
        base.StartAction (_position);
        TriggerAnimation();
        user.InstantFacePosition(myInteractible.transform.position);
    }
    
    public override GridPosition FindBestTargetPosition(GridPosition _fromPosition) 
    {
        // Only the interactible's own cell can be a target; null means it is out of reach from
        // here.
        return CanTargetPositionFrom(myInteractible.gridPosition, _fromPosition) ? myInteractible.gridPosition : null;
    }

    public override string AbilityClassName 
    { 
        get {
            if (myInteractible == null) {
                return base.AbilityClassName;
            } else {
                // each object has a unique instance, and therefore a unique name for save data purposes
                string name = string.IsNullOrEmpty(myInteractible.abilityName) ? base.AbilityClassName : myInteractible.abilityName;
                // A negative ID means none was assigned yet, so one is assigned here so the save
                // key is stable.
                if (myInteractible.InstanceID < 0) {
                    myInteractible.AssignInstanceID();
                }
                return Dev.NormalizeStringNoWhitespace(name + myInteractible.InstanceID);
            }
        }
    }
    public override void ShowInfoPanel(bool _useEnemyAbilityPanel = false)
    {
        base.ShowInfoPanel(_useEnemyAbilityPanel);
        InfoPanel panel = _useEnemyAbilityPanel ? Managers.UI.enemyAbilityPanel : Managers.UI.infoPanel;
        // The mana bonus line is shown only for a positive gain.
        if (myInteractible != null && myInteractible.ManaGain() > 0) {
            panel.statusItems.ShowStatusItem("+" + myInteractible.ManaGain().ToString(), Managers.StatusItems["Mana"]);
        }
    }
    protected override void GameplayEffect(GridPosition _position)
    {
        Dev.Log("TurretOff","GameplayEffect");
        base.GameplayEffect(_position);
        PlayUseSound();
        myInteractible.UsedBy(user);
        // Single use: the ability removes itself after the interactible has been used.
        RemoveAndDestroy();
    }
}
