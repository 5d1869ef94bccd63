/*
 * Abstract base for bomber objectives. It finds the first person whose class is the militia bomber
 * and that person's PlantBomb ability; the ability lookup gives null when no bomber was found.
 */
using System.Linq;
using Wizards.People;
using UnityEngine;

namespace Wizards.LevelBuilding
{
    public abstract class BomberObjective : LevelObjective
    {
		protected Person FindBomber()
		{
			return Lists.People.FirstOrDefault(person => person.classSO.character == CharacterNames.MilitiaBomber);
		}

		protected static PlantBomb FindAbility(Person _bomber)
		{
			return _bomber?.GetAbilityOfType<PlantBomb>() as PlantBomb;
		}
	}
}
