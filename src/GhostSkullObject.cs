/*
 * Projectile that replays a precomputed bounced path. Each physics step adds speed to
 * distanceTraveled, hits every queued victim whose recorded distance has been reached, steps past
 * finished segments, and places itself by interpolating along the current one. peopleToHit and
 * distancesOfTargets are parallel lists read in order through victimIndex. The projectile destroys
 * itself at the end of the path or on Rewind or LevelComplete messages, and it signals the turn
 * system while victims remain.
 */
using System.Collections.Generic;
using UnityEngine;
using Wizards.People;
public class GhostSkullObject : MonoBehaviour
{
    public List<TargetableObject> peopleToHit;
    public List<float> distancesOfTargets;
    public int damage;
    public int knockback;
    public float speed;
    public bool dizzying;
    public Person owner;
    public AudioClip impactSound;
    public GameObject victimPFX;
    public List<Vector3> pathPoints;
    /// <summary>
    /// Start point of the current segment; the segment runs to pathIndex + 1.
    /// </summary>
    int pathIndex;
    float distanceTraveled;
    /// <summary>
    /// Path distance at which the current segment begins.
    /// </summary>
    float lastPointDistance;
    int victimIndex;
    /// <summary>
    /// Records who has been hit, so a repeat hit on the same object is detected and enemies are
    /// counted once.
    /// </summary>
    HashSet<TargetableObject> alreadyHit;
    int enemyHitCount;

    public bool penetratesArmour;
    private void Start()
    {
        Managers.Message.StartListening("Rewind", DestroyMe);
        Managers.Message.StartListening("LevelComplete", DestroyMe);
        pathIndex = 0;
        distanceTraveled = 0;
        lastPointDistance = 0;
        victimIndex = 0;
        alreadyHit = new HashSet<TargetableObject>();
        enemyHitCount = 0;
    }

    void DestroyMe()
    {
        Managers.Message.StopListening("Rewind", DestroyMe);
        Managers.Message.StopListening("LevelComplete", DestroyMe);
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    void HitVictims()
    {
        // Consumes entries in list order, stopping at the first one still ahead of the projectile.
        while (victimIndex < distancesOfTargets.Count
                && distancesOfTargets[victimIndex] <= distanceTraveled)
        {
            TargetableObject victim = peopleToHit[victimIndex];
            if (victim != null)
            {

                var victimPerson = victim as Person;
                bool hitThis = false;
                bool alreadyHitThisPerson = false;
                // Non-Person targets are always hit; people only while alive.
                if (victimPerson == null || victimPerson.Alive())
                {
                    hitThis = true;
                    alreadyHitThisPerson = alreadyHit.Contains(victim);
                    alreadyHit.Add(victim);
                    Dev.Log("GhostBounceDouble", "Hitting", victim.displayName);
                    // Knockback comes from the start of the current segment, not from the shooter.
                    victim.TakeDamageAndKnockback(damage, knockback, pathPoints[pathIndex].AsGridPosition(), owner, penetratesArmour);
                    Dev.InstantiateOrPool(victimPFX, victim.transform.position + Dev.bulletOffset, transform.rotation);
                    Managers.Sound.PlaySound(impactSound, SoundType.Gameplay);
                }
                // A second hit on the same object sets an achievement.
                if (hitThis && alreadyHitThisPerson)
                {
                    Managers.Steam.SetAchievement("ACH_BOTH_WAYS");
                }

                if (hitThis && victimPerson != null)
                {
                    if (dizzying)
                    {
                        victimPerson.conditions.AddCondition("Unsteady");
                    }
                    // Enemies count only on their first hit, and the achievement is set exactly
                    // when the count reaches six.
                    if (victimPerson.allegiance == Allegiance.Enemies && !alreadyHitThisPerson)
                    {
                        enemyHitCount++;
                        if (enemyHitCount == 6)
                        {

                            Managers.Steam.SetAchievement("ACH_SIX_SHOOTER");
                        }


                    }
                }
            }
            victimIndex++;
        }
    }
    private void Update()
    {
        // Keeps the turn waiting while queued hits remain.
        if (victimIndex < peopleToHit.Count)
        {
            Managers.Turn.UnitIsActingSignal();
        }
    }
    void FixedUpdate()
    {
        // Inside FixedUpdate, Time.deltaTime returns the fixed step.
        distanceTraveled += speed * Time.deltaTime;

        HitVictims();


        Vector3 lastPos = transform.position;
        float distBetweenThisPoint = Vector3.Distance(pathPoints[pathIndex], pathPoints[pathIndex + 1]);
        // One step can cross several segments, and windows are broken along each crossed leg.
        // Example: segments 4 and 6 long with distanceTraveled 5 end with pathIndex 1,
        // lastPointDistance 4 and proportion (5-4)/6.
        while (distanceTraveled > lastPointDistance + distBetweenThisPoint)
        {
            Dev.BreakWindowsBetweenGroundPositions(lastPos, pathPoints[pathIndex + 1]);

            lastPos = pathPoints[pathIndex + 1];

            lastPointDistance += distBetweenThisPoint;
            pathIndex++;
            // With n points there are n-1 segments, so passing the last point destroys the
            // projectile.
            if (pathIndex >= pathPoints.Count - 1)
            {
                DestroyMe();
                return;
            }
            distBetweenThisPoint = Vector3.Distance(pathPoints[pathIndex], pathPoints[pathIndex + 1]);
        }


        float distanceTraveledBetweenThesePoints = distanceTraveled - lastPointDistance;
        float proportionBetween = distanceTraveledBetweenThesePoints / distBetweenThisPoint;
        transform.position = Vector3.Lerp(pathPoints[pathIndex], pathPoints[pathIndex + 1], proportionBetween);

        transform.rotation = Quaternion.LookRotation(pathPoints[pathIndex + 1] - pathPoints[pathIndex]);

        // Covers the partial leg from the last crossed point to the new position.
        Dev.BreakWindowsBetweenGroundPositions(lastPos, transform.position);
    }
}
