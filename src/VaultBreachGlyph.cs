/*
 * A floor glyph that only CharacterNames.WitchCop can place, and only from the tile the glyph is
 * on; a sound plays on use. VaultManaStash reads the used flag of every glyph.
 */
using UnityEngine;
 
using Wizards;
using Wizards.People;
using Wizards.Interactive;
using Wizards.LevelBuilding;
 
public class VaultBreachGlyph : Interactible
{
    public GameObject placeHereMarker;
    public GameObject placedGlyph;
 
    public AudioClip placeSound;
 
    protected override bool WizardQualifiesForAbility (Wizard wizard)
    {
        return (wizard.classSO.character == CharacterNames.WitchCop);
    }
 
    override public bool InteractingIsAllowedFromAndTo(GridPosition _position, GridPosition _fromPosition)
    {
        return _position == _fromPosition;
    }
    override public void UsedBy (Person person)
    {
        base.UsedBy(person);
 
        Managers.Sound.PlaySound(placeSound);
    }
 
    void Update ()
    {
        placeHereMarker.SetActive(!used);
        // In the level editor, the placed glyph stays visible even before it is used.
        placedGlyph.SetActive(used || Mode.LevelEditor());
    }
}
