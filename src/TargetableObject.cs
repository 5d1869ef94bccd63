/*
 * Targetable objects join the target list while enabled and get a health UI on Awake. They can
 * hold a preview position for a planned move, which lasts only while SetPreviewPosition is called
 * again each frame. A countdown can keep one from AI targeting for some seconds of game-mode time.
 */
using UnityEngine;

using Wizards.People;
using Wizards;
using Wizards.Interactive;

/// <summary>
/// Immutable pair of the damaged object and the person attacking it.
/// </summary>
public class TargetDamageInfo
{
    public readonly TargetableObject victim;
    public readonly Person attacker;

    public TargetDamageInfo(TargetableObject _victim, Person _attacker)
    {
        victim = _victim;
        attacker = _attacker;
    }
}

public abstract class TargetableObject : ActiveObject {

    public abstract bool CanSwap { get; }

    /// <summary>
    /// Seconds during which AI may not target this. Zero or -1 means targetable, and Update counts
    /// positive values down only in game mode.
    /// </summary>
    public float untargetableForSeconds = -1f;

    public virtual bool AICanTarget => untargetableForSeconds <= 0;
    public bool hideHealthUI = true;
    public virtual bool HidePersonUI => hideHealthUI;

    public HealthUI myHealthUI { get; private set; }

    protected override void OnEnable()
    {
        base.OnEnable();
        Lists.AddTarget(this);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        Lists.RemoveTarget(this);
    }

    protected override void Awake()
    {
        base.Awake();
        myHealthUI = Managers.UI.CreateHealthUI(this);
    }

    protected override void Update()
    {
        base.Update();

        // A preview set on frame N stamps N+1, so it survives Updates on frames N and N+1 and is
        // cleared on N+2 unless renewed; clearing also recalculates sealed rooms.
        if(Mode.Game() && PreviewPositionSet && overrideSetFrame < Time.frameCount)
        {
            positionOverride = Dev.nullVector;
            Managers.Rooms.RecalculateSealedRooms();
        }

        if (untargetableForSeconds > 0f && Mode.Game())
        {
            untargetableForSeconds -= Time.deltaTime;
        }
    }

    public override void OnCursorHover()
    {
        base.OnCursorHover();
        myHealthUI.showFullSignal = true;
        myHealthUI.transform.SetAsLastSibling();
    }

    protected override void PreviewDamageUI(int _damage, int _knockbackDamage, bool _forseePhase)
    {
        myHealthUI.PreviewDamage(_damage, _knockbackDamage, _forseePhase);
        myHealthUI.showSignal = true;
    }

    private Vector3 positionOverride = Dev.nullVector;
    private int overrideSetFrame = -1;

    public void SetPreviewPosition(Vector3 _position)
    {
        Dev.Log("SetPreview", "SetPreview");
        // Rooms are recalculated only when the position actually changes, so renewing the same
        // preview each frame does not repeat the work.
        if (_position != positionOverride)
        {
            positionOverride = _position;
            Managers.Rooms.RecalculateSealedRooms();
        }
        overrideSetFrame = Time.frameCount + 1;
        Person person = this as Person;
        if (person != null)
        {
            // For a Person, clearing the preview releases its retained rotation and setting one
            // keeps it.
            if (_position == Dev.nullVector)
            {
                person.ClearRetainedRotation();
            }
            else
            {
                person.RetainRotation();
            }
        }
    }

    public bool PreviewPositionSet
    {
        get
        {
            return positionOverride != Dev.nullVector;
        }
    }

    public Vector3 PreviewedPosition
    {
        get
        {
            if (PreviewPositionSet)
            {
                return positionOverride;
            }
            else
            {
                return gameObject.transform.position;
            }
        }
    }

    public GridPosition PreviewedGridPosition
    {
        get
        {
            return PreviewedPosition.AsGridPosition();
        }
    }
}
