/*
 * Makes a character speak a line, optionally followed by a reply, when the ability is used;
 * without personToTarget it targets only the user's own tile, otherwise any living person of that
 * person's class.
 */
using UnityEngine;
using Wizards.People;

[CreateAssetMenu(menuName = "Abilities/SayALine")]
public class SayALine : AbilitySO
{
    public string line;
    public CharacterNames character;

    public string replyLine;
    public CharacterNames replyCharacter;

    public Person personToTarget;

    public override bool CanTargetPositionFrom(GridPosition _targetPosition, GridPosition _sourcePosition)
    {
        //Can only use from your current position
        if (personToTarget == null)
        {
            return _targetPosition == _sourcePosition;
        }
        else
        {
            Person p = Dev.LivingPersonAtPosition(_targetPosition);
            if (p != null)
            {
                // Matches by classSO, not by the exact person.
                if (p.classSO == personToTarget.classSO)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public override GridPosition FindBestTargetPosition(GridPosition _fromPosition)
    {
        return _fromPosition;
    }

    public override void CommitAbility(GridPosition _position)
    {
        base.CommitAbility(_position);

        Managers.Speech.Say(character, line);
        // The reply is skipped only when replyLine equals the empty string.
        if (replyLine != "")
        {
            Managers.Speech.Say(replyCharacter, replyLine);
        }
    }
}
