/*
 * Keeps this enemy down at zero health, both when it is created and again just before the base
 * loading finishes.
 */
using UnityEngine;
using Wizards;
using Wizards.AI;
using Wizards.Animation;
using Wizards.People;
using Wizards.SaveSystem;

public class Corpse : Enemy
{
	protected override void Awake()
	{
		base.Awake();
		physicalState = "down";
		currentHealth = 0;
	}
	
	public override void FinishLoadingData()
	{
		physicalState = "down";
		currentHealth = 0;
		base.FinishLoadingData();
	}
}
