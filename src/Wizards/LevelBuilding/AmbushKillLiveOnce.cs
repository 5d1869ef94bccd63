/*
 * Variant of the finale Liv takedown objective that changes only the name, and picks its
 * description text from whether killedLiv is set.
 */
namespace Wizards.LevelBuilding
{
	public class AmbushKillLiveOnce : FinaleKillLivOnce
	{
		public override string Name => "Try to take down Liv Kennedy";

		public override string Description
		{
			get
			{
				if (! killedLiv) { return "I mean, it's worth a shot."; }
				return "Taking her down burns one of her attacks this turn, but doesn't achieve much else.";
			}
		}
	}
}
