/*
 * Plays the first turn of a corridor level by feeding the simulated mouse and keyboard and
 * stepping frames, then checks selection, moving, deploying, level objects, attacks, conditions
 * and camera control. FirstTurn is the setup every test calls first. It releases buttons and keys
 * an earlier test may have left down, plays through to the level, waits for the wizards' turn and
 * clears logged errors. Each test's closing empty-errors check therefore sees only its own errors.
 * The input helpers move the pointer first and run frames between press and release, so the game
 * sees each change in a frame of its own.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Wizards.People;
using Xunit;

// J9 select, J10 move, J11 deploy, J13 level objects, J14 camera and time: through the first turn of the
// example's "Tactics Examples" level (wizards in a corridor with starting positions, intel, an enemy),
// reached from New Game through the campaign and driven by the stand-in keyboard and mouse as the player would.
public class TacticsJobTests
{
    static void FirstTurn()
    {
        // The input devices carry over between tests; a button still down would turn the next
        // test's first click or drag into a held one.
        foreach (var button in new[] { "leftButton", "rightButton" }) Mouse.current.Release(button);
        foreach (var key in new[] { UnityEngine.InputSystem.Key.Space, UnityEngine.InputSystem.Key.LeftCtrl }) Keyboard.current.Release(key);
        Game.PlayTo("Game_TacticsExamples", "01 Corridor");
        // Waits until the turn manager exists, wizards are listed and it is the wizards' turn,
        // with a budget of 1200 frames.
        Game.Run(() => Managers.Turn != null && Lists.RealWizards.Count > 0 && Managers.Turn.IsWizardTurn(), 1200);
        Game.Frames(60); // the camera glides to the level's view
        Game.Errors.Clear();
    }

    /// <summary>
    /// Matches on the class name; First throws when no real wizard has that class, which fails the
    /// test.
    /// </summary>
    static Wizard WizardNamed(string name) => Lists.RealWizards.First(w => w.classSO.className == name);

    /// <summary>Points the mouse at the middle of a tile, through the game camera.</summary>
    static void Point(GridPosition at)
    {
        // The tile's world position is projected through the current camera, so the pointer lands
        // on the tile wherever the camera has moved.
        Mouse.current.MoveTo(Managers.Camera.camera.WorldToScreenPoint(at.AsVector3()));
        // Two frames pass before returning so hover effects are in place when the caller checks
        // them.
        Game.Frames(2);
    }

    /// <summary>
    /// Press and release fall in separate frames, so the game sees the button go down and then up;
    /// the orders in these tests act on the release.
    /// </summary>
    static void Click(string button, GridPosition at)
    {
        Point(at);
        Mouse.current.Press(button);
        Game.Frames(1);
        Mouse.current.Release(button);
        Game.Frames(1);
    }

    /// <summary>Left-clicks a point of the screen (the HUD's class panels and ability buttons).</summary>
    static void ClickScreen(Vector3 at)
    {
        Mouse.current.MoveTo(at);
        Game.Frames(2);
        Mouse.current.Press("leftButton");
        Game.Frames(1);
        Mouse.current.Release("leftButton");
        Game.Frames(1);
    }

    /// <summary>Clicks the selected wizard's ability button for T with the pointer.</summary>
    static void ChooseAbility<T>() where T : AbilitySO
        => ClickScreen(Managers.UI.abilityButtons.ActiveItems.First(c => c.button.Ability is T).button.transform.position);

    // J9
    [Fact]
    public void TabNumberKeysAndClicksSelectWizardsAndAbilitiesAndHighlightTheirTargets()
    {
        FirstTurn();
        Wizard seer = WizardNamed("Seer"), witch = WizardNamed("Witch");
        // The Seer is the selected wizard when the turn begins.
        Assert.Same(seer, Managers.Control.GetSelectedWizard());

        // Tab moves the selection on to the next wizard, here the Witch.
        Game.Keys(UnityEngine.InputSystem.Key.Tab);
        Assert.Same(witch, Managers.Control.GetSelectedWizard());
        // Number keys pick abilities by slot: 2 is the Witch's punch and 1 is Move.
        Game.Keys(UnityEngine.InputSystem.Key.Digit2);
        Assert.IsType<WitchPunch>(witch.SelectedAbility);
        Game.Keys(UnityEngine.InputSystem.Key.Digit1);
        var move = Assert.IsType<Move>(witch.SelectedAbility);
        // One frame lets the move highlights be drawn; (3,2) is expected to be a tile Move can
        // reach.
        Game.Frames(1);
        Assert.Contains(Managers.TileSprite.GetSpritesAtPosition(new GridPosition(3, 2)), s => s.config.type == move.tileSprite);

        // Left-clicking a wizard's tile selects that wizard.
        Click("leftButton", seer.gridPosition);
        Assert.Same(seer, Managers.Control.GetSelectedWizard());

        // The class panels and the ability buttons each take the clicks in their own place.
        ClickScreen(Object.FindObjectsOfType<ClassPanel>().First(p => p.myPerson == witch).transform.position);
        Assert.Same(witch, Managers.Control.GetSelectedWizard());
        ChooseAbility<WitchPunch>();
        Assert.IsType<WitchPunch>(witch.SelectedAbility);
        Assert.Empty(Game.Errors);
    }

    // J10
    [Fact]
    public void ReleasingTheOrderButtonOnAReachableTileWalksTheWizardThereAndSavesAnUndoPoint()
    {
        FirstTurn();
        Wizard seer = WizardNamed("Seer");
        ChooseAbility<Move>();
        // Points are read before the order; the walk should cost exactly one.
        int actionPoints = seer.actionPointsRemaining;
        var target = new GridPosition(2, 3);

        Click("rightButton", target);
        // The walk is over only when the Seer stands on the target and no unit is still acting.
        Game.Run(() => seer.gridPosition == target && !Managers.Turn.GetUnitIsActing(), 600);
        Assert.Equal(actionPoints - 1, seer.actionPointsRemaining);
        // The undo point is a save file named after the ability, with index 0, in the save
        // directory.
        Assert.True(System.IO.File.Exists(Wizards.SaveSystem.SaveManager.saveDirectory + "Move state 0.gsf"));
        Assert.Empty(Game.Errors);
    }

    // J14
    [Fact]
    public void ScrollDragAndKeysZoomPanRotateAndResetTheCameraAndCtrlSlowsTime()
    {
        FirstTurn();
        Transform camera = Managers.Camera.camera.transform;
        // The distance from the camera to the point it looks at measures the zoom.
        float Distance() => Vector3.Distance(camera.position, Managers.Camera.lookPosition);
        float distance = Distance();
        Vector3 look = Managers.Camera.lookPosition;
        Quaternion rotation = camera.rotation;

        // One notch of the wheel moves the camera out by more than one unit.
        Mouse.current.Scroll(new Vector2(0, 1));
        Game.Frames(2);
        Assert.True(Distance() > distance + 1f);

        Mouse.current.MoveTo(new Vector2(900, 500));
        // While Space is held, pointer motion pans the view; the pointer moves 300 pixels left in
        // that time.
        Keyboard.current.Press(UnityEngine.InputSystem.Key.Space);
        Game.Frames(2);
        Mouse.current.MoveTo(new Vector2(600, 500));
        Game.Frames(2);
        Keyboard.current.Release(UnityEngine.InputSystem.Key.Space);
        Game.Frames(2);
        Assert.True(Managers.Camera.lookPosition.x > look.x + 1f); // the ground follows the pointer left

        Mouse.current.Press("rightButton");
        // Dragging right with the right button held, 20 pixels a frame from 600 to 1000, has to
        // turn the camera by more than 10 degrees and, while held, slow time below 1.
        for (int x = 600; x <= 1000; x += 20) { Mouse.current.MoveTo(new Vector2(x, 500)); Game.Frames(1); }
        Assert.True(Quaternion.Angle(rotation, camera.rotation) > 10f);
        Assert.True(Time.timeScale < 1f);
        Mouse.current.Release("rightButton");

        var reset = Object.FindObjectOfType<ResetCameraPositionButton>();
        Game.ClickAt(reset); // once the turn number has faded
        // 120 frames give the reset time to glide back to the first distance, look point and
        // rotation, with time back at normal speed.
        Game.Frames(120);
        Assert.Equal(distance, Distance(), 1);
        Assert.True(Vector3.Distance(look, Managers.Camera.lookPosition) < 0.1f);
        Assert.True(Quaternion.Angle(rotation, camera.rotation) < 1f);
        Assert.Equal(1f, Time.timeScale);

        // Ctrl alone slows time to 0.2; after release, 60 frames bring it back to 1.
        Keyboard.current.Press(UnityEngine.InputSystem.Key.LeftCtrl);
        Game.Frames(2);
        Assert.Equal(0.2f, Time.timeScale, 2);
        Keyboard.current.Release(UnityEngine.InputSystem.Key.LeftCtrl);
        Game.Frames(60);
        Assert.Equal(1f, Time.timeScale);
        Assert.Empty(Game.Errors);
    }

    // J14: with Ctrl the scroll wheel zooms over the editor's wider range, out and in.
    [Fact]
    public void CtrlScrollZoomsOverTheEditorsRange()
    {
        FirstTurn();
        float Distance() => Vector3.Distance(Managers.Camera.camera.transform.position, Managers.Camera.lookPosition);
        // Ctrl is pressed only when asked but always released, so every call ends with Ctrl up.
        void Scroll(float y, bool ctrl, int times)
        {
            if (ctrl) Keyboard.current.Press(UnityEngine.InputSystem.Key.LeftCtrl);
            for (int i = 0; i < times; i++) { Mouse.current.Scroll(new Vector2(0, y)); Game.Frames(1); }
            Keyboard.current.Release(UnityEngine.InputSystem.Key.LeftCtrl);
            Game.Frames(1);
        }
        // 40 notches outward with Ctrl end at the editor's maximum, so the zoom stops there.
        Scroll(1, true, 40);
        Assert.Equal(Managers.Camera.editorMaxDistance, Distance(), 1);
        // Without Ctrl, 40 notches inward stop at the normal minimum.
        Scroll(-1, false, 40);
        Assert.Equal(Managers.Camera.minDistance, Distance(), 1);
        // With Ctrl the zoom goes past that minimum, on to editorMinDistance.
        Scroll(-1, true, 40);
        Assert.Equal(Managers.Camera.editorMinDistance, Distance(), 1);
    }

    // J14: a mouse drag that pans the view stays a pan when it comes back to its start: the view follows it on.
    [Fact]
    public void AMouseDragBroughtBackToItsStartKeepsPanning()
    {
        FirstTurn();
        Mouse.current.MoveTo(new Vector2(900, 500));
        Game.Frames(1);
        Mouse.current.Press("leftButton");
        // The path runs 200 pixels left, back through the start at 900, then on to 1100; passing
        // the start point must not end the pan.
        foreach (int x in new[] { 900, 800, 700, 800, 900, 900, 1000, 1100 }) { Mouse.current.MoveTo(new Vector2(x, 500)); Game.Frames(2); }
        Vector3 dragged = Managers.Camera.lookPosition;
        Mouse.current.MoveTo(new Vector2(900, 500));
        Game.Frames(2);
        Mouse.current.Release("leftButton");
        Game.Frames(2);
        // The return to 900 still moves the view by more than a unit, so the pan is still
        // following the pointer.
        Assert.True(Vector3.Distance(dragged, Managers.Camera.lookPosition) > 1f);
    }

    // J14: a window resized narrower than 16:9 (here portrait) widens the view so it still shows the 16:9 width.
    [Fact]
    public void ANarrowWindowKeepsTheWidthOfTheSixteenByNineView()
    {
        FirstTurn();
        // The screen size is stored here and put back in finally, so later tests get the usual
        // window even when an assert fails.
        var (width, height) = (Screen.width, Screen.height);
        try
        {
            Screen.width = 900;
            Screen.height = 1200;
            Game.Frames(2);
            Camera camera = Managers.Camera.camera;
            float requested = CameraComponent.FromCamera(camera).FOV;
            // Half the visible width as a tangent: tan of half the vertical angle times the
            // 900/1200 aspect of 0.75.
            float halfWidth = Mathf.Tan(camera.fieldOfView / 2 * Mathf.Deg2Rad) * 900f / 1200f;
            // The target is tan of half the requested FOV times 16/9; for a requested 60°, 0.577 ×
            // 1.778 = 1.026, so tan(v/2) must reach 1.026 / 0.75 = 1.368, a vertical angle near
            // 107.7°.
            Assert.Equal(Mathf.Tan(requested / 2 * Mathf.Deg2Rad) * 16f / 9f, halfWidth, 3);
        }
        finally { (Screen.width, Screen.height) = (width, height); }
    }

    // J11
    [Fact]
    public void OnTheDeployTurnAWizardInTheCorridorRepositionsToAStartingPositionOnlyAndForFree()
    {
        FirstTurn();
        Wizard seer = WizardNamed("Seer");
        // The level's first turn is the deploy turn.
        Assert.True(Managers.Turn.IsDeployTurn());
        int actionPoints = seer.actionPointsRemaining;

        ChooseAbility<Reposition>();
        Assert.IsType<Reposition>(seer.SelectedAbility);
        Click("rightButton", new GridPosition(2, 1)); // corridor, but no starting position
        // The refused order leaves the Seer where it started, on (3,1).
        Assert.Equal(new GridPosition(3, 1), seer.gridPosition);
        // Hovering a starting position before clicking checks that pointing alone does not deploy
        // the wizard.
        Point(new GridPosition(1, 1));
        Assert.False(Managers.Turn.AllWizardsAreDeployed()); // previewing the new place
        Click("rightButton", new GridPosition(1, 1));
        Game.Frames(5);
        Assert.Equal(new GridPosition(1, 1), seer.gridPosition);
        // Repositioning in the deploy turn costs no action points.
        Assert.Equal(actionPoints, seer.actionPointsRemaining);
        Assert.True(Managers.Turn.AllWizardsAreDeployed());
        Assert.Empty(Game.Errors);
    }

    // J13
    [Fact]
    public void AWizardNextToIntelGetsItsContextAbilityAndUsingItSpendsTheIntelForMana()
    {
        FirstTurn();
        Wizard seer = WizardNamed("Seer");
        // Single fails unless the level has exactly one interactible.
        var intel = Assert.Single(Lists.Interactibles);
        int mana = seer.mana;

        ChooseAbility<UseIntel>();
        Click("rightButton", intel.gridPosition);
        // Waits for the use to finish, with a budget of 600 frames.
        Game.Run(() => !Managers.Turn.GetUnitIsActing(), 600);
        Assert.True(intel.used);
        Assert.Equal(mana + 1, seer.mana);
        // The context ability is gone once the intel is spent.
        Assert.DoesNotContain(seer.abilityInstanceList, a => a is UseIntel);
        Assert.Empty(Game.Errors);
    }

    // J17
    [Fact]
    public void ReleasingTheOrderButtonWithThePunchOnTheEnemyBesideTheWitchPaysAndDamagesIt()
    {
        FirstTurn();
        Wizard witch = WizardNamed("Witch");
        var cop = Assert.Single(Lists.Enemies);
        // Tab selects the Witch, who stands beside the enemy.
        Game.Keys(UnityEngine.InputSystem.Key.Tab);
        ChooseAbility<WitchPunch>();
        int actionPoints = witch.actionPointsRemaining, health = cop.currentHealth;

        Click("rightButton", cop.gridPosition);
        Game.Run(() => !Managers.Turn.GetUnitIsActing(), 600);
        Assert.Equal(actionPoints - 1, witch.actionPointsRemaining);
        // The punch costs one action point and deals two damage.
        Assert.Equal(health - 2, cop.currentHealth);
        Assert.Empty(Game.Errors);
    }

    // J15
    [Fact]
    public void ThePoisonDartLeavesTheEnemyPoisonedWhichCostsItHealthWhenForeseenAndShowsWhenHovered()
    {
        FirstTurn();
        var cop = Assert.Single(Lists.Enemies);
        int health = cop.currentHealth;
        ChooseAbility<BeamAttack>(); // the Seer's Poison Dart
        Click("rightButton", cop.gridPosition);
        Game.Run(() => !Managers.Turn.GetUnitIsActing(), 600);
        var poisoned = cop.conditions.GetCondition("Poisoned");
        Assert.NotNull(poisoned);
        // The dart itself takes no health here; the poison acts only when actions are foreseen.
        Assert.Equal(health, cop.currentHealth);

        Game.Keys(UnityEngine.InputSystem.Key.Enter); // Foresee
        Game.Run(() => Managers.Turn.ActionsForeseen(), 600);
        // Foreseeing applies one point of poison damage.
        Assert.Equal(health - 1, cop.currentHealth);
        // Hovering the enemy fills the info panel with its status items, one of which has to show
        // the condition's header.
        Point(cop.gridPosition);
        Assert.Contains(Managers.UI.infoPanel.GetComponentsInChildren<StatusItem>(),
            item => item.GetComponentInChildren<TMPro.TextMeshProUGUI>().text.Contains(poisoned.GetHeader())); // its icon and name
        Assert.Empty(Game.Errors);
    }
}
