/*
 * Names each menu screen with a fixed number from 0 to 35.
 */
namespace Wizards.UI
{ 
    public enum MenuMode
    {
        /// <summary>
        /// Values are explicit and main is 0, so main is the default value. A new mode would take
        /// the next free number, and changing a number changes which mode any stored value stands
        /// for.
        /// </summary>
        main = 0,

        credits = 1,
        privacy = 2,
        /// <summary>
        /// privacyFirstLaunch is its own mode, separate from privacy, so the two screens can be
        /// told apart.
        /// </summary>
        privacyFirstLaunch = 3,

        endMission = 4,
        feedback = 5,
        bugReport = 6,
        workshopLevels = 7,
        missionSelect = 8,
        developer = 9,
        perks = 10,
        options = 11,
        play = 12,

        videoSettings = 13,
        gameplayOptions = 14,
        levelRating = 15,

        endDemo = 16,
    
        generatorProgress = 17,

        newGame = 18,
        menuSceneBreachAnim = 19,
        soundOptions = 20,
        missionCharacterSelect = 21,
        quickPerks = 22,
        chatSelect = 23,
        outfits = 24,

        controlOptions = 25,
        controlRebind = 26,
        difficultyOptions = 27,
        chapterSelect = 28,
        newGameChapterSelect = 29,
        chapterIntro = 30,
        perkRatings = 31,
        newGameDifficulty = 32,
        dreamSelect = 33,
        musicRating = 34,
        patchNotes = 35,
    }
}
