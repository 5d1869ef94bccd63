/*
 * Shooting ability that sends the user into cover after committing a shot. At action time it
 * stands the user up and holds the real shot until the stand-up has had time to finish. The
 * pending shot is kept in secondsWaitingToFire and waitingToFireOnPosition and counted down in
 * FixedUpdate.
 */
using UnityEngine;
using Wizards.People;
using Wizards.Effects;
using System.Linq;

[CreateAssetMenu(menuName = "Abilities/Predicted Shoot From Cover")]
public class PredictedShootFromCover : PredictedShootWizard
{
    /// <summary>
    /// -1 means no shot is pending; a positive value is the time left before the delayed shot.
    /// </summary>
    float secondsWaitingToFire = -1;
    GridPosition waitingToFireOnPosition = null;

    void ClearWaiting()
    {
        secondsWaitingToFire = -1;
        waitingToFireOnPosition = null;
    }

    public override void CommitAbility(GridPosition _position)
    {
        base.CommitAbility(_position);
        // Uses the first TakeCover ability on the user, and only if it can be used from the
        // current tile.
        TakeCover _takeCoverAbility = user.abilityInstanceList
             .Select(_ab => _ab as TakeCover).ExcludeNull().FirstOrDefault();
        if (_takeCoverAbility != null && _takeCoverAbility.CanBeUsedFrom(user.gridPosition))
        {
            _takeCoverAbility.CommitAbilityAtBestPosition();
        }
    }

    protected override void StartAction(GridPosition _position)
    {
        if (user.IsTakingCover() && _position != null)
        {
            user.StandUp();
            waitingToFireOnPosition = _position;
            TakeCover _takeCoverAbility = user.abilityInstanceList
                .Select(_ab => _ab as TakeCover).ExcludeNull().FirstOrDefault();
            // Waits the TakeCover action duration plus 0.1 seconds; for example, a duration of 0.5
            // gives a 0.6-second wait.
            secondsWaitingToFire = _takeCoverAbility.actionDuration + 0.1f;
        }
        else
        {
            base.StartAction(_position);
        }
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        if (secondsWaitingToFire > 0)
        {
            if (user.Alive())
            {
                // The acting signal is sent on every tick of the wait, so the turn treats the unit
                // as busy.
                Managers.Turn.UnitIsActingSignal();
                secondsWaitingToFire -= Time.fixedDeltaTime;
                if (secondsWaitingToFire <= 0)
                {
                    // Calls the base StartAction directly so the cover check in this override is
                    // not repeated.
                    base.StartAction(waitingToFireOnPosition);
                    ClearWaiting();
                }
            }
            else
            {
                // If the user dies while waiting, the shot is dropped.
                ClearWaiting();
            }
        }
    }
}
