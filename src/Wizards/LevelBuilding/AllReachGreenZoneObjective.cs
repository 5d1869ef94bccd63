/*
 * Level objective that is complete only when every real wizard is alive and standing on a Green
 * Zone position, and failed as soon as any wizard is dead. failureBlocksCommit is true only when
 * no NecroMedic character is found in gameplay. The editor panel compares the level's Green Zone
 * tile count with the wizard count.
 */
using System.Linq;
using Wizards.People;
using UnityEngine;

namespace Wizards.LevelBuilding
{
    public class AllReachGreenZoneObjective : LevelObjective
    {
        public override string Name => "All team members must reach the Green Zone";

        public override string Description
        {
            get
            {
                if (IsObjectiveFailed()) { return "Consider rewinding, unless you have a plan to bring back the dead."; }
				return "";
            }
        }

		private int WizardsInGreenZone => 
			(from _wizard in Lists.RealWizards where _wizard.Alive() && Dev.PositionIsGreenZone(_wizard.gridPosition) select _wizard).Count();

		protected override bool failureBlocksCommit => Managers.Characters.FindCharacterInGameplay(CharacterNames.NecroMedic) == null;

		public override bool IsObjectiveFailed()
        {
			return AnyWizardsDead;
		}

		public override bool IsObjectiveComplete()
		{
			if (AnyWizardsDead) { return false; }

			// Only living wizards on Green Zone positions are counted. With no real wizards the
			// test is 0 >= 0 and passes.
			if (WizardsInGreenZone >= Lists.RealWizards.Count())
			{
				return true;
			}

			return false;
		}

		public override bool LevelEditorUI()
        {
			var greenZoneTiles = Managers.Level.levelContainer.GetChildrenWithTag("Green Zone").Count();
			GUILayout.Box($"{greenZoneTiles} Green Zone tiles\nfor {Lists.RealWizards.Count()} wizards");
			return false;
		}
    }
}
