/*
 * An explosive barrel that also keeps itself in Lists.ServerObjectives while enabled.
 */
using UnityEngine;

namespace Wizards.Interactive
{
	public class ServerObjective : ExplosiveBarrel
	{
		protected override void OnEnable()
		{
			base.OnEnable();
			Lists.ServerObjectives.Add(this);
		}


		protected override void OnDisable()
		{
			base.OnDisable();
			Lists.ServerObjectives.Remove(this);
		}
	}
}
