using Wizards.SaveSystem;
using UnityEngine;
using Wizards.People;
using Wizards.LevelBuilding;
using Wizards.Interactive;

/// <summary>
/// Lets a scientist use an objective item. 
/// </summary>
[CreateAssetMenu(menuName="Abilities/Use Objective")]
    public class UseObjective : UseInteractibleSO
    {
        
    }
