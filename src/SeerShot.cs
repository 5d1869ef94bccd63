/*
 * Fires a line-of-sight beam attack in timed bursts and also provides reactive Supporting Fire.
 * When another unit reports a "StandardShotFired" message, SympathyShotAt may store a pending
 * target. NeedToReact then reports that target, and PerformReaction later shoots it and clears it.
 * PreviewSympathyShotAt applies the same eligibility rules to "PreviewStandardShot" messages, but
 * only aims the user's sight beam at the predicted target. During a burst, FixedUpdate counts time
 * between shots, and GameplayEffect advances the shot counter and resets the timer.
 */
using System.Linq;
using UnityEngine;
using Wizards;
using Wizards.People;
using Wizards.SaveSystem;

[CreateAssetMenu(menuName = "Abilities/Seer Shot")]
public class SeerShot : AbilitySO, IReactionAbility, ILineOfSightAbility
{
    /// <summary>
    /// Shots per burst; only the last one deals damage.
    /// </summary>
    public int numberOfShots = 2;
    public float secondsBetweenShots = .5f;
    /// <summary>
    /// -1 means no burst is in progress; any other value is seconds since the previous shot of the
    /// current burst.
    /// </summary>
    private float secondsSinceLastShot = -1f;
    [Header("Seer Shot")]
    public GameObject beamObject;

    /// <summary>
    /// Index of the next shot in the current burst, reset to 0 when the burst ends.
    /// </summary>
    int shotsFired = 0;
    /// <summary>
    /// Reset to 1 each turn by StartOfTurn if the user has the SupportingFire perk, spent by
    /// PerformReaction, and saved with the game.
    /// </summary>
    public int supportingFireUsesLeftThisTurn = 0;

    /// <summary>
    /// Non-null means a reaction is owed; NeedToReact reads it, and PerformReaction and
    /// CancelReaction clear it.
    /// </summary>
    public TargetableObject pendingSympathyShotOn = null;

    // Achievement - be shot first then shoot BadZan directly
    public bool pendingShotAchievement = false;

    public AudioClip shotSoundWhenBoosted;
    public GameObject beamWhenBoosted;

    /// <summary>
    /// Line of sight starts at the user's tile and is blocked by targets, cover and shields.
    /// </summary>
    public bool useLineOfSight
    {
        get
        { return true; }
    }
    public bool blockedByTargets
    {
        get
        { return true; }
    }
    public bool blockedByCover
    {
        get
        { return true; }
    }
    public bool blockedByShields
    {
        get
        { return true; }
    }
    public GridPosition lineOfSightSource
    {
        get
        { return user.gridPosition; }
    }

    /// <summary>
    /// The listeners added here must be removed in OnDestroy, or a destroyed instance would keep
    /// receiving messages.
    /// </summary>
    public override void OnInstantiateForPerson()
    {
        Managers.Message.StartListening<TargetableObject>("StandardShotFired", SympathyShotAt);
        Managers.Message.StartListening<TargetDamageInfo>("PreviewStandardShot", PreviewSympathyShotAt);
        Dev.Log("Sympathy", "listening for message");
    }
    private void OnDestroy()
    {
        Managers.Message.StopListening<TargetableObject>("StandardShotFired", SympathyShotAt);
        Managers.Message.StopListening<TargetDamageInfo>("PreviewStandardShot", PreviewSympathyShotAt);
    }

    /// <summary>
    /// Only a user with the SupportingFire perk gets a use; otherwise the count from earlier turns
    /// stays as it was.
    /// </summary>
    public override void StartOfTurn()
    {
        base.StartOfTurn();
        if (user.HasSpecialPerk("SupportingFire"))
        {
            supportingFireUsesLeftThisTurn = 1;
        }
    }

    /// <summary>
    /// Eligible when a use is left, the InfiniteSupportingFire perk is present, or BadZan is the
    /// last wizard to act or is the user. The user must also not have been the last to act, must be
    /// able to act and must not be neutralised. If BadZan is involved, the shooter becomes the
    /// target. Otherwise the shot's own target does, and the achievement flag is set only when the
    /// user is an illusion Wizard and the shooter's character is NavySeer.
    /// </summary>
    void SympathyShotAt(TargetableObject _target)
    {
        Dev.Log("Unsupportive", "SympathyShotAt");

        //should achievement count me
        if ((supportingFireUsesLeftThisTurn > 0 || user.HasSpecialPerk("InfiniteSupportingFire") || ValidForUnsupportiveFire(Managers.Turn.lastWizardToAct)))
        {
            //should achievement count me
            Dev.Log("Unsupportive", "hasperk");
            if (Managers.Turn.lastWizardToAct != user && user.IsAbleToAct() && !IsNeutralised() && user.CanUseAbility(this))
            {
                //should achievement count me
                Dev.Log("Unsupportive", "not me, able to act");
                if (ValidForUnsupportiveFire(Managers.Turn.lastWizardToAct))
                {
                    pendingSympathyShotOn = Managers.Turn.lastWizardToAct;
                    pendingShotAchievement = false;
                }
                else
                {
                    pendingSympathyShotOn = _target;
                    pendingShotAchievement = false; //assume false until proven otherwise

                    // check achievement conditions
                    Wizard me = user as Wizard;
                    if (me != null && me.illusion && Managers.Turn.lastWizardToAct != null && Managers.Turn.lastWizardToAct.classSO.character == CharacterNames.NavySeer)
                    {
                        pendingShotAchievement = true;
                    }
                }
            }
        }

        Dev.Log("Sympathy", "ability triggered");
    }
    /// <summary>
    /// Uses the same gates as SympathyShotAt, with the previewed attacker in place of the last
    /// wizard to act. A non-BadZan victim is predicted only if it is a Person, and only the sight
    /// beam changes; no pending state is stored.
    /// </summary>
    void PreviewSympathyShotAt(TargetDamageInfo _target)
    {
        TargetableObject predShotTarget = null;
        Dev.Log("Unsupportive", "SympathyShotAt");

        //should achievement count me
        if ((supportingFireUsesLeftThisTurn > 0 || user.HasSpecialPerk("InfiniteSupportingFire") || ValidForUnsupportiveFire(_target.attacker)))
        {
            //should achievement count me
            Dev.Log("Unsupportive", "hasperk");
            if (_target.attacker != user && user.IsAbleToAct() && !IsNeutralised() && user.CanUseAbility(this))
            {
                //should achievement count me
                Dev.Log("Unsupportive", "not me, able to act");
                if (ValidForUnsupportiveFire(_target.attacker))
                {
                    predShotTarget = _target.attacker;
                }
                else
                {
                    if (_target.victim is Wizards.People.Person)
                        predShotTarget = _target.victim;
                }
            }
        }

        Dev.Log("Sympathy", "ability triggered");


        if (predShotTarget != null)
        {
            user.SightBeam.SetFromAndTo(user.gridPosition, predShotTarget.gridPosition, blockedByTargets, blockedByCover, blockedByShields);
        }
    }

    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        return CouldTargetPositionFrom(_targetPosition, _fromPosition, false);
    }

    /// <summary>
    /// The sympathy flag skips the IsAvailable check so a reaction can fire outside the normal
    /// ability flow. A solid target other than the user must still be hittable from the given
    /// position.
    /// </summary>
    public bool CouldTargetPositionFrom(GridPosition _targetPosition, GridPosition _fromPosition, bool _isSympathyShotCheck)
    {
        bool isAvailable = IsAvailable() || _isSympathyShotCheck; //only available for supporting fire if sympathy shot, ignore if true

        TargetableObject target = Dev.SolidTargetAtPosition(_targetPosition);

        if (target != null && target != user && isAvailable)
        {
            Dev.Log("CoverChecks", target.name, "cover:", Dev.PositionIsInCoverFrom(_targetPosition, _fromPosition).ToString());

            return Dev.ShooterCanHitVictimFrom(user, target, _fromPosition);
        }

        return false;
    }
    /// <summary>
    /// Ignores sight lines and only needs the ability to be available and a solid target other than
    /// the user at the position.
    /// </summary>
    public bool CanTargetPositionWithoutLineOfSight(GridPosition _targetPosition, GridPosition _fromPosition)
    {
        if (IsAvailable())
        {
            var target = Dev.SolidTargetAtPosition(_targetPosition);
            return target != null && target != user;
        }
        return false;
    }

    protected override void StartAction(GridPosition _position)
    {
        base.StartAction(_position);

        user.InstantFacePosition(_position);

        //trigger animation
        TriggerAnimation();
    }

    /// <summary>
    /// With the timer at -1 and secondsBetweenShots at 0.5, nothing fires. After a shot, the timer
    /// restarts at 0 and the next shot fires once it reaches 0.5.
    /// </summary>
    public override void FixedUpdate()
    {
        base.FixedUpdate();
        // Update time since last shot if it has one
        if (secondsSinceLastShot != -1)
        {
            secondsSinceLastShot += Time.fixedDeltaTime;
        }
        // If it's time to shoot this shot, shoot it
        if (secondsSinceLastShot >= secondsBetweenShots)
        {
            GameplayEffect(activatePosition);
        }
    }

    /// <summary>
    /// The time-scale change runs even when nothing is hit, and shotsFired still advances, so a
    /// burst always ends after numberOfShots calls.
    /// </summary>
    protected override void GameplayEffect(GridPosition _position)
    {
        // Is there anything there to hit?
        TargetableObject target = Dev.SolidTargetAtPosition(_position);
        Managers.Time.ChangeTimeScale(0.7f, 0.2f, 0.3f);
        if (target != null)
        {
            // With numberOfShots = 2, damage lands only when shotsFired is 1; the first shot is
            // visual only.
            if (shotsFired == numberOfShots - 1)
            {
                target.TakeDamageAndKnockback(damage, knockback, user.transform.position, user);
            }

            CreateMuzzleFlash();
            CreateImpactEffectAt(target.gridPosition);

            // Make target if any take armour damage.
            Managers.Effects.CreateArmourImpactIfRelevant(target, user.transform.position, this.damage);

            // Break windows between spaces
            Dev.BreakWindowsBetweenGroundPositions(user.gridPosition, _position);

            // The ProgressKnockbackPerk swaps in the boosted beam prefab here and the boosted
            // sound further down.
            GameObject beamPrefab = beamObject;

            if (user.HasPerk<Wizards.Perks.ProgressKnockbackPerk>())
            {
                beamPrefab = beamWhenBoosted;
            }

            // Create beam 
            LineRenderer beam = Managers.Effects.CreateBeamFromGameObjectToPosition(beamPrefab, user.myMuzzle, _position.AsVector3() + Dev.bulletOffset);

            beam.enabled = true;
            beam.SetPosition(0, user.myMuzzle.transform.position);
            // Jitters the beam's end point by up to 0.1 units on each axis so repeated shots do
            // not look identical.
            float lightningNoise = .1f;
            Vector3 randOffset = new Vector3(Random.Range(-lightningNoise, lightningNoise), Random.Range(-lightningNoise, lightningNoise), Random.Range(-lightningNoise, lightningNoise));
            beam.SetPosition(1, _position.AsVector3() + Dev.bulletOffset + randOffset);

            //play sound
            if(user.HasPerk<Wizards.Perks.ProgressKnockbackPerk>())
            Managers.Sound.PlaySound(shotSoundWhenBoosted, user.transform.position);
            else
            PlayUseSound();

            ScreenshakeOnUse();

            // knockback
            Managers.Camera.ScreenJolt(_position.AsVector3() - user.transform.position, 1, .3f);
        }

        // END last shot

        shotsFired++;
        // Restarting the timer at 0 lets FixedUpdate fire the next shot; setting -1 ends the
        // burst.
        if (shotsFired < numberOfShots)
        {
            // Wait for next shot
            secondsSinceLastShot = 0f;
        }
        else
        {
            // Trigger end of attack
            secondsSinceLastShot = -1;
            shotsFired = 0;
        }
    }

    /// <summary>
    /// Returns null when there is no targetSelector or it finds no target; the from-position is not
    /// used.
    /// </summary>
    public override GridPosition FindBestTargetPosition(GridPosition _fromPosition)
    {
        // Find target (simple: by health, regular: known casters, advanced: combos, expert: distance).
        if (targetSelector != null)
        {
            var bestTarget = targetSelector.FindBestTarget(user, this);
            if (bestTarget == null)
                return null;
            return bestTarget.gridPosition;
        }
        return null;
    }

    public bool NeedToReact()
    {
        return pendingSympathyShotOn != null;
    }

    public void CancelReaction()
    {
        pendingSympathyShotOn = null;
        pendingShotAchievement = false;
    }

    /// <summary>
    /// True when either the user or the given target is a BadZan; this lets BadZan-related shots
    /// through even with no uses left.
    /// </summary>
    bool ValidForUnsupportiveFire(TargetableObject _target)
    {
        return user is BadZan || _target is BadZan;
    }

    /// <summary>
    /// The target must be hostile or BadZan-related and hittable from the user's current tile. Uses
    /// are spent only when the shot is taken, and the pending target and achievement flag are
    /// cleared in every case.
    /// </summary>
    public void PerformReaction()
    {
        if (pendingSympathyShotOn != null && user.IsAbleToAct())
        {
            bool shouldShoot = false;
            if (user.GetHostileTargetsList().Contains(pendingSympathyShotOn) || ValidForUnsupportiveFire(pendingSympathyShotOn))
            {
                if (CouldTargetPositionFrom(pendingSympathyShotOn.gridPosition, user.gridPosition, true))
                {
                    shouldShoot = true;
                }
            }

            if (shouldShoot)
            {
                Managers.Events.SetColour(Color.green);
                Managers.Events.Log(user.displayName, "took a free shot at", pendingSympathyShotOn.displayName, "with Supporting Fire.");

                // Shoot!
                StartAction(pendingSympathyShotOn.gridPosition);

                supportingFireUsesLeftThisTurn--;

                if (pendingShotAchievement)
                {
                    Managers.Steam.SetAchievement("ACH_FALSE_PROPHET");
                }

                // Shooting BadZan sends one story message, and shooting a NavySeer sends the
                // other.
                if (pendingSympathyShotOn is BadZan)
                {
                    Managers.Message.SendMessage("ZanShootsBadZan");
                }
                else
                {
                    Person targetPerson = pendingSympathyShotOn as Person;
                    if (targetPerson != null && (targetPerson.classSO.character == CharacterNames.NavySeer))
                    {
                        Managers.Message.SendMessage("BadZanShootsZan");
                    }
                }
            }
            else
            {
                Managers.Events.SetColour(Color.grey);
                Managers.Events.Log(user.displayName, "didn't have a clear shot at the target to provide Supporting Fire.");
            }
        }
        pendingSympathyShotOn = null;
        pendingShotAchievement = false;
    }

    public override void SaveData(IDataBlockRecorder _writer)
    {
        base.SaveData(_writer);
        _writer.WriteData("supportingFireUsesLeftThisTurn", supportingFireUsesLeftThisTurn);
    }

    /// <summary>
    /// Older saves without the key load with 0 uses left.
    /// </summary>
    public override void LoadData(DataBlock _data)
    {
        base.LoadData(_data);
        this.supportingFireUsesLeftThisTurn = _data.GetIntValueOrDefault("supportingFireUsesLeftThisTurn", 0);
    }
}
