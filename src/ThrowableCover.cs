/*
 * A thrown cover piece that enables its colliders on landing, rebuilds the nav mesh and shakes the
 * camera. Each turn it may be raised once and lowered once. OnThrown resets starting data and
 * applies the spike, explosive and recall settings. LoadData restores the same fields, and
 * FinishLoadingData reapplies them with the height animation snapped instantly. While enabled it
 * is registered in Lists.ThrowableCover. When its health runs out, FixedUpdate calls Break, which
 * removes it, may damage the surrounding tiles and may give back a use of the owner's ThrowCover
 * ability.
 */
using System.Collections.Generic;
using Wizards.AI;
using Wizards.Interactive;
using Wizards.People;
using Wizards.SaveSystem;
using UnityEngine;

public class ThrowableCover : Throwable, IActionQueueEntry
{
    public float screenshakeAmount;
    public float screenshakeDuration;

    public GameObject spikesObject;
    public bool hasSpikes;
    public bool recall;
    public bool fullHeight;
    public GameObject fullHeightPart;
    public Animator myAnimator;

    public GameObject landingPFX;

    /// <summary>
    /// Collected once in Awake; LateUpdate ties each collider's enabled state to landed, and Break
    /// sets this to null so LateUpdate stops touching them.
    /// </summary>
    private Collider[] myColliders;
    private bool explosive;
    public GameObject explodePFX;
    public AudioClip explodeSound;
    public GameObject breakPFX;
    public AudioClip breakSound;

    /// <summary>
    /// Instance ID of the thrower; loading data without this key gives -1, which turns off the
    /// recall branch in Break.
    /// </summary>
    public int ownerID { get; private set; }


    public override int InitialArmour => 1;
    public override int extraImpactDamage => hasSpikes ? 1 : 0;

    /// <summary>
    /// Per-turn allowances spent by ToggleHeight and reset to 1 by StartOfTurn and SetStartingData.
    /// </summary>
    public int raiseRemaining { get; private set; }
    public int lowerRemaining { get; private set; }


    protected override void Awake()
    {
        base.Awake();
        // Passing true also captures colliders on children that are currently inactive.
        myColliders = GetComponentsInChildren<Collider>(true);
    }

    private void Start()
    {
        // Preloads one pooled instance of each effect that Break may spawn.
        Managers.Pool.PreloadIfPoolable(explodePFX, Managers.Effects.pfxContainer, 1);
        Managers.Pool.PreloadIfPoolable(breakPFX, Managers.Effects.pfxContainer, 1);
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        Lists.ThrowableCover.Add(this);
    }

    protected override void OnDisable()
    {
        // Removed before base.OnDisable, mirroring OnEnable, which adds after base.OnEnable.
        Lists.ThrowableCover.Remove(this);

        base.OnDisable();
    }


    public override void StartOfLevel()
    {
        base.StartOfLevel();
    }

    public void StartOfTurn()
    {
        raiseRemaining = 1;
        lowerRemaining = 1;
    }

    protected override void SetStartingData()
    {
        base.SetStartingData();
        raiseRemaining = 1;
        lowerRemaining = 1;
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        // Checked every physics step; Break deactivates the object, which stops further
        // FixedUpdate calls.
        if(!Alive())
        {
            Break();
        }
    }

    public override void ReactToBeingMoved()
    {
        // The cover's footprint has moved, so navigation is rebuilt before the base reaction runs.
        Dev.RebuildNavMesh();
        base.ReactToBeingMoved();

    }

    private void LateUpdate()
    {
        // This is null after Break, and single entries may have been destroyed, hence both checks.
        if (myColliders != null)
        {
            foreach (Collider c in myColliders)
            {
                if(c != null)
                    c.enabled = landed;
            }
        }
    }

    void UpdateAnimation(bool _instant)
    {
        // Instant is true when restoring from a save and false for the animated change made by
        // ToggleHeight.
        myAnimator.SetBool("instant", _instant);
        myAnimator.SetBool("extend", fullHeight);
        // The full-height part is switched on or off directly, as well as through the animator's
        // extend flag.
        fullHeightPart.SetActive(fullHeight);
    }

    public bool ShouldActInForeseePhase()
    {
        //All ai actions will be queued
        return false;
    }

    public bool PerformAction()
    {
        return true;
    }

    /// <summary>
    /// Spends the allowance for the direction of travel, e.g. at low height raiseRemaining goes
    /// from 1 to 0 and fullHeight becomes true.
    /// </summary>
    public void ToggleHeight()
    {
        if (fullHeight)
        {
            lowerRemaining--;
        }
        else
        {
            raiseRemaining--;
        }
        fullHeight = !fullHeight;
        UpdateAnimation(false);
    }


    //Spawn in after thrown - sets type and animation state
    public void OnThrown(bool _hasSpikes, bool _explosive, bool _recall, int _ownerID)
    {
        Dev.Log("ThrowRecall", "onthrown _recall", _recall);
        // Resets the starting data first, so both per-turn counts are 1 before the new
        // configuration is applied.
        SetStartingData();

        Configure(_hasSpikes, _explosive, _recall, _ownerID);
        Dev.Log("ThrowRecall", "onthrown", recall);

    }

    private void Configure(bool _hasSpikes, bool _explosive, bool _recall, int _ownerID)
    {
        hasSpikes = _hasSpikes;
        explosive = _explosive;
        recall = _recall;
        ownerID = _ownerID;

        spikesObject.SetActive(hasSpikes);

        // The grow trigger fires both on a fresh throw and again when FinishLoadingData restores
        // the cover.
        myAnimator.SetTrigger("grow");

    }


    public override void OnLand()
    {
        base.OnLand();

        // Enables the colliders straight away on landing instead of waiting for the next
        // LateUpdate.
        foreach (var c in myColliders)
        {
            c.enabled = landed;
        }
        // The cover now occupies its tile, so navigation is rebuilt.
        Dev.RebuildNavMesh();

        Managers.Camera.ScreenshakeByValues(screenshakeAmount, screenshakeDuration);

        //Particle effect
        if (landingPFX != null)
        {
            Dev.InstantiateOrPool(landingPFX, transform.position, transform.rotation);
        }
    }

    public void Break()
    {
        // Deactivating first stops FixedUpdate and LateUpdate. Unity's Destroy takes effect only
        // at the end of the frame, so gridPosition and transform stay readable for the rest of
        // this method.
        gameObject.SetActive(false);
        myColliders = null;
        Destroy(gameObject);
        Dev.RebuildNavMesh();

        if (explosive)
        {
            // Every solid target within radius 1 of the cover's tile takes 2 damage and 2
            // knockback, with the cover's grid position as the source.
            Dev.ForEachTileInExplosion(gridPosition, 1, _tile =>
            {
                TargetableObject tgt = Dev.SolidTargetAtPosition(_tile);
                if (tgt != null)
                {
                    tgt.TakeDamageAndKnockback(2, 2, gridPosition, null);
                }

            });

            Dev.InstantiateOrPool(explodePFX, transform.position, Quaternion.identity);

            base.PlaySound(explodeSound);
        }
        else
        {
            Dev.InstantiateOrPool(breakPFX, transform.position, Quaternion.identity);

            base.PlaySound(breakSound);
        }

        // Recall needs a recorded owner who resolves to a Wizard holding the ThrowCoverRetrieve
        // perk and who has a ThrowCover ability.
        if (recall && ownerID != -1)
        {
            Wizard owner = Lists.GetPersonByInstanceID(ownerID) as Wizard;
            //Spell cast perk has to be held
            if (owner != null && owner.HasSpecialPerk("ThrowCoverRetrieve"))
            {
                ThrowCover tc = owner.GetAbilityOfType<ThrowCover>() as ThrowCover;
                if (tc != null)
                {
                    //Ensure available
                    if (tc.UsesRemaining < 1)
                    {
                        tc.UsesRemaining = 1;
                        Managers.UI.ShowAnnotation(owner, "Riot Block recalled", Managers.StatusItems["None"], Sentiment.positive, true);

                    }
                }

            }
        }
    }

    public override void SaveData(IDataBlockRecorder writer)
    {
        base.SaveData(writer);
        // LoadData reads back every key written here, with a default when the key is absent.
        writer.WriteData("hasSpikes", hasSpikes);
        writer.WriteData("fullHeight", fullHeight);
        writer.WriteData("explosive", explosive);
        writer.WriteData("recall", recall);
        writer.WriteData("raiseRemaining", raiseRemaining);
        writer.WriteData("lowerRemaining", lowerRemaining);
        writer.WriteData("ownerID", ownerID);
    }

    public override void LoadData(DataBlock data)
    {
        base.LoadData(data);

        // Defaults when a key is missing: spikes on, not explosive, low height, no recall, one
        // raise and one lower left, owner -1.
        hasSpikes = data.GetBoolValueOrDefault("hasSpikes", true);
        explosive = data.GetBoolValueOrDefault("explosive", false);
        fullHeight = data.GetBoolValueOrDefault("fullHeight", false);
        recall = data.GetBoolValueOrDefault("recall", false);
        raiseRemaining = data.GetIntValueOrDefault("raiseRemaining", 1);
        lowerRemaining = data.GetIntValueOrDefault("lowerRemaining", 1);
        ownerID = data.GetIntValueOrDefault("ownerID", -1);
    }

    public override void FinishLoadingData()
    {
        base.FinishLoadingData();
        // Configure reapplies the spike visuals and the grow trigger from the loaded fields, then
        // UpdateAnimation snaps to the loaded height without a transition.
        Configure(hasSpikes, explosive, recall, ownerID);
        UpdateAnimation(true);
    }
}
