/*
 * Base for non-player characters: Awake sets allegiance through an overridable hook that defaults
 * to Wizards, and the hostile-target list is always empty.
 */
using System.Collections.Generic;
using Wizards.People;

public class NPC : Person
{
    protected override void Awake()
    {
        base.Awake();
        
        SetAllegiance();
    }

    protected virtual void SetAllegiance()
    {
        allegiance = Allegiance.Wizards;
    }

    public override IEnumerable<Person> GetHostileTargetsList(bool _excludeNonAITargets)
    {
        return new List<Person>();
    }
}
