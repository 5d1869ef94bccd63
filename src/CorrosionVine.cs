/*
 * A tether ability. Using it on a living person the user can hit stores that person as target and
 * spawns a vine LineRenderer. While a target is held, the ability is shown as "Disengage", stays
 * available and is used as soon as it is selected. Each Update while grasping re-applies
 * conditionToApply to the target and redraws the vine from the user's muzzle to the target, and it
 * disengages once the target can no longer be targeted. Committing again while grasping disengages
 * instead of firing. The target is saved by InstanceID and resolved back to a Person in
 * FinishLoadingData.
 */
using UnityEngine;
using Wizards;
using Wizards.People;
using UnityEngine.Serialization;
using Wizards.SaveSystem;

[CreateAssetMenu(menuName = "Abilities/Corrosion Vine")]
public class CorrosionVine : AbilitySO
{
    [FormerlySerializedAs("previewBeamPrefab")]
    public GameObject vinePrefab;
    /// <summary>
    /// Holds the live vine while one exists and is null otherwise. CreateVine and ClearVine keep at
    /// most one vine alive.
    /// </summary>
    LineRenderer vineLine;
    public Condition conditionToApply;
    public Person target;
    /// <summary>
    /// Keeps the saved InstanceID between LoadData and FinishLoadingData. It is -1 when nothing was
    /// saved.
    /// </summary>
    int _loadedTargetID = 0;


    public override string GetDisplayName
    {
        get
        {
            if (Grasping())
            {
                Dev.Log("Disengage", "returning disengage");
                return "Disengage";
            }
            else
            {
                Dev.Log("Disengage", "returning normal");
                return displayName;
            }
        }
    }

    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _sourcePosition)
    {
        //special case for disengaging
        if (Grasping() && _targetPosition == _sourcePosition)
        {
            return true;
        }


        Person targetPerson = Dev.LivingPersonAtPosition(_targetPosition);

        if (targetPerson == null)
        {
            return false;
        }
        else
        {
            return Dev.ShooterCanHitVictimFrom(user, targetPerson, _sourcePosition);
        }
    }

    public override void CommitAbility(GridPosition _position)
    {
        // A second commit while grasping releases the target instead of running the base commit,
        // so the target is not replaced.
        if (Grasping())
        {
                PlayImmediateSound();
            Disengage();
        }
        else
        {
                PlayUseSound();
            base.CommitAbility(_position);
        }
    }

    protected override void GameplayEffect(GridPosition _position)
    {
        target = Dev.LivingPersonAtPosition(_position);
        if (target != null)
        {
            CreateVine();        
        }
    }


    void OnDestroy()
    {
        ClearVine();
    }


    public override void Update()
    {
        base.Update();
        
        if (Grasping())
        {
            // While grasping, the ability is used as soon as it is selected, so choosing it acts
            // as an immediate disengage.
            useImmediatelyWhenSelected = true;

            if (vineLine == null)
            {
                // Rebuilds a missing vine. For example, FinishLoadingData restores target without
                // creating one.
                CreateVine();
            }

            if (CanTargetPosition(target.gridPosition))
            {
                // Runs every Update while the tether holds, so the condition is re-applied
                // continuously rather than once.
                target.conditions.AddCondition(conditionToApply.SaveName, 1);
                Dev.Log("Corroding", "added condition, has it?", target.conditions.HasCondition(conditionToApply.SaveName), Managers.Turn.frame);
                vineLine.SetPosition(0, user.myArtPrefab.muzzle.transform.position);
                vineLine.SetPosition(1, target.transform.position + Dev.bulletOffset);
            }
            else
            {
                // The tether breaks as soon as the targeting check on the target's tile fails.
                Disengage();
            }
        }
        else
        {
            useImmediatelyWhenSelected = false;
            
            ClearVine();
        }
    }

    private void Disengage()
    {
        // Drops the target and its vine, and sets the user's turnCompleted back to false.
        user.turnCompleted = false;
        target = null;
        ClearVine();
    }

    bool Grasping()
    {
        return target != null;
    }
    
    public override bool IsAvailable()
    {
        if (Grasping())
        {
            return true;
        }
        else
        {
            return base.IsAvailable();
        }
    }

    void CreateVine()
    {
        ClearVine();
        vineLine = Instantiate(vinePrefab, user.transform).GetComponent<LineRenderer>();
        
    }
    void ClearVine()
    {
        if (vineLine != null)
        {
            Destroy(vineLine.gameObject);
            vineLine = null;
        }
    }

    public override void LoadData(DataBlock _data)
    {
        base.LoadData(_data);
        _loadedTargetID = _data.GetIntValueOrDefault(AbilityClassName + "target", -1);       
    }

    public override void FinishLoadingData()
    {
        base.FinishLoadingData();
        target = null;
        // Only IDs above 0 are resolved. The -1 default and the initial 0 both leave target null.
        if (_loadedTargetID > 0)
        {
            target = Lists.GetPersonByInstanceID(_loadedTargetID);
        }
    }

    public override void SaveData(IDataBlockRecorder _writer)
    {
        base.SaveData(_writer);
        if (target != null)
        {
            // The key is written only while grasping. A missing key loads as -1, meaning no
            // target.
            _writer.WriteData(AbilityClassName + "target", target.InstanceID);
        }
    }

}
