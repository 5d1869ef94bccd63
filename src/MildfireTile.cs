/*
 * A saveable hazard tile that, every frame, flags its grid position as dangerous and places an
 * invisible hazard sprite there, staying in Lists.MildfireTiles while enabled. AffectPerson burns
 * a person once per unit action, because recentVictim clears each frame when no unit is acting.
 */
using Wizards;
using Wizards.Interactive;
using UnityEngine;
using Wizards.TileSprite;
using System.Collections.Generic;
using Wizards.Effects;
using Wizards.People;

public class MildfireTile : SaveableGameplayObject {

	protected Person recentVictim;
	public int damage;

	virtual protected void Update () {
		Managers.DangerGrid.SetTileAsDangerous(gridPosition);
		Managers.TileSprite.PlaceTileSprite(TileSpriteType.InvisibleHazard, gridPosition);
        UpdateRecentVictim();
	}
	protected void UpdateRecentVictim() {
        if (!Managers.Turn.GetUnitIsActing()) {
            recentVictim = null;
        }
	}
	virtual protected void OnEnable() {
		Lists.MildfireTiles.Add(this);
	}
	virtual protected void OnDisable() {
		Lists.MildfireTiles.Remove(this);
	}
	/// <summary>
	/// recentVictim is recorded even when fire damage is blocked, so the protection message also
	/// appears only once.
	/// </summary>
	public virtual void AffectPerson(Person victim){
		if (victim != recentVictim) {
            if (Dev.CanTakeFireDamage(victim)) {
                Managers.Events.Log(victim.displayName, "was burned by a patch of Mildfire");
                victim.TakeDamageAndKnockback(damage, 0, gridPosition, null, true);
            } else {
                Managers.Events.Log(victim.displayName, "was protected from Mildfire damage");
            }
			recentVictim = victim;
		}
	}
}
