using Wizards.SaveSystem;
using UnityEngine;
using Wizards.People;
using Wizards.LevelBuilding;
using Wizards.Interactive;

/// <summary>
/// Lets a scientist use an intel item. 
/// </summary>
[CreateAssetMenu(menuName="Abilities/Use Intel")]
    public class UseIntel : UseInteractibleSO
    {
        
    }
