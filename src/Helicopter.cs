/*
 * Acts as a reinforcement door that flies. When it spawns an enemy, it drops the enemy at its own
 * position with a delayed landing sound, a camera jolt and a stand-up timer, then flies to a
 * square chosen by moveSelector. Movement is a timed interpolation run from Update: SetCourseFor
 * records the origin and target and resets secondsTravelled to 0, while a value of -1 means idle.
 * While idle it marks its square as a hazard and moves off if something solid is on it. Fall sends
 * it away from the WitchCop character down to Dev.cullFloor, fading the alarm and rotor sounds,
 * and Crash destroys it on arrival.
 */
using UnityEngine;
using System.Linq;
using Wizards;
using Wizards.AI;
using Wizards.Interactive;
using Wizards.People;
using Wizards.SaveSystem;

public class Helicopter : EnemyDoor 
{
    /// <summary>
    /// Started with soundDelay on each spawn; when it completes, Update fires one screen jolt and
    /// stops it, so the jolt lines up with the delayed landing sound.
    /// </summary>
    private ManualTimer landingTimer = new ManualTimer(0);
	/// <summary>
	/// Rotor volume is the ambient volume times this factor wherever it is set.
	/// </summary>
	public readonly static float rotorVolumeMultiplier = 0.8f;
	
    private Vector3 destination;
    private Vector3 origin;
    private Quaternion originRotation;
    /// <summary>
    /// -1 marks no flight in progress; otherwise it counts seconds since SetCourseFor and is
    /// divided by travelTime to get completion.
    /// </summary>
    private float secondsTravelled;
    public float travelTime;
    public AnimationCurve travelCurve;
    public AnimationCurve rotateCurve;
    public Transform spawnPoint;
    public GameObject landingPFX;
    public AudioClip landingSFX;
    public AudioClip immediateSound;
    public float soundDelay;
    public float screenJoltAmount;
    public float screenJoltDuration;
    public float standUpDelay;
	
	private bool falling;
    public AudioSource alarmSound;
	private AudioSource rotorSound;
	
    public GameObject crashPFX;
    public AudioClip crashSound;
    public GameObject beam;
    public float fallAwayDistance;
	public PositionSelectorSO moveSelector;
    
    public static Helicopter FindInstance()
    {
        foreach (EnemyDoor door in Lists.EnemyDoors)
        {
            Helicopter h = door as Helicopter;
            if( h != null)
            {
                return h;
            }
        }
        return null;
    }

    protected override void Awake()
    {
        // Starts idle, so the first Update treats the helicopter as parked.
        secondsTravelled = -1;
		rotorSound = GetComponent<AudioSource>();
		rotorSound.volume = Managers.Sound.GetVolume(SoundType.Ambient) * rotorVolumeMultiplier;
        base.Awake();
	}

    protected override Person ActuallySpawnEnemy()
    {
        Dev.Log("DoorSpawn", "spawnQueue.HasIndex");
        // Uses the queued prefab at nextSpawnIndex; the index only moves forward at the end
        // through IncrementSpawnIndex.
        Person newEnemy = Instantiate(spawnQueue[nextSpawnIndex]).GetComponent<Person>();
        Managers.Level.SetObjectsContainer(newEnemy.gameObject);
        
        newEnemy.myAnimator.SetTrigger("heliDrop");
        newEnemy.isReinforcement = true;
        newEnemy.transform.position = transform.position;
        newEnemy.transform.rotation = transform.rotation;
        // The health UI stays off until the landing sound plays, and the enemy stands up after
        // soundDelay plus standUpDelay; for example, 0.5 and 1 give a stand-up at 1.5 seconds.
        newEnemy.myHealthUI.forcedOffForSeconds = soundDelay;
        newEnemy.heliDropTimer.SetAndStart(soundDelay + standUpDelay);

        // Faces the first listed wizard, if there is one.
        Wizard wiz = Lists.Wizards.FirstOrDefault();
        if (wiz != null)
        {
            newEnemy.TurnToFacePosition (wiz.gridPosition);
        }

        Instantiate(landingPFX, transform.position, Quaternion.identity, Managers.Level.levelContainer);
        Managers.Sound.PlaySound(immediateSound, transform.position, SoundType.Gameplay);
        Managers.Sound.PlaySoundDelayed(landingSFX, transform.position, soundDelay, SoundType.Gameplay);

        Dev.Log("EnemyDrop", "spawned enemy, position is", newEnemy.transform.position);
		newEnemy.StartOfLevel(); // normally this is done from within Turn.addNewUnit() but it hasn't been added to the turn order yet.
        Dev.Log("EnemyDrop", "StartOfLevel position is", newEnemy.transform.position);
        landingTimer.SetAndStart(soundDelay);

        Enemy spawnedEnemy = newEnemy as Enemy;
        if (spawnedEnemy != null)
        {
            Managers.Turn.PrepareSpawnedEnemy(spawnedEnemy); // contains all the post-spawn-activation logic that we can apply to a newly spawned (but likely disabled) enemy
        }

        // Leaves the drop square straight after spawning.
        SetCourseFor(FindBestDestination());
        enemiesSpawnedSoFar++;
        IncrementSpawnIndex();

        Dev.Log("EnemyDrop", "end of spawn, position is", newEnemy.transform.position);
		return newEnemy;
	}
	
	private Vector3 FindBestDestination()
	{
		// If the selector returns NullGridPosition, the helicopter's own grid square becomes the
		// destination.
		GridPosition found = moveSelector.FindBestPosition(gridPosition);
		if (found != GridPosition.NullGridPosition)
		{
            Dev.Log("HeliDest", "Move Selector chose", found);
			return found.AsVector3();
		}
		else
		{
            Dev.LogError("HeliDest", "Move Selector found no options!");
			return gridPosition.AsVector3();
		}
	}
	
	private void SetCourseFor(Vector3 _newDest)
	{
        // The current position and rotation are recorded so the interpolation starts from where
        // the helicopter is now; setting secondsTravelled to 0 is what starts the flight in
        // Update.
        origin = transform.position;
        originRotation = transform.rotation;
        destination = _newDest;
        secondsTravelled = 0f;
        Managers.Turn.UnitIsActingFor(travelTime);
	}

    public void Fall()
    {
        // The direction runs from the WitchCop to the helicopter, is scaled to fallAwayDistance
        // and has its height replaced by Dev.cullFloor, so the flight sinks while it moves away.
        Vector3 awayFromPolice = transform.position - Managers.Characters.FindCharacterInGameplay(CharacterNames.WitchCop).transform.position;
        destination = transform.position + awayFromPolice.normalized * fallAwayDistance;
        destination = destination.WithChangedY(Dev.cullFloor);
        
		SetCourseFor(destination);
        // This flag makes Update fade the sounds and call Crash on arrival.
        falling = true;
        alarmSound.enabled = true;
        alarmSound.Play();
		alarmSound.volume = Managers.Sound.GetVolume(SoundType.Ambient); // could be a decent amount lower than maxVolume
        beam.SetActive(false);
        DestroyPreview();
    }

    protected override void Update()
    {
        base.Update();

        if (landingTimer.Complete) 
        {
            Managers.Camera.ScreenJolt(Vector3.up, screenJoltAmount, screenJoltDuration);
            landingTimer.Stop();
        }
        
        if (secondsTravelled == -1)
        {
            Managers.TileSprite.PlaceTileSprite(Wizards.TileSprite.TileSpriteType.Hazard, gridPosition);
            
            // Moves away only when no unit is acting and something solid is on its square.
            if( WillSpawnEnemy  // can be false if drop animation started before Witch left
                && !Managers.Turn.GetUnitIsActing()
                && Dev.SolidTargetAtPosition(gridPosition, false) )
            {
                SetCourseFor(FindBestDestination());
            }
            
			rotorSound.volume = Managers.Sound.GetVolume(SoundType.Ambient) * rotorVolumeMultiplier;
        }
        else
        {
            secondsTravelled += Time.deltaTime;
            // For example, a travelTime of 2 with 0.5 seconds travelled gives a completion of
            // 0.25, which the curves then map to position and rotation progress.
            float completion = secondsTravelled / travelTime;

            // The final heading faces along the straight line from origin to destination.
            Quaternion nextRotation = Quaternion.LookRotation(destination - origin, Vector3.up);

            if (falling)
            {
				float amb = Managers.Sound.GetVolume(SoundType.Ambient);
				// While falling, both sounds fade in a straight line to silence; for example, they
				// are at half the ambient volume at a completion of 0.5.
				alarmSound.volume = amb * (1 - completion);
				rotorSound.volume = amb * (1 - completion) * rotorVolumeMultiplier;
			}

            // On arrival the helicopter snaps exactly to the destination and becomes idle again; a
            // fall ends in Crash.
            if (completion >= 1)
            {
                secondsTravelled = -1;
                transform.position = destination;
                transform.rotation = nextRotation;
                if (falling)
                {
                    Crash();
                }
            }
            else
            {
                transform.position = Vector3.Lerp(origin, destination, travelCurve.Evaluate(completion));
                transform.rotation = Quaternion.Lerp(originRotation, nextRotation, rotateCurve.Evaluate(completion));
            }
        }
        
        // Both sounds are disabled whenever the level editor mode is on.
        alarmSound.enabled = !Mode.LevelEditor();
        rotorSound.enabled = !Mode.LevelEditor();
    }

    public override void ShowInfoPanel()
    {
        // The panel shows only for an unsealed helicopter whose parent is the level container
        // itself and that still has enemies to spawn.
        if( !IsSealed
            && transform.parent == Managers.Level.levelContainer
            && AnyEnemiesLeftToSpawn)
        {
            Color quotaColor = Managers.TileSprite.GetConfigForType(Wizards.TileSprite.TileSpriteType.SealDoorActive).color.WithChangedAlpha(1f);
            Managers.UI.ShowInfoPanel("Helicopter", "Drops reinforcements.");
            if (ShowCount && !spawnFriendly)
            {
                Managers.UI.infoPanel.statusItems.ShowStatusItem("Remaining:", EnemiesLeftToSpawn.ToString(), quotaColor, true);
                if (!IsBlocked())
                {
                    // A filled queue slot names the next enemy; an empty slot shows the number of
                    // turns until the next spawn.
                    if(spawnQueue[nextSpawnIndex] != null)
                    {
                        Managers.UI.infoPanel.statusItems.ShowStatusItem("Next Turn:", NextEnemyName(), quotaColor, true);
                    }
                    else
                    {
                        Managers.UI.infoPanel.statusItems.ShowStatusItem("Arrival:", TurnsUntilNextSpawn().CountStringPluralised("Turn"), quotaColor, true);
                    }
                }
            }
        }
    }

    private void Crash()
    {
        Managers.Sound.PlaySound(crashSound, SoundType.Gameplay);
        Instantiate(crashPFX, transform.position, Quaternion.identity, Managers.Level.levelContainer);
        // The crash effect is parented to the level container, so it stays after the helicopter
        // object is destroyed.
        Destroy(gameObject);
    }

    /// <summary>
    /// Left empty, so no count is drawn above the helicopter.
    /// </summary>
    protected override void ShowCountAboveDoor() { }

    protected override DoorPreview CreatePreviewGhost(Person _person)
    {
        // The ghost is created as a child of the helicopter, so it follows the helicopter as it
        // flies.
        return DoorPreview.CreateFromPerson(Instantiate(_person, transform), previewMaterial, false);
    }
}
