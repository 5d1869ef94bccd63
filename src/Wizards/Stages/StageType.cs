/*
 * The kinds of stage the game can run, from gameplay and dialog to menus and unlock screens.
 * Gameplay is the default value.
 */
namespace Wizards.Stages
{
    public enum StageType
    {
        Gameplay,
        Dialog,
        Perks,
        Bootstrap,
        Map,
        TitleCard,
        Generated,
        Scene,
        MainMenu,
        MetaMenu,
        MissionUnlock,
        ChatUnlock,
        ChapterScreen,
        MapCredits,
        PerkUnlock,
        PerkRatings,
    }

}
