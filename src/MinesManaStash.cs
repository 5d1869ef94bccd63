/*
 * Drops a mana stash onto the level after a set turn, bringing a witch and a priest down with it.
 * Update marks the stash footprint as dangerous in advance. PerformAction, run as an action-queue
 * entry, starts FallRoutine, which spawns the two wizards, lowers them with the stash and clears
 * the ground beneath it near the bottom. It then calls StashHitGround, which clears covered tiles,
 * rebuilds the navmesh and lets the mana burn. The stash registers itself with the turn manager
 * while enabled, stays hidden until the fall begins, and saves only its fallen flag.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using Wizards;
using Wizards.AI;
using Wizards.Effects;
using Wizards.People;
using Wizards.SaveSystem;
using Wizards.TileSprite;

public class MinesManaStash : ManaStashShared, ISaveableComponent, IActionQueueEntry
{
    public GameObject marker;
    public GameObject actualStash;

    public Transform witchSpot;
    public Transform priestSpot;

    public GameObject witchPrefab;
    public GameObject priestPrefab;

    public GameObject manaDustPrefab;
    public List<GameObject> manaDustSpawnPoints = new List<GameObject>();

    public OneShotParticleEffect landPfx;

    [FormerlySerializedAs("turnToFallOn")] public int fallAfterTurn = 1;

    [Header("Fall Animation")]
    public float startHeight;
    public float fallSpeed;
    public bool fallen { get; private set; }

    private BurnableMana burnable;
    private bool isFalling;

    void Awake()
    {
        // The mana can't catch fire while the stash is still in the air; StashHitGround and
        // FinishLoadingData turn burning back on.
        burnable = this.GetComponent<BurnableMana>();
        burnable.canBeIgnited = false;
    }

    void OnEnable()
    {
        Managers.Turn.minesManaStash = this;
    }
    void OnDisable()
    {
        Managers.Turn.minesManaStash = null;
    }
    /// <summary>
    /// Walks every tile of the footprint in 1-unit steps, from xMin/zMin before the stash position
    /// to xMax/zMax after it, and clears what stands there. Mildfire tiles are removed, solid
    /// targets take 100 damage with no knockback, and the first cover collider that isn't part of
    /// the stash is removed.
    /// </summary>
    public void DestroyObjectsUnderStash()
    {
        for (float x = transform.position.x - xMin; x <= transform.position.x + (float)xMax; x += 1f)
        {
            for (float z = transform.position.z - zMin; z <= transform.position.z + (float)zMax; z += 1f)
            {
                GridPosition pos = new Vector3(x, 0f, z).AsGridPosition();
                MildfireTile mildfireTile = Dev.ListMemberAtPosition<MildfireTile>(pos, Lists.MildfireTiles);
                if (mildfireTile != null)
                {
                    // Deactivating before Destroy takes the object out of play at once, because
                    // Unity defers the actual destruction to the end of the frame.
                    mildfireTile.gameObject.SetActive(false);
                    Destroy(mildfireTile.gameObject);
                }
                TargetableObject targetable = Dev.SolidTargetAtPosition(pos, false);
                if (targetable != null)
                {
                    targetable.TakeDamageAndKnockback(100, 0, pos);
                }
                // Colliders under the stash's own hierarchy are skipped so the stash doesn't
                // remove its own cover.
                Collider collider = Dev.CoverCollidersAt(pos.AsVector3()).FirstOrDefault(c => !c.transform.IsChildOf(actualStash.transform)) ;
                if (collider != null)
                {
                    collider.gameObject.SetActive(false);
                    Destroy(collider.gameObject);
                }
            }
        }
    }
    public void StashHitGround()
    {
        landPfx.Play();
        foreach (var spawnPoint in manaDustSpawnPoints)
        {
            Instantiate(manaDustPrefab, spawnPoint.transform.position, spawnPoint.transform.rotation, Managers.Level.levelContainer);
        }
        for (float x = transform.position.x - xMin; x <= transform.position.x + (float)xMax; x += 1f)
        {
            for (float z = transform.position.z - zMin; z <= transform.position.z + (float)zMax; z += 1f)
            {
                GridPosition pos = new Vector3(x, 0f, z).AsGridPosition();
                // Only tiles that the stash's own colliders cover lose their targetable occupant.
                if (Dev.CoverCollidersAt(pos.AsVector3()).Any(c => c.transform.IsChildOf(actualStash.transform))) {
                    TargetableObject targetable = Dev.ListMemberAtPosition<TargetableObject>(pos, Lists.Targets);
                    if (targetable != null)
                    {
                        targetable.gameObject.SetActive(false);
                        Destroy(targetable.gameObject);
                    }
                }
            }
        }
        // The navmesh is rebuilt after the footprint changes so that pathing sees the stash and
        // the removed objects.
        Dev.RebuildNavMesh(true);
        Managers.Sound.PlaySound(Managers.Sound.explosionSound, SoundType.Gameplay);
        Managers.Camera.Screenshake();
        burnable.canBeIgnited = true;
        // Once the mana can burn, fire already burning nearby is allowed to ignite it.
        burnable.ExistingFireIgniteNewMana();
        fallen = true;
    }

    IEnumerator FallRoutine()
    {
        isFalling = true;
        bool _destroyedBeneath = false;
        Wizard witch = Instantiate(witchPrefab, witchSpot.position, witchSpot.rotation, Managers.Level.peopleContainer).GetComponent<Wizard>();
        Wizard priest = Instantiate(priestPrefab, priestSpot.position, priestSpot.rotation, Managers.Level.peopleContainer).GetComponent<Wizard>();
        witch.EnterGameplayMidTurn();
        priest.EnterGameplayMidTurn();
        // The two spawned wizards are counted and registered as if they had been present from the
        // start of the level.
        Managers.Turn.wizardsPresentAtStartOfLevel += 2;
        Managers.Level.LevelWizards.Add(CharacterNames.WitchCop);
        Managers.Level.LevelWizards.Add(CharacterNames.RiotPriest);

        actualStash.transform.SetY(startHeight);
        witch.transform.SetY(startHeight);
        priest.transform.SetY(startHeight);
        // The loop runs until the stash reaches ground level. Each iteration tells the turn system
        // that a unit is still acting.
        while (actualStash.transform.position.y > 0)
        {
            Managers.Turn.UnitIsActingSignal();
            yield return null;
            actualStash.transform.MoveY(fallSpeed * Time.deltaTime);
            // Clamping to exactly 0 ends the loop at ground level instead of leaving the stash
            // below it.
            if (actualStash.transform.position.y < 0)
            {
                actualStash.transform.SetY(0);
            }
            witch.transform.SetY(actualStash.transform.position.y);
            priest.transform.SetY(actualStash.transform.position.y);
            // The ground beneath is cleared only once, when the stash comes within 1.5 units of
            // the ground, before it lands.
            if (!_destroyedBeneath && actualStash.transform.position.y <= 1.5f)
            {
                DestroyObjectsUnderStash();
                _destroyedBeneath = true;
            }
            Managers.Time.CancelTimeScaleAdjustment();
        }
        Managers.Turn.UnitIsActingFor(1);
        StashHitGround();
        isFalling = false;
    }

    public bool PerformAction()
    {
        StartCoroutine(FallRoutine());
        return true;
    }

    void Update()
    {
        // The warning starts one turn before the fall. With fallAfterTurn 1, tiles are marked
        // secretly dangerous from turnsCompleted 0, and the visible hazard sprite is placed only
        // when turnsCompleted equals 1. Marking stops once the stash is falling or has fallen.
        if (!isFalling && !fallen && Managers.Turn.turnsCompleted >= fallAfterTurn - 1)
        {
            for (float x = transform.position.x - xMin; x <= transform.position.x + (float)xMax; x += 1f)
            {
                for (float z = transform.position.z - zMin; z <= transform.position.z + (float)zMax; z += 1f)
                {
                    GridPosition pos = new Vector3(x, 0f, z).AsGridPosition();
                    if (Managers.Turn.turnsCompleted == fallAfterTurn)
                    {
                        Managers.TileSprite.PlaceTileSprite(TileSpriteType.Hazard, pos);
                    }
                    Managers.DangerGrid.SetTileAsSecretlyDangerous(pos);
                }
            }
        }
        // The placement marker shows only in the level editor, and the stash itself only from the
        // start of the fall.
        marker.SetActive(Mode.LevelEditor());
        actualStash.SetActive(fallen || isFalling);
        transform.rotation = Quaternion.identity;
    }

    public void SaveData(IDataBlockRecorder _writer)
    {
        // Only the fallen flag is written here; the in-progress falling state is not.
        _writer.WriteData("fallen", fallen);
        string color = "<color=red>";
        if (fallen) {color = "<color=green>";}
        Dev.Log("ManaStashFallen", color, "saving fallen:", fallen, "Moves:", Managers.Save.RewindCount, "</color>", gameObject.name);
    }

    public void LoadData(DataBlock _data)
    {
        fallen = _data.GetBoolValueOrDefault("fallen", false);
        actualStash.SetActive(fallen);
        string color = "<color=red>";
        if (fallen) {color = "<color=green>";}
        Dev.Log("ManaStashFallen", color, "loading fallen, now:", fallen, "Moves:", Managers.Save.RewindCount, "</color>", gameObject.name);
    }

    public void FinishLoadingData()
    {
        // Runs after all components have loaded and sets whether the mana can burn to match the
        // restored fallen state.
        burnable.canBeIgnited = fallen;
    }
}
