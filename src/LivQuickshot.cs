/*
 * A reactive shooting ability that listens for wizard ability previews and uses. A preview only
 * marks who would be shot back at, or who can't be seen. A real wizard ability use records that
 * wizard as the reaction target while attacks remain, and PerformReaction then fires at it or
 * tries to move the boss. Shots are counted in an "AttacksRemaining" condition that is reset at
 * commit and lowered by one when the effect lands. The reaction target is saved by instance ID and
 * looked up after loading.
 */
using UnityEngine;
using Wizards;
using Wizards.People;
using Wizards.SaveSystem;

[CreateAssetMenu(menuName = "Abilities/Liv Quickshot")]
public class LivQuickshot: PredictedShootWizard
{
    [Header("Liv Quickshot")]
    public int maxAttacksPerTurn;
    Person reactionTarget;
    int loadedReactionID;
    

    public override void OnInstantiateForPerson()
    {
        // Each listener added here has a matching removal in OnDestroy; both lists have to stay
        // the same.
        Managers.Message.StartListening<AbilitySO.AbilityUse>("PreviewAbilityUse", PreviewReaction);
        Managers.Message.StartListening<AbilitySO>("WizardAbilityUsed", TriggerReaction);
        Managers.Message.StartListening("NewWizardSelected", NewWizardSelected);
    }

    void OnDestroy()
    {
        Managers.Message.StopListening<AbilitySO.AbilityUse>("PreviewAbilityUse", PreviewReaction);
        Managers.Message.StopListening<AbilitySO>("WizardAbilityUsed", TriggerReaction);
        Managers.Message.StopListening("NewWizardSelected", NewWizardSelected);
    }

    //used for preview OFFense
    void PreviewReaction(AbilitySO.AbilityUse use)
    {
        // Dead users, dogs and a dead owner are ignored.
        if(use.user != null && use.user.Alive() && (!use.user.IsDog()) && user.Alive())
        {
            if(Dev.ShooterCanHitVictimFrom(user, use.user, user.gridPosition))
            {
                if(use.abilityClassName == "TakeCover") //Special case to account for taking cover reaction
                {
                    // Taking cover only counts as retaliation if the wizard's tile is not in cover
                    // from this user.
                    if(!Dev.PositionIsInCoverFrom(use.user.gridPosition, user.gridPosition))
                    {
                        previewRetaliationTarget = use.user;
                    }
                }
                else
                {
                    previewRetaliationTarget = use.user;
                }
            }
            else
            {
                previewCantSeeVictim = use.user;
            }
        }
    }

    //Use for Actual Offense
    //Has to trigger on anything forward-facing to prevent the projectile from missing
    void TriggerReaction(AbilitySO so)
    {
        // Only wizards become reaction targets, and only while this user still has shots.
        if(AnyShotsLeft() && so.user is Wizard)
        {
            reactionTarget = so.user;
        }
    }


    void NewWizardSelected()
    {
        //Update the plan according to the new selected wizard
        if(user != null)
        {
            UpdatePlan();
        }
    }


    public override bool NeedToReact()
    {
        return reactionTarget != null;
    }

    public override void CancelReaction()
    {
        reactionTarget = null;
    }

    public override void PerformReaction()
    {
        UpdatePlan();
        // If the plan fails, only a LivKennedyBoss user moves; other users do nothing.
        if(PlanIsValid())
        {
            firingAsReaction = true;
            StartAction(plannedTarget.gridPosition);

        }
        else
        {
            LivKennedyBoss liv = user as LivKennedyBoss;
            if(liv!=null)
            {
                liv.MoveSomewhere();
            }
        }
        // Cleared in both cases, so each reaction needs a new trigger.
        reactionTarget = null;
    }

    bool AnyShotsLeft()
    {
        return user.conditions.GetConditionCount("AttacksRemaining") > 0;
    }

    public override bool PlanIsValid()
    {
        // A plan also fails while the user stands on corridor floor.
        return base.PlanIsValid() && AnyShotsLeft() && !Dev.PositionIsCorridorFloor(user.gridPosition);
    }

    
    public override GridPosition FindBestTargetPosition(GridPosition _fromPosition)
    {
        if(AnyShotsLeft())
        {
            Person bestTarget = reactionTarget;
            // The reaction target comes first, but only if it can still be targeted from this
            // tile; otherwise the selector chooses.
            if(bestTarget == null || !CanTargetPositionFrom(bestTarget.gridPosition, _fromPosition))
                bestTarget = targetSelector.FindBestTarget(user, this);
            if(bestTarget == null)
            {
                return GridPosition.NullGridPosition;
            }
            return bestTarget.gridPosition;
        }
        else
        {
            return GridPosition.NullGridPosition;
        }
    }

    public override void Update()
    {
        base.Update();
    }

    public override void CommitAbility(GridPosition _position)
    {
        base.CommitAbility(_position);
        PayForAbilityUse();
        //Need this here for reactions.
        plannedTarget = null;
        reactionTarget = null;

        user.conditions.ClearCondition("AttacksRemaining");
        // Example: with maxAttacksPerTurn 2 the count is 2 after commit, and GameplayEffect then
        // drops it to 1.
        user.conditions.AddCondition("AttacksRemaining", maxAttacksPerTurn);
    }

    protected override void GameplayEffect(GridPosition _position)
    {
        base.GameplayEffect(_position);
        user.conditions.ChangeConditionCount("AttacksRemaining", -1); //Do this at gameplay effect instead of commit because it might change targets mid preemt
    }
    
    public override void SaveData(IDataBlockRecorder _writer)
    {
        base.SaveData(_writer);
        if(reactionTarget != null)
        {
            // Written only when a target exists; on load a missing key gives -1.
            _writer.WriteData(AbilityClassName + "ReactionTarget", reactionTarget.InstanceID);
        }
    }
    public override void LoadData(DataBlock data)
    {
        base.LoadData(data);
        loadedReactionID = data.GetIntValueOrDefault(AbilityClassName + "ReactionTarget", -1);
    }
    public override void FinishLoadingData()
    {
        base.FinishLoadingData();
        // Resolved here rather than in LoadData, once people can be looked up by instance ID.
        reactionTarget = Lists.GetPersonByInstanceID(loadedReactionID);
    }
}
