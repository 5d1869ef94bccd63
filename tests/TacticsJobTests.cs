using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Wizards.People;
using Xunit;

// J9 select, J10 move, J11 deploy, J13 level objects, J14 camera and time: through the example
// scene's first turn, driven by the stand-in keyboard and mouse as the player would.
public class TacticsJobTests
{
    static void W(string s) => System.IO.File.AppendAllText("/tmp/tt/out.txt", s + "\n");

    static void FirstTurn()
    {
        Game.Boot();
        Managers.Stage.LoadFlashbackLevel(new Wizards.SaveSystem.LevelFile(ExampleGame.Mission, "01 Lobby"));
        Game.Run(ExampleGame.InFirstTurn, 1200);
        Game.Frames(5);
    }

    static Wizard WizardNamed(string name) => Lists.RealWizards.First(w => w.classSO.className == name);

    static void Key(Key key)
    {
        Keyboard.current.Press(key);
        Game.Frames(1);
        Keyboard.current.Release(key);
        Game.Frames(1);
    }

    /// <summary>Points the mouse at the middle of a tile, through the game camera.</summary>
    static void Point(GridPosition at)
    {
        Mouse.current.MoveTo(Managers.Camera.camera.WorldToScreenPoint(at.AsVector3()));
        Game.Frames(2);
    }

    static void Click(string button, GridPosition at)
    {
        Point(at);
        Mouse.current.Press(button);
        Game.Frames(1);
        Mouse.current.Release(button);
        Game.Frames(1);
    }

    [Fact]
    public void TabNumberKeysAndClicksSelectWizardsAndAbilitiesAndHighlightTheirTargets()
    {
        FirstTurn();
        Wizard seer = WizardNamed("Seer"), witch = WizardNamed("Witch");
        Assert.Same(seer, Managers.Control.GetSelectedWizard());

        Key(UnityEngine.InputSystem.Key.Tab);
        Assert.Same(witch, Managers.Control.GetSelectedWizard());
        Key(UnityEngine.InputSystem.Key.Digit2);
        Assert.IsType<WitchPunch>(witch.SelectedAbility);
        Key(UnityEngine.InputSystem.Key.Digit1);
        var move = Assert.IsType<Move>(witch.SelectedAbility);
        Game.Frames(1);
        W(string.Join(",", Enumerable.Range(0, 7).SelectMany(x => Enumerable.Range(0, 5).Select(z => new GridPosition(x, z))).Where(p => Managers.TileSprite.GetSpritesAtPosition(p).Any()).Select(p => p + ":" + string.Join("/", Managers.TileSprite.GetSpritesAtPosition(p).Select(s => s.config.type)))));
        Assert.Contains(Managers.TileSprite.GetSpritesAtPosition(new GridPosition(3, 2)), s => s.config.type == move.tileSprite);

        Click("leftButton", seer.gridPosition);
        Assert.Same(seer, Managers.Control.GetSelectedWizard());
        W(string.Join("\n", Game.Errors.Select(e => e.Split('\n')[0]).Distinct()));
        Assert.Empty(Game.Errors);
    }
}
