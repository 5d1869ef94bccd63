// The title menu scene's own objects: MainMenuScene with its menu panels and their buttons.
using UnityEngine;
using Wizards.UI;
using static Placeholders;

public static class ExampleMenus
{
    /// <summary>
    /// Builds the title scene under one root. The camera and its zoom point are its children, then
    /// come five panels. A button is kept in a panel field only when that field names it. Buttons
    /// given only a menu mode are stored nowhere.
    /// </summary>
    public static MainMenuScene BuildTitleMenu()
    {
        var scene = new GameObject("MainMenuScene").AddComponent<MainMenuScene>();
        var t = scene.transform;
        scene.cameraTransform = Child(t, "Camera").transform;
        scene.cameraZoomLocation = Child(t, "CameraZoom").transform;
        scene.cameraMoveTime = 0.5f;

        var main = Panel<BasicMenuPanel>(t, "MainPanel");
        main.menuMode = MenuMode.main;
        Button(main.transform, "Play", MenuMode.play);
        scene.quitButton = Button(main.transform, "Quit");

        var play = Panel<PlayPanel>(t, "PlayPanel");
        play.playButton = Button(play.transform, "Continue");
        play.newGameButton = Button(play.transform, "New Game");
        play.missionSelectButton = Button(play.transform, "Chapter Select");
        play.levelEditorButton = Button(play.transform, "Level Editor");
        Button(play.transform, "Workshop Levels", MenuMode.workshopLevels);
        Button(play.transform, "Back", MenuMode.main, MainMenuButton.ButtonAction.Back);

        var newGame = Panel<NewGamePanel>(t, "NewGamePanel");
        newGame.newGameButton = Button(newGame.transform, "Start Over");

        var difficulty = Panel<NewGameDifficultyPanel>(t, "NewGameDifficultyPanel");
        difficulty.easierButton = Button(difficulty.transform, "Easier");
        difficulty.defaultButton = Button(difficulty.transform, "Default");
        difficulty.hardButton = Button(difficulty.transform, "Hard");

        var privacy = Panel<FirstLaunchMenuPanel>(t, "FirstLaunchPanel");
        privacy.playButton = Button(privacy.transform, "Continue");

        // Runs only after every panel and button exists. The true argument lets
        // GetComponentsInChildren reach the panels, which Panel left inactive. It also returns the
        // MainMenuScene on the root itself.
        foreach (var mb in scene.GetComponentsInChildren<MonoBehaviour>(true)) Fill(mb, mb.transform, null);
        return scene;
    }

    /// <summary>
    /// Makes a named child of parent holding a VerticalLayoutGroup and T. The child is switched off
    /// at once, so every panel starts hidden.
    /// </summary>
    static T Panel<T>(Transform parent, string name) where T : AbstractMenuPanel
    {
        var go = Child(parent, name, true);
        go.SetActive(false);
        ((RectTransform)go.transform).anchoredPosition = new Vector2(900, 900); // its buttons in a column, each in its own place
        go.AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
        return go.AddComponent<T>();
    }

    static MainMenuButton Button(Transform parent, string label, MenuMode mode = MenuMode.main, MainMenuButton.ButtonAction action = MainMenuButton.ButtonAction.Code)
    {
        var button = Child(parent, label, true).AddComponent<MainMenuButton>();
        // A button keeps Code only when it has neither a target mode nor an action. Quit (main,
        // Code) stays Code. Play (play, Code) becomes MenuMode. Back (main, Back) keeps Back.
        button.actionType = mode != MenuMode.main || action != MainMenuButton.ButtonAction.Code ? (action == MainMenuButton.ButtonAction.Code ? MainMenuButton.ButtonAction.MenuMode : action) : action;
        button.menuMode = mode;
        return button;
    }
}
