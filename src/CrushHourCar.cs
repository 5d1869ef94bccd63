/*
 * A pooled projectile that moves each physics step along directionVector at speed. Whenever its
 * grid tile changes, it hits every living target on that tile or sideExtent tiles to either side,
 * unless the target is on targetsToIgnore. A hit applies damage and knockback, slows time, plays
 * the impact sound and adds the target to the ignore list, so each target is hit once per run.
 * While in bounds the car signals that a unit is acting, and after 5 seconds out of bounds it
 * returns to the pool. EnableObject resets its state for reuse and subscribes to Rewind and
 * LevelComplete, and DisableObject unsubscribes.
 */
using System.Collections.Generic;
using UnityEngine;
using Wizards;
using Wizards.People;
using TMPro;

public class CrushHourCar : MonoBehaviour, PoolableObject
{
    public PoolableObject createdFrom { get; set; }
    public int speed;
    public AudioClip impactSound;

    [HideInInspector]
    public int damage;
    [HideInInspector]
    public int knockback;
    [HideInInspector]
    public Vector3 directionVector;

    private int sideExtent = 1; //we could compare to 1 more accurately, but we place cars w/ 0.1 extra width specifically
    //to make sure they land on tiles

    GridPosition lastPosition;
    Animator animator;

    /// <summary>
    /// Targets that the car must not hit. CrushHour adds the caster to it, and every target hit is
    /// added too.
    /// </summary>
    public List<TargetableObject> targetsToIgnore = new List<TargetableObject>();
    public Person owner;


    private float secondsTilDestroy = 5f;

    private void Awake()
    {
        animator = GetComponentInChildren<Animator>();
    }

    private void FixedUpdate()
    {
        // The car moves at speed tiles per second along directionVector, which CrushHour sets to a
        // single cardinal step.
        transform.position += speed * directionVector * Time.fixedDeltaTime;

        GridPosition currentPosition = transform.position.AsGridPosition();

        // Hits are checked only on frames when the rounded tile changes, so a target is tested
        // once per tile crossed.
        if(currentPosition != lastPosition)
        {
            lastPosition = currentPosition;
            {
                List<GridPosition> hitPositions = new List<GridPosition>();
                // The lateral offset is the travel direction with its components swapped, which
                // runs perpendicular to the car's path.
                GridPosition lateralVector = directionVector.AsGridPosition().Swapped();
                GridPosition lateralExtent = sideExtent * lateralVector;
                hitPositions.Add(currentPosition);
                hitPositions.Add(currentPosition + lateralExtent);
                hitPositions.Add(currentPosition - lateralExtent);

                foreach(TargetableObject target in Lists.Targets)
                {
                    if(target.Alive() && hitPositions.Contains(target.transform.position.AsGridPosition()) && !targetsToIgnore.Contains(target))
                    {
                        Person person = target as Person;
                        if(person != null)
                        {
                            Managers.Message.SendMessage("GhostCarHit", target);
                            if (person.classSO.character == CharacterNames.Pyromancer)
                            {
                                Managers.Steam.SetAchievement("ACH_PYRO_GHOSTCAR");
                            }
                            else if (person.classSO.character == CharacterNames.Warlock)
                            {
                                Managers.Steam.SetAchievement("ACH_JAYWALK");
                            }
                        }
                        Managers.Time.ChangeTimeScale(0.1f, 0.1f, 0.5f, 0.02f);
                        // The source point passed is one step behind the target along the car's
                        // path, and the caster is credited as owner.
                        target.TakeDamageAndKnockback(damage, knockback, target.transform.position - directionVector, owner);
                        // Adding the target here stops it from being hit again on later tiles of
                        // the same run.
                        targetsToIgnore.Add(target);
                        Managers.Sound.PlaySound(impactSound, SoundType.Gameplay);
                    }
                }
            }
        }
        
        if(!Managers.Level.PositionIsInLevelBounds(transform.position))
        {
            // Once outside the level bounds, the car counts down and returns to the pool when the
            // timer reaches zero.
            secondsTilDestroy -= Time.fixedDeltaTime;
            if (secondsTilDestroy <= 0)
            {
                DestroyMe();
            }
        }
        else
        {
            // Each step while in bounds signals that a unit is acting.
            Managers.Turn.UnitIsActingSignal();
        }
    }

    private void DestroyMe()
    {
        Dev.PoolIfPossible(this);
    }

    public void EnableObject()
    {
        gameObject.SetActive(true);
        animator.SetTrigger("reset");
        animator.SetInteger("crushloop", Random.Range(0, 3));
        // Clearing lastPosition makes the first step after reuse always register as a new tile.
        lastPosition = null;
        targetsToIgnore.Clear();
        // Resets the timer to its starting value so a reused car gets the full time out of bounds
        // again.
        secondsTilDestroy = 5f;
        // Rewind and LevelComplete both send the car back to the pool straight away. DisableObject
        // removes these listeners.
        Managers.Message.StartListening("Rewind", DestroyMe);
        Managers.Message.StartListening("LevelComplete", DestroyMe);
    }

    public void DisableObject()
    {
        gameObject.SetActive(false);
        Managers.Message.StopListening("Rewind", DestroyMe);
        Managers.Message.StopListening("LevelComplete", DestroyMe);
    }


}
