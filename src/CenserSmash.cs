/*
 * Melee strike on a solid target other than the user within melee reach. On effect it breaks
 * windows between user and target, deals damage and knockback from the user's position, briefly
 * changes the time scale, applies conditionToApply when the target is a Person, and shakes the
 * screen in proportion to damage.
 */
using UnityEngine;
using Wizards.People;

[CreateAssetMenu(menuName = "Abilities/Censer Smash")]
public class CenserSmash : AbilitySO
{
    public Condition conditionToApply;
    
    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        // A user cannot target its own tile.
        if (_targetPosition == _fromPosition)
        {
            return false;
        }

        TargetableObject target = Dev.SolidTargetAtPosition(_targetPosition);
        return IsAvailable() && 
            target != null &&
            target != user &&
            Dev.CanMeleeFromAndTo(_fromPosition, _targetPosition);
    }

    public override bool IsAvailable()
    {
        // Records why the ability is unavailable before the base class decides.
        LogWhyNotAvailable("CenserAvailable");
        return base.IsAvailable();
    }

    protected override void GameplayEffect(GridPosition _position)
    {
        Dev.Log("CenserSounds", "censer slam playing impactSound");
        Dev.BreakWindowsBetweenGroundPositions(user.gridPosition, _position);
        user.PlaySound(impactSound);

        TargetableObject target = Dev.SolidTargetAtPosition(_position);
        if (target != null)
        {
            target.TakeDamageAndKnockback(damage, knockback, user.transform.position, user);
        }

        Managers.Time.ChangeTimeScale(.005f, .5f, 7, 0.05f);
        Person _person = target as Person;
        if (conditionToApply != null && _person != null)
        {
            _person.conditions.AddCondition(conditionToApply.SaveName);
        }
        CreateImpactEffectAt(_position);

        Managers.Turn.UnitIsActingFor(0.15f);
        // Shake is half the damage, e.g. damage 6 gives 3.
        screenShakeAmount = damage * .5f;
        ScreenshakeOnUse();
    }

    protected override void StartAction(GridPosition _position)
    {
        base.StartAction(_position);
        user.InstantFacePosition(_position);
        PlayUseSound();
        TriggerAnimation();
        CreateMuzzleFlash();
    }
}
