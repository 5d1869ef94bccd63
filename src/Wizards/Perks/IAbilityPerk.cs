/*
 * A perk tied to one ability, with display and save names, info-panel options and a flag for not
 * raising the ability's level.
 */
namespace Wizards.Perks
{
    public interface IAbilityPerk
    {
        bool ShowInInfoPanel { get; }
        string DisplayName { get; }
        string Description { get; }
        string InfoPanelNameOverride { get; }
        string SaveName { get; }
        AbilitySO ApplicableAbility { get; }
        bool DoesNotIncreaseAbilityLevel { get; }
    }
}
