/*
 * Redirects damage and knockback aimed at a protectee onto a victim. Every enabled instance sits
 * in a static set. The static Try methods find the instance whose protectee was hit and check that
 * it has both targets, a charge left and a victim other than the protectee. They then apply the
 * hit to the victim through TransferDamage, which spends a charge and clears the link when none
 * remain. LateUpdate draws markers and a line between the targets and drops any target that dies
 * or leaves the ground. Saves store instance IDs, turned back into objects in FinishLoadingData.
 */
using System.Collections.Generic;
using UnityEngine;
using Wizards.Interactive;
using Wizards.People;
using Wizards.SaveSystem;
using System.Linq;

public class TransferenceObject : SaveableGameplayObject, ISaveableComponent
{
    /// <summary>
    /// Filled by OnEnable and emptied by OnDisable. Lookups take the first match, so if two
    /// instances share a protectee, either may be returned.
    /// </summary>
    private static HashSet<TransferenceObject> globalTransferenceObjects = new HashSet<TransferenceObject>();

    public GameObject marker;
    public GameObject protecteeMarker;
    public LineRenderer line;
    public Vector3 lineOffset;

    /// <summary>
    /// Public point the line may aim at when there is no live victim. LateUpdate uses it for one
    /// frame only, then resets it to Dev.nullVector.
    /// </summary>
    public Vector3 lineDestinationSignal;

    private int loadedTargetID = -1;
    public TargetableObject victim { get; private set; }
    public TargetableObject protectee { get; private set; }
    public Person owner { get; private set; }
    public bool transferKnockback { get; private set; }
    public bool isConfigured { get; private set; }
    /// <summary>
    /// Charges left; IsReadyToGo needs at least one.
    /// </summary>
    private int attacksToTransfer = 1;

    private int loadedOwnerID = -1;
    private int loadedProtecteeID = -1;

    public class TransferenceData
    {
        public readonly TargetableObject target;
        public readonly int damage;

        public TransferenceData(TargetableObject _target, int _damage)
        {
            target = _target;
            damage = _damage;
        }
    }

    private static TransferenceObject GetTransferenceByProtectee(TargetableObject _protectee)
    {
        return globalTransferenceObjects.FirstOrDefault(t => t.protectee == _protectee);
    }

    /// <summary>
    /// The as cast gives null for an object that is not targetable. That can only match an instance
    /// whose protectee is null, which then fails IsReadyToGo, so nothing is transferred.
    /// </summary>
    private static TransferenceObject GetTransferenceByProtectee(ActiveObject _protectee)
    {
        return GetTransferenceByProtectee(_protectee as TargetableObject);
    }

    public static bool ValidTransferenceForProtectee(TargetableObject _protectee)
    {
        var tfc = GetTransferenceByProtectee(_protectee);
        return tfc != null && tfc.IsReadyToGo() && tfc.victim != _protectee;
    }

    public static TransferenceObject GetTransferenceByOwner(Person _owner)
    {
        return globalTransferenceObjects.FirstOrDefault(t => t.owner == _owner);
    }

    /// <summary>
    /// Makes the source position relative to the protectee so TransferDamage can place it next to
    /// the victim. Returns true only when the hit was redirected; it does not redirect when no
    /// ready link exists or the damage is zero.
    /// </summary>
    public static bool TryTransferDamage(Wizards.Interactive.ActiveObject _protectee, int _damage, Vector3 _sourcePosition, Person _damageDealer, bool _ignoreArmour)
    {
        Dev.Log("TransferKB", "TakeDamage checking transfer");
        var _transference = GetTransferenceByProtectee(_protectee);
        if (_transference != null && _transference.IsReadyToGo() && _transference.victim != _protectee && _damage > 0)
        {
            Dev.Log("TransferKB", "TakeDamage passed checks");
            Managers.Events.Log("Damage to", _protectee.displayName, "was transferred to", _transference.victim.displayName);
            Managers.UI.ShowAnnotation(_protectee, _damage + " damage transferred", Managers.StatusItems["Damage"], Sentiment.positive, true);
            _transference.TransferDamage(_damage, 0, _sourcePosition - _protectee.transform.position, _damageDealer, _ignoreArmour);
            return true;
        }
        return false;
    }

    public static bool TryTransferDamageAndKnockback(Wizards.Interactive.ActiveObject _protectee, int _damage, int _knockback, Vector3 _sourcePosition, Person _damageDealer, bool _ignoreArmour)
    {
        // With no knockback this is a plain damage transfer, so transferKnockback is not needed.
        if (_knockback == 0)
        {
            return TransferenceObject.TryTransferDamage(_protectee, _damage, _sourcePosition, _damageDealer, _ignoreArmour);
        }
        Dev.Log("TransferKB", "dmg and kb checking transfer");
        var _transference = GetTransferenceByProtectee(_protectee);
        // Unlike the damage-only path, zero damage passes here, so knockback alone can be
        // redirected; transferKnockback must be set.
        if (_transference != null && _transference.IsReadyToGo() && _transference.victim != _protectee
            && _transference.transferKnockback && _knockback != 0)
        {
            Dev.Log("TransferKB", "dmg and kb passed checks");
            Managers.Events.Log(_damage, "damage and", _knockback, "knockback to", _protectee.displayName, "was transferred to", _transference.victim.displayName);
            if (_damage > 0)
            {
                Managers.UI.ShowAnnotation(_protectee, _damage + " damage transferred", Managers.StatusItems["Damage"], Sentiment.positive, true);
            }
            Managers.UI.ShowAnnotation(_protectee, _knockback + " knockback transferred", Managers.StatusItems["Knockback"], Sentiment.positive, true);
            _transference.TransferDamage(_damage, _knockback, _sourcePosition - _protectee.transform.position, _damageDealer, _ignoreArmour);

            // Example: knockback 12 meets the threshold of 10 and unlocks the achievement.
            if (_knockback >= 10)
            {
                Managers.Steam.SetAchievement("ACH_FORCE_FEEDBACK");
            }
            return true;
        }
        return false;
    }

    private void OnEnable()
    {
        globalTransferenceObjects.Add(this);
        isConfigured = false;
    }

    private void OnDisable()
    {
        globalTransferenceObjects.Remove(this);
    }

    public bool IsReadyToGo()
    {
        return protectee != null && victim != null && attacksToTransfer > 0;
    }

    public void Configure(TargetableObject _protectee, TargetableObject _victim, Person _owner)
    {
        protectee = _protectee;
        victim = _victim;
        owner = _owner;
        transferKnockback = true;
        isConfigured = true;
        attacksToTransfer = 1;
        // With the TransferencePersistent perk the link gets 2 charges, so two hits are redirected
        // before Reset.
        if (owner.HasSpecialPerk("TransferencePersistent"))
        {
            attacksToTransfer++;
        }
    }

    /// <summary>
    /// Sets only the protectee, leaving victim and isConfigured as they are; IsReadyToGo still
    /// needs a victim.
    /// </summary>
    public void SetProtecteeMarker(TargetableObject _protectee)
    {
        protectee = _protectee;
    }

    public void TransferDamage(int _damage, int _knockback, Vector3 _relativeSourcePosition, Person _damageDealer, bool _ignoreArmour)
    {
        attacksToTransfer--;
        // Without knockback, the victim's own grid position is passed as the source. With
        // knockback, the saved offset is added to the victim's position, so the victim is pushed
        // the same way the protectee would have been. Example: a source 2 units east of the
        // protectee becomes a point 2 units east of the victim.
        if (_knockback <= 0)
        {
            victim.TakeDamageAndKnockback(_damage, _knockback, victim.gridPosition, _damageDealer, _ignoreArmour);
        }
        else
        {
            Vector3 sourcePos = _relativeSourcePosition + victim.transform.position;
            victim.TakeDamageAndKnockback(_damage, _knockback, sourcePos, _damageDealer, _ignoreArmour);
        }
        Managers.Message.SendMessage("TransferDamage", new TransferenceData(victim, _damage));
        // On the last charge, a hit with no damage refunds one use of the owner's Transference
        // ability under the TransferenceFreeKB perk, and then the link is cleared.
        if (attacksToTransfer < 1)
        {
            if (_damage == 0 && owner != null && owner.Alive() && owner.HasSpecialPerk("TransferenceFreeKB"))
            {
                owner.GetAbilityOfType<Transference>().UsesRemaining++;
            }
            Reset();
        }
    }

    /// <summary>
    /// owner and transferKnockback are kept, so GetTransferenceByOwner still finds this instance
    /// after Reset.
    /// </summary>
    public void Reset()
    {
        victim = null;
        protectee = null;
        isConfigured = false;
    }

    private void LateUpdate()
    {
        bool targetsGood = false;
        bool victimAlive = victim != null && victim.Alive() && victim.IAmOnGround();
        bool protecteeAlive = protectee != null && protectee.Alive() && protectee.IAmOnGround();
        // An unconfigured link skips Reset, but the branches below still null and hide any target
        // that is dead or off the ground.
        if (isConfigured)
        {
            if (!victimAlive || !protecteeAlive)
            {
                Reset();
                victimAlive = false;
                protecteeAlive = false;
            }
        }
        if (victimAlive)
        {
            transform.position = GetMarkerPosition(victim);
            marker.SetActive(true);
            line.SetPosition(1, transform.position + lineOffset);
            targetsGood = true;
        }
        else
        {
            victim = null;
            marker.SetActive(false);
            // Without a victim, the line can still be drawn to this frame's signalled point.
            if (lineDestinationSignal != Dev.nullVector)
            {
                line.SetPosition(1, lineDestinationSignal + lineOffset);
                targetsGood = true;
            }
        }
        if (protecteeAlive)
        {
            protecteeMarker.transform.position = GetMarkerPosition(protectee);
            // The protectee marker is raised or lowered to the victim marker's height before it
            // turns to face it.
            protecteeMarker.transform.SetY(marker.transform.position.y);
            protecteeMarker.transform.LookAt(marker.transform.position);
            Dev.Log("LinePositions", "protectee", protectee.transform.position);
            line.SetPosition(0, GetMarkerPosition(protectee) + lineOffset);
            Dev.Log("LinePositions", "line.GetPosition", line.GetPosition(0));
            protecteeMarker.SetActive(true);
        }
        else
        {
            protectee = null;
            protecteeMarker.SetActive(false);
        }
        // The line shows only when the protectee marker is active and there is a victim or a
        // signalled destination.
        line.enabled = protecteeMarker.activeInHierarchy & targetsGood;
        lineDestinationSignal = Dev.nullVector;
    }

    /// <summary>
    /// Stun coffins and their proxies move the marker half a unit forward or back along their
    /// facing; other targets use their own position.
    /// </summary>
    private static Vector3 GetMarkerPosition(TargetableObject _target)
    {
        if (_target is StunCoffin)
        {
            return _target.transform.position + _target.transform.forward * 0.5f;
        }
        if (_target is StunCoffinProxy)
        {
            return _target.transform.position - _target.transform.forward * 0.5f;
        }
        return _target.transform.position;
    }

	public virtual void SaveData(IDataBlockRecorder _writer)
	{
        // Targets are saved only when the link is ready, so a link with no charges loads with both
        // IDs at -1.
        if (IsReadyToGo())
        {
            _writer.WriteData("transferenceVictim", victim.InstanceID);
            _writer.WriteData("protectee", protectee.InstanceID);
        }
        if (owner != null)
        {
            _writer.WriteData("owner", owner.InstanceID);
        }
        _writer.WriteData("transferKnockback", transferKnockback);
        _writer.WriteData("attacksToTransfer", attacksToTransfer);

        _writer.WriteData("configured", isConfigured);
    }

    public virtual void LoadData(DataBlock data)
    {
        loadedTargetID = data.GetIntValueOrDefault("transferenceVictim",-1);
        loadedOwnerID = data.GetIntValueOrDefault("owner", -1);
        loadedProtecteeID = data.GetIntValueOrDefault("protectee", -1);
        transferKnockback = data.GetBoolValueOrDefault("transferKnockback", false);
        attacksToTransfer = data.GetIntValueOrDefault("attacksToTransfer",1);
        isConfigured = data.GetBoolValueOrDefault("configured", false);
    }

    /// <summary>
    /// Needs all targets and people already loaded, because it resolves the saved IDs through
    /// Lists. It also reattaches this object to the owner's Transference ability.
    /// </summary>
    public virtual void FinishLoadingData()
    {
        protectee = Lists.GetInstanceByID(Lists.Targets, loadedProtecteeID);
        victim = Lists.GetInstanceByID(Lists.Targets, loadedTargetID);
        owner = Lists.GetPersonByInstanceID(loadedOwnerID);
        if (owner != null)
        {
            Transference transferenceAbility = owner.GetAbilityOfType<Transference>() as Transference;
            if (transferenceAbility != null)
            {
                transferenceAbility.SetTransferenceObject(this);
            }
        }
    }
}
