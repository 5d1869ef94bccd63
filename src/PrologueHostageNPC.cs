/*
 * Hostage whose allegiance is set every frame: Enemies while inside a sealed room, Wizards
 * otherwise. Its death message plays only on the hit that takes health from above zero to zero or
 * below, so further hits stay silent.
 */
using Wizards;
using Wizards.Dialog.Speech;
using Wizards.People;
using UnityEngine;

public class PrologueHostageNPC : NPC
{
    protected          override void Update()
    {
        base.Update();

        if (Managers.Rooms.PositionIsInSealedRoom(transform.position))
        {
            allegiance = Allegiance.Enemies;
        }
        else
        {
            allegiance = Allegiance.Wizards;
        }
        
    }

    public override void TakeDamage(int _damage, Vector3 _sourcePosition, Person _damageDealer, bool _ignoreArmour = false)
    {
        bool _aliveBeforeDamage = (currentHealth > 0);
        
        base.TakeDamage(_damage, _sourcePosition, _damageDealer, _ignoreArmour);

        if ((currentHealth <= 0) && (_aliveBeforeDamage))
        {
            Managers.Speech.HandleMessage(GameSpeechManager.hostageDeadMessage);
        }
    }
}
