/*
 * Names the characters that can be referenced. None is listed first, so it is the enum's default
 * value.
 */
namespace Wizards.People
{
    public enum CharacterNames
    { 
        None,
        RiotPriest,
        WitchCop,
        NavySeer,
        NecroMedic,
        Liv,
        TalkingCop,
        Hostage,
        Pyromancer,
        Druid,
        Monk,
        Warlock,
        OtherNecro,
        DreamZan,
        MilitiaBomber,
        DreamDall,
    }
}
