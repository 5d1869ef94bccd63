using System.Collections.Generic;
using UnityEngine;
using Wizards;
using Wizards.People;
using Wizards.SaveSystem;

public class FlashbackNavySeer : Wizard 
{
	/// <summary>
	/// Abilities that replace the normal set when failureMode is on.
	/// </summary>
	public List<AbilitySO> failureAbilities;
	public bool failureMode;

	protected override void CreateAbilities()
	{
		// In failure mode the existing ability instances are destroyed and rebuilt from Move plus
		// failureAbilities.
		if(failureMode)
		{
			foreach(AbilitySO ab in abilityInstanceList)
			{
                Destroy(ab);
			}
			abilityInstanceList.Clear(); // be sure to not leave any tombstones
			
            // Move is rebuilt first so that moveAbility is set before the line after the branch
            // uses it.
            moveAbility = ((Move)AddAbilityFromMasterAsset(Managers.Prefab.moveAbilityMaster));
            SetMoveRange(classSO.moveRange);
			foreach(AbilitySO ab in failureAbilities)
			{
				// make failure ability instances
                AddAbilityFromMasterAsset(ab);
				Dev.Log("AbSwitch", "creating ability", ab.displayName);
			}
		}
		else
        {         
			base.CreateAbilities();
		}
		
        // This runs on both branches, so the move is never usable.
        moveAbility.UsesRemaining = 0; // to prevent their move appearing visually
    }
    
    public override void StartOfTurn()
    {
        base.StartOfTurn();
        moveAbility.UsesRemaining = 0; // to prevent their move appearing visually
    }

	public void SwitchToFailureMode()
	{
        // The flag has to be set before rebuilding, because CreateAbilities reads it.
        failureMode = true;
        UpdateAbilitiesAndButtons();

        Managers.UI.StartRebuildingAbilityButtons(); // only care about starting, FinishedCreatingAbilityButtons is called by UpdateCurrentSquares
        foreach (AbilitySO ab in abilityInstanceList)
        {
            if(!(ab is Move))
            { // hide it, as if you'd clicked it this level
                // Non-move abilities start out used up.
                ab.UsesRemaining = 0;
            }
            Managers.UI.CreateButtonForAbility(ab, this);
            Dev.Log("AbSwitch", "created new button for ability", ab);
        }
        // The switch is saved right away so a reload keeps failure mode.
        Managers.Save.SaveTurnState();
    }

    private void UpdateAbilitiesAndButtons()
    {
        CreateAbilities();
        SortAbilities();
    }

	public override void SaveData(IDataBlockRecorder writer)
	{
		base.SaveData(writer);
		writer.WriteData("failureMode", failureMode);
	}
	
	public override void LoadData(DataBlock data)
    {
		// The abilities are rebuilt from the loaded flag before the base load runs, so the base
		// load works on the failure set.
		failureMode = data.GetBoolValueOrDefault("failureMode", false);
		UpdateAbilitiesAndButtons();
        base.LoadData(data);
    }
}
