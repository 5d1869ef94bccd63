using UnityEngine;
using Wizards.People;
using Wizards.SaveSystem;

public class ThrowableCoverTarget : TargetableObject
{
    public ThrowableCover throwableCover;
    [TextArea]
    public string description;

    /// <summary>
    /// Swapping is always refused for this target.
    /// </summary>
    public override bool CanSwap => false;

    public override int InitialArmour => throwableCover.InitialArmour;
    public override int stability => throwableCover.stability;
    public override int extraImpactDamage => throwableCover.extraImpactDamage;
    /// <summary>
    /// Reports the cover's ID, or -1 once the cover reference is null.
    /// </summary>
    public override int InstanceID { get { return throwableCover != null ? throwableCover.InstanceID : -1; } }

    protected override void Update()
    {
        base.Update();

        //Update health and status, or disable if gone
        if (throwableCover == null)
        {
            // Unity's overloaded == treats destroyed objects as null, so this runs once Break has
            // destroyed the cover.
            gameObject.SetActive(false);
            Destroy(gameObject);
        }
        else
        {
            // Copied every frame, so hover panels and health displays show the cover's current
            // values.
            prefabHealth = throwableCover.prefabHealth;
            currentHealth = throwableCover.currentHealth;
            maxHealth = throwableCover.maxHealth;
            currentArmour = throwableCover.currentArmour;
            displayName = throwableCover.displayName;
            //Follow around
            transform.position = throwableCover.transform.position;

        }
    }

    public override void OnCursorHover()
    {
        base.OnCursorHover();
        Managers.UI.ShowInfoPanel(displayName, description);
        if(extraImpactDamage > 0)
        {
            // Shows, for example, "+1" with the Spiky icon when the cover has spikes.
            Managers.UI.infoPanel.statusItems.ShowStatusItem("+" + extraImpactDamage, Managers.StatusItems["Spiky"]);
        }
    }

    public override void TakeDamage(int _damage, Vector3 _sourcePosition, Person _damageDealer, bool _ignoreArmour = false)
    {
        //This keeps the whole thing at top if transfer/loop works
        if(throwableCover.Alive() && TransferenceObject.TryTransferDamage(this, _damage, _sourcePosition, _damageDealer, _ignoreArmour))
        {
            // TryTransferDamage returned true, so the cover itself takes none of this damage.
            return;
        }
        // Reached when the cover is already dead or when no transfer took place.
        throwableCover.TakeDamage(_damage, _sourcePosition, _damageDealer, _ignoreArmour);
    }

    public override void TakeDamageAndKnockback(int _damage, int _knockback, Vector3 _sourcePosition, Person _damageDealer, bool _ignoreArmour = false)
    {
        //This keeps the whole thing at top if transfer/loop works
        if (throwableCover.Alive() && TransferenceObject.TryTransferDamageAndKnockback(this, _damage, _knockback, _sourcePosition, _damageDealer, _ignoreArmour))
        {
            return;
        }
        // Same fallback as TakeDamage: the cover takes both damage and knockback directly.
        throwableCover.TakeDamageAndKnockback(_damage, _knockback, _sourcePosition, _damageDealer, _ignoreArmour);
    }

    //Not used
    public override void SaveData(IDataBlockRecorder writer)
    {
    }


    //Not used
    public override void LoadData(DataBlock data)
    {
    }


    //Not used
    public override void FinishLoadingData()
    {
    }
}
