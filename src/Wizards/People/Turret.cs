using System.Collections.Generic;
using System.Linq;
using Wizards.Interactive;

namespace Wizards.People
{
    /// <summary>
    /// An enemy gun emplacement. Wizards can switch it off, or hack it to their side from its
    /// controls terminal; an enemy drone can repair it back.
    /// </summary>
    public class Turret : Enemy
    {
        /// <summary>
        /// True while it is switched off, hacked or fighting for anyone but the enemies.
        /// </summary>
        public bool CanBeRepaired => conditions.HasCondition("Off") || conditions.HasCondition("Hacked") || allegiance != Allegiance.Enemies;

        /// <summary>
        /// Gives every turret controls terminal the turret closest to it.
        /// </summary>
        public static void AssignTerminals()
        {
            List<TurretControlsTerminal> _terminals = Lists.ControlTerminals.Select(terminal => terminal as TurretControlsTerminal).ExcludeNull().ToList();
            List<Turret> _turrets = Lists.Enemies.Select(enemy => enemy as Turret).ExcludeNull().ToList();
            Dev.LinkClosestPairs(_turrets, _terminals,
            (_turret, _terminal) => { _terminal.myTurret = _turret; });
        }
    }
}
