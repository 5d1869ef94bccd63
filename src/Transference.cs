/*
 * Two-step ability. The first commit picks a protectee and creates a TransferenceObject marker;
 * the second picks a victim and runs the real use, after which GameplayEffect configures the
 * object with both targets. protectee, victim and myTransference are shared across Update,
 * CommitAbility and GameplayEffect, and Cancel clears the selection whenever the ability stops
 * being selected. While the object reports ready to go, the ability is unavailable.
 */
using UnityEngine;
using Wizards;
using Wizards.People;
using Wizards.Interactive;

[CreateAssetMenu(menuName = "Abilities/Transference")]
public class Transference : AbilitySO
{
    public GameObject transferencePrefab;

    /// <summary>
    /// Pending selections. Both are cleared by Cancel, after GameplayEffect configures the object,
    /// and after loading.
    /// </summary>
    TargetableObject protectee, victim;
    TransferenceObject myTransference;

    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        return Dev.SolidTargetAtPosition(_targetPosition) != null;
    }

    private void Cancel()
    {
        victim = null;
        protectee = null;
        // The object is reset only if it is not ready to go, so a transference already in effect
        // survives a cancel.
        if (myTransference != null && !myTransference.IsReadyToGo())
        {
            myTransference.Reset();
        }
    }

    public override void Update()
    {
        base.Update();

        if (user == null || user.SelectedAbility != this)
        {
            Cancel();
        }

        AbilityButton myButton = Managers.UI.GetButtonForAbility(this);
        if (myButton != null)
        {
            // Panels show only while this ability is selected, its button is visible, no use is
            // running and a target is still missing: the protectee panel first, then the victim
            // panel.
            if (user.SelectedAbility == this && (victim == null || protectee == null) && myButton.visible && !AbilityInProgress)
            {
                if (protectee == null)
                {
                    Managers.UI.transferencePanels.showProtecteePanelSignal = true;
                }
                else
                {
                    SignalAbilityUsePreview();  //Cause the VFX line of sight path rendering 
                    Managers.UI.transferencePanels.showVictimPanelSignal = true;
                }
            }
        }
    }

    public override void WizardPreviewUseOnPosition(GridPosition _targetPosition, GridPosition _sourcePosition)
    {
        base.WizardPreviewUseOnPosition(_targetPosition, _sourcePosition);

        //Draw targeting line
        if (CanTargetPosition(_targetPosition) && myTransference != null)
        {
            myTransference.lineDestinationSignal = _targetPosition.AsVector3();
        }
    }

    /// <summary>
    /// A transference object that reports ready to go blocks a new use.
    /// </summary>
    public override bool IsAvailable()
    {
        return
            base.IsAvailable()
            && (myTransference == null || !myTransference.IsReadyToGo());
    }

    /// <summary>
    /// The first call stores the protectee; the second stores the victim and, unless it equals the
    /// protectee, runs the base commit. Picking the same target twice cancels both picks.
    /// </summary>
    public override void CommitAbility(GridPosition _position)
    {
        bool commitSuccess = false;
        if (protectee == null)
        {
            protectee = Dev.SolidTargetAtPosition(_position);
            CreateTransferenceObjectIfNeeded();
            myTransference.SetProtecteeMarker(protectee);
        }
        else
        {
            victim = Dev.SolidTargetAtPosition(_position);
            //Player can't create a holding (pointless) transference on the same target
            if (victim == protectee)
            {
                Cancel();
            }
            else
            {
                base.CommitAbility(_position);
                commitSuccess = true;

                if (user.HasSpecialPerk("TransferenceGenius"))
                {
                    // Compare the protectee and victim targets
                    bool shouldRefund = false;

                    var protecteePerson = protectee as Person;
                    if (protecteePerson != null && protecteePerson.allegiance == Allegiance.Enemies)
                    {
                        shouldRefund = true;
                    }

                    // Compare the victim target
                    var victimPerson = victim as Person;
                    if (victimPerson != null && victimPerson.allegiance == Allegiance.Wizards)
                    {
                        shouldRefund = true;
                    }

                    Dev.Log("GeniusGrant", "protectee", protecteePerson, "victim", victimPerson, "refund", shouldRefund);
                    if (shouldRefund)
                    {
                        Managers.UI.ShowAnnotation(user, "Genius Grant: use refunded!", Managers.StatusItems["Mana"], Sentiment.neutral);
                        UsesRemaining++;
                    }
                }

                if (user.HasSpecialPerk("TransferenceUnsteady"))
                {
                    // Only enemy victims get Unsteady, with an amount of 1.
                    var unsteadyVictim = victim as Person;
                    if (unsteadyVictim != null && unsteadyVictim.allegiance == Allegiance.Enemies)
                    {
                        unsteadyVictim.conditions.AddCondition("Unsteady", 1);
                    }
                }
            }
        }

        //Ensure that command is not saved until transference is finished
        if (!commitSuccess)
        {
            Managers.Save.DeleteLastMoveState();
        }
    }

    protected override void StartAction(GridPosition _position)
    {
        base.StartAction(_position);

        user.InstantFacePosition(_position);
        PlayImmediateSound();
        TriggerAnimation();
    }

    /// <summary>
    /// Empty override: no targets are notified on use.
    /// </summary>
    protected override void NotifyTargets(GridPosition _position)
    {
    }

    void CreateTransferenceObjectIfNeeded()
    {
        if (myTransference == null)
        {
            myTransference = Instantiate(transferencePrefab, Managers.Level.levelContainer).GetComponent<TransferenceObject>();
        }
    }

    protected override void GameplayEffect(GridPosition _position)
    {
        PlayUseSound();

        // Both targets are needed; the object is created here too if the first step did not create
        // it.
        if (protectee != null && victim != null)
        {
            CreateTransferenceObjectIfNeeded();
            myTransference.Configure(protectee, victim, user);
        }

        //Start executing real transference
        victim = null;
        protectee = null;
        base.GameplayEffect(_position);
    }

    /// <summary>
    /// Lets other code attach an existing transference object.
    /// </summary>
    public void SetTransferenceObject(TransferenceObject _obj)
    {
        myTransference = _obj;
    }

    //Only really needs to happen when finishing level...
    public override void FinishLoadingData()
    {
        base.FinishLoadingData();
        victim = null;
        protectee = null;
    }
}
