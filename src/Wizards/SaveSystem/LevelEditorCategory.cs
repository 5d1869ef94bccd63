/*
 * Categories for grouping items in the level editor. None is listed fourth, so the default value
 * is Level.
 */
namespace Wizards.SaveSystem
{
    public enum LevelEditorCategory
    {
        Level,
        Wizards,
        Misc,
        None,
        Interactive,
        Police,
        Reactor,
        Mafia,
        Scripting,
        Chapel,
        Doors,
        PeopleVariants,
    }
}
