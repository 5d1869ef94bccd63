/*
 * Drives a wizard-side scripted ally. During the wizard turn or the level intro it walks once to a
 * "LivDestination" marker. On arrival it collects every "LivTarget" marker and shoots them one at
 * a time, each time no unit is acting. When no targets remain, it takes cover once per turn and
 * deletes the last saved move state. murderMode overrides this and shoots the first living enemy
 * whenever nobody is acting; isStacked is cleared on the first move and saved.
 */
using System.Collections.Generic;
using UnityEngine;
using Wizards;
using Wizards.Dialog.Speech;
using Wizards.Interactive;
using Wizards.People;
using System.Linq;
using Wizards.SaveSystem;

public class LivKennedyNPC : NPC
{
    bool                        readyToShoot;
    bool                        triedToTakeCoverThisTurn;
    bool                        isStacked;
    public AudioClip moveSound;
    public bool                 murderMode;
    /// <summary>
    /// Filled in OnArrive and emptied one marker per shot in Update.
    /// </summary>
    List<ScriptingMarker>       targetMarkerList = new List<ScriptingMarker>();

    protected override void Awake()
    {
        base.Awake();
        isStacked = true;
    }

    public override IEnumerable<Person> GetHostileTargetsList(bool _excludeNonAITargets)
    {
        // Everything in Lists.Enemies counts as hostile, unlike the empty list the NPC base class
        // returns.
        return Lists.Enemies;
    }
    

    protected override void Update()
    {
        base.Update();

        if (Managers.Turn.IsWizardTurn() || Mode.LevelIntro())
        {
            if (!IsMoving)
            {
                ScriptingMarker marker = Lists.Markers.FirstOrDefault(_marker => _marker.type == "LivDestination");

                if (marker != null)
                {
                    Vector3      destination = marker.transform.position;

                    // Paths only when the destination is reachable and on a different cell.
                    // Disabling the marker takes it out of Lists.Markers through
                    // ScriptingMarker.OnDisable, so each destination is used once.
                    if (Dev.IsNavPathFromAndTo(transform.position, destination) && !Dev.SameGridPosition(transform.position, destination))
                    {
                        Managers.Time.LivMoveSlowmo();
                        PlaySound(moveSound);
                        PathfindToPositionIfPossible(destination);
                        marker.gameObject.SetActive(false);
                    }

                    // Instructions are paused while no speech script runs and unpaused after Liv
                    // takes cover.
                    if (Managers.Speech.currentScript == null && !Managers.Instructions.PauseInstructions)
                    {
                        Managers.Instructions.PauseInstructions = true;
                    }
                }

                if (readyToShoot && !Managers.Turn.GetUnitIsActing())
                {
                    if (targetMarkerList.Count > 0)
                    {
                        Dev.Log("LivAnim", "liv deciding to shoot a target");
                        // Uses the ability in slot 1 of the instance list, so the ability order on
                        // the character decides which attack fires.
                        AbilitySO _quickA = abilityInstanceList[1];
                        GridPosition    _targetPos = targetMarkerList[0].transform.position.AsGridPosition();
                        _quickA.CommitAbility(_targetPos);
                        Managers.Save.ClearPreview();
                        // Removing the front marker makes the next idle frame shoot the next
                        // target.
                        targetMarkerList.Remove(targetMarkerList[0]);
                    }
                    else 
                    {
                        // Reset in StartOfTurn, so cover is tried at most once per turn.
                        if (!triedToTakeCoverThisTurn)
                        {
                            if (physicalState != coverString && Mode.Game())
                            {
                                GetAbilityOfType<TakeCover>().CommitAbility(gridPosition);
                                Managers.Save.DeleteLastMoveState();
                                Managers.Save.ClearPreview();
                    
                                Dev.Log("LivNoRewind", "deleting save after cover");
                                
                                triedToTakeCoverThisTurn = true;

                                Managers.Speech.HandleMessage(GameSpeechManager.livArriveMessage);

                                if (Managers.Speech.currentScript == null && Managers.Instructions.PauseInstructions)
                                {
                                    Managers.Instructions.PauseInstructions = false;
                                }
                            }
                        }
                    }
                }
            }
        }

        if (IsMoving)
        {
            isStacked = false;
        }

        // Runs every frame whatever the turn, standing up before each shot attempt.
        if (murderMode)
        {
            Dev.Log("MurderMode", "Liv in murdermode");
            StandUp();
            Dev.Log("MurderMode", "physical state", physicalState);
            ShootAnEnemy();
        }
        
    
    }

    public void ShootAnEnemy()
    {
        if (!Managers.Turn.GetUnitIsActing())
        {
            Dev.Log("MurderMode", "Noone is acting, trying to shoot someone");
            AbilitySO _quickA = abilityInstanceList[1];
            // Takes the first living enemy in list order, not the nearest.
            Person anyEnemy = Lists.LivingPeopleOfAllegiance(Allegiance.Enemies).FirstOrDefault();
            if (anyEnemy != null)
            {
                Dev.Log("MurderMode", "anyEnemy != null)");
                _quickA.CommitAbility(anyEnemy.gridPosition);
            }
        }

    }

    protected          override bool          IsStacked()
    {
        return isStacked;
    }
    
    
    public static float MoveSpeedMultiplier = 6;

    /// <summary>
    /// The NavySeer line is chosen by the last person to act, not by _damageDealer. The death
    /// message plays only on the hit that takes health from above zero to zero or below.
    /// </summary>
    public override void TakeDamage(int _damage, Vector3 _sourcePosition, Person _damageDealer, bool _ignoreArmour = false)
    {
        bool _aliveBeforeDamage = (currentHealth > 0);
        
        if (_damage > 0 && Managers.Turn.lastPersonToAct.classSO.character == CharacterNames.NavySeer)
        {
                Managers.Speech.HandleMessage(GameSpeechManager.zanShotLivMessage);
        }
        
        base.TakeDamage(_damage, _sourcePosition, _damageDealer, _ignoreArmour);

        if ((currentHealth <= 0) && (_aliveBeforeDamage))
        {
            Managers.Speech.HandleMessage(GameSpeechManager.livDeadMessage);
        }
    }

    public override void OnArrive()
    {
        base.OnArrive();
        // Rebuilt on each arrival from the LivTarget markers registered at that moment.
        targetMarkerList = new List<ScriptingMarker>(Lists.Markers.Where(_marker => _marker.type == "LivTarget"));
	            
        readyToShoot = true;
        if (targetMarkerList.Count > 0)
        {
            TurnToFacePosition(targetMarkerList[0].transform.position.AsGridPosition());
        }
    }

    public override void StartOfTurn()
    {
        base.StartOfTurn();
        triedToTakeCoverThisTurn = false;
    }

    public    override void SaveData(IDataBlockRecorder writer)
    {
        base.SaveData(writer);
        
        writer.WriteComment("LivKennedyNPC");
        writer.WriteData("isStacked", isStacked);

    }

    public    override void LoadData(DataBlock data)
    {
        base.LoadData(data);
        // Defaults to true, the same value Awake sets.
        isStacked = data.GetBoolValueOrDefault("isStacked", true);

    }
}
