using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Wizards.UI;
using Xunit;

public class MenuJobTests
{
    static void W(string s) => File.AppendAllText("/tmp/mt/out.txt", s + "\n");
    static void Errs() { W("errors " + Game.Errors.Count + "\n" + string.Join("\n", Game.Errors.Select(e => string.Join("\n", e.Split('\n').Take(4))).Distinct().Take(5))); Game.Errors.Clear(); }

    [Fact]
    public void Explore()
    {
        Game.Boot();
        ExampleGame.NewGame();
        Game.Run(ExampleGame.InFirstTurn, 1200);
        Errs();
        Managers.Turn.CompleteLevel();
        Game.Frames(60);
        W("after complete: " + ExampleGame.Status() + " mode " + Mode.mode + " menu " + Managers.InGameMenu.MenuMode + " endpanel " + Managers.InGameMenu.levelEndPanel.IsActive + " running " + Managers.InGameMenu.levelEndPanel.running);
        Errs();
        Game.Frames(300);
        W("btn " + Managers.InGameMenu.levelEndPanel.advanceButton.SimulateClick());
        Game.Frames(120);
        W("after advance: " + ExampleGame.Status() + " mode " + Mode.mode);
        Errs();
        Managers.Turn.CompleteLevel();
        Game.Frames(360);
        W("btn " + Managers.InGameMenu.levelEndPanel.advanceButton.SimulateClick());
        Game.Frames(200);
        W("after advance2: " + ExampleGame.Status() + " mode " + Mode.mode);
        Errs();
        Game.Frames(600);
        W("after dialog wait: " + ExampleGame.Status() + " mode " + Mode.mode);
        Errs();
        // reboot
        var folder = Game.SaveFolder;
        Host.Reset();
        ExampleGame.Boot(Path.Combine(AppContext.BaseDirectory, "StreamingAssets"), folder);
        Game.Run(() => Managers.MainMenu != null && Managers.MainMenu.mainMenuLoaded);
        Game.Frames(60);
        W("rebooted: " + ExampleGame.Status());
        Errs();
        var play = UnityEngine.Object.FindObjectOfType<PlayPanel>(true);
        MenuHelper.SetMode(MenuMode.play); Game.Frames(3);
        W("continue visible " + play.playButton.gameObject.activeInHierarchy + " click " + play.playButton.SimulateClick());
        Game.Frames(200);
        W("after continue: " + ExampleGame.Status() + " mode " + Mode.mode);
        Errs();
    }

    [Fact]
    public void Explore2()
    {
        Game.Boot();
        Game.Frames(60);
        var play = UnityEngine.Object.FindObjectOfType<PlayPanel>(true);
        MenuHelper.mainMenu.SetMenuMode(MenuMode.main, true);
        MenuHelper.SetMode(MenuMode.play); Game.Frames(3);
        W("chapter select click " + play.missionSelectButton.SimulateClick());
        Game.Frames(200);
        W("hub: " + ExampleGame.Status() + " mode " + Mode.mode + " meta " + Managers.MetaMenu?.currentScene + " menu " + Managers.InGameMenu.MenuMode + " scenes " + SceneManager.sceneCount);
        Errs();
        var mm = Managers.MetaMenu;
        W("chapter btn " + mm.chapterButton.SimulateClick()); Game.Frames(10);
        W("hub: meta " + Managers.MetaMenu?.currentScene + " menu " + Managers.InGameMenu.MenuMode + " chap active " + Managers.InGameMenu.chapterSelectPanel.IsActive);
        Errs();
        W("perk btn " + mm.perkButton.SimulateClick()); Game.Frames(10);
        W("hub: meta " + Managers.MetaMenu?.currentScene + " menu " + Managers.InGameMenu.MenuMode);
        Errs();
        W("outfit btn " + mm.outfitButton.SimulateClick()); Game.Frames(10);
        W("hub: meta " + Managers.MetaMenu?.currentScene + " menu " + Managers.InGameMenu.MenuMode);
        Errs();
        W("next btn " + mm.nextStageButton.SimulateClick()); Game.Frames(200);
        W("after next: " + ExampleGame.Status() + " mode " + Mode.mode);
        Errs();
    }
}
