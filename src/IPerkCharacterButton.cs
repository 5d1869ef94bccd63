using Wizards.People;

/// <summary>
/// A character button on a perks panel.
/// </summary>
public interface IPerkCharacterButton
{
    CharacterNames character { get; }

    void AssignCharacter(CharacterNames _character);
}
