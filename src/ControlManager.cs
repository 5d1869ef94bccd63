/*
 * Reads player input every frame through Managers.Input and routes it to the game: selecting
 * wizards and abilities, issuing ability orders, panning, rotating and zooming the camera, menu
 * back and open actions, and developer shortcuts. The component holds the currently selected
 * wizard, plus a locked grid position that is set after a successful targeted order. While the
 * cursor stays on that tile, the cursor properties report it as null. Selection, order issuing,
 * panning and rotating each check a Managers.ClickPriority level before acting, and request it
 * when they take the input. Update runs these in a fixed order: drop a dead selection, clear the
 * lock, select, issue orders, pan, then rotate.
 */
using UnityEngine;
using Wizards.People;
using Wizards.TileSprite;
using Wizards.UI;
using Wizards.Interactive;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using Wizards.Controls;
using Wizards;
using System.Linq;
using UnityEngine.InputSystem;

public class ControlManager : MonoBehaviour {
    /// <summary>
    /// Because this is false, SelectLastUsedWizard always takes the branch that calls SelectWizard
    /// with ability selection on, and never restores the last ability by name.
    /// </summary>
    public static readonly bool RewindKeepSelectedAbility = false;
    /// <summary>
    /// Minimum Managers.Camera.currentPanDistance a mouse drag must reach before PanControls treats
    /// it as a real pan and claims the alreadyPanningPriority.
    /// </summary>
    private static readonly float panTolerance = .5f;
    private static readonly float buttonPanSpeed = 5f;
    private static readonly float centerOnWizardSideLimit = .1f;
    private static readonly float centerOnWizardTopLimit = .15f;
    /// <summary>
    /// Cumulative cursor movement, in cursor-position units, that a mouse drag must exceed before
    /// MouseIsRotating reports true and the camera starts rotating.
    /// </summary>
    private static float _deltaToRotateAt = 100; 

    private Wizard selectedWizard;

    /// <summary>
    /// The value -1 matches no wizard, so SelectLastUsedWizard then falls back to the first wizard
    /// in Lists.RealWizards.
    /// </summary>
    private int lastSelectedWizardInstanceID = -1;
    /// <summary>
    /// AbilityClassName recorded when a wizard is selected or a rewind overrides it.
    /// AbilityIsAutoSelected compares the live ability against it.
    /// </summary>
    private string lastSelectedAbilityName;
    private Vector3 lastPosition;
    /// <summary>
    /// Dev.nullVector is a sentinel here, so the first UpdateMousePosition call only records the
    /// cursor and returns a zero delta instead of a jump from the origin.
    /// </summary>
    private Vector3 lastMousePosition;
    /// <summary>
    /// Mouse movement summed while the rotate control is held but rotation has not yet begun. It is
    /// reset to 0 when the start priority is denied or the control is idle.
    /// </summary>
    private float cumulativeRotateDelta = 0;
    /// <summary>
    /// True from the frame a mouse or keyboard pan sets its anchor until the pan control is
    /// released or the pan conditions fail. While it is true, the stick pan in Update is skipped.
    /// </summary>
    private bool panning;
    public bool levelEditorTextInputMode = false;
    public TextInputHelper activeTextInput = null;

    public bool TextInputMode {
        get {
            // Drops a text input whose object has become inactive, so a hidden field cannot keep
            // text mode switched on.
            if (activeTextInput != null && !activeTextInput.gameObject.activeInHierarchy) {
                activeTextInput = null;
            }
            return levelEditorTextInputMode || activeTextInput != null;
        }
    }

    private bool LevelEditorEnabled {
        get {
            // The level editor counts as active for camera controls only while it is not blocking
            // gameplay controls.
            return Mode.LevelEditor() && !Managers.LevelEditor.BlockGameplayControls;
        }
    }


    /// <summary>
    /// Set after a targeted order succeeds. Update clears it once the cursor leaves that tile, or
    /// once the selected wizard's ability is no longer Reposition.
    /// </summary>
    private GridPosition lockedPosition = GridPosition.NullGridPosition;

    public GridPosition CursorGridPosition {
        get {
            GridPosition gridPos = Dev.GetCursorPosition().AsGridPosition();
            // While the cursor is on the locked tile, callers see NullGridPosition. For example,
            // after ordering a move to (3,4), the cursor still resting on (3,4) reads as null, so
            // that tile cannot be targeted again straight away.
            if (lockedPosition != GridPosition.NullGridPosition) {
                if (gridPos == lockedPosition)
                    gridPos = GridPosition.NullGridPosition;
            }
            return gridPos;
        }
    }
    public Vector3 CursorVectorPosition {
        get {
            Vector3 vectorPos = Dev.GetCursorPosition();
            // Same rule as CursorGridPosition, but it returns Dev.nullVector for the locked tile.
            if (lockedPosition != GridPosition.NullGridPosition) {
                if (vectorPos.AsGridPosition() == lockedPosition)
                    return Dev.nullVector;
            }
            return vectorPos;
        }
    }

    void Start() {
        lastPosition = transform.position;
        lastMousePosition = Dev.nullVector;
        panning = false;
        levelEditorTextInputMode = false;
        activeTextInput = null;

    }

    void Update() {
        // A wizard that died while selected is deselected first, so the rest of this frame never
        // acts on a dead wizard.
        if (selectedWizard != null && !selectedWizard.Alive()) {
            DeselectWizard();
        }

        if (lockedPosition != GridPosition.NullGridPosition) {
            // If no wizard is selected, only moving the cursor off the tile releases the lock.
            if (Dev.GetCursorPosition().AsGridPosition() != lockedPosition || (selectedWizard != null && !(selectedWizard.SelectedAbility is Reposition)))
                lockedPosition = GridPosition.NullGridPosition;
        }


        // Starts a new coroutine each frame. It stores the rounded move vector at the end of this
        // frame, so during the next frame's Update moveButtonValue holds the previous frame's
        // input. VerticalPositiveDown and VerticalNegativeDown rely on that to detect a press
        // edge.
        StartCoroutine(UpdateDirectionInputRoutine());

        // Selection runs before order issuing, so a click that selection claims through
        // ClickPriority is seen by IssueOrderControls in the same frame.
        SelectionControls();
        IssueOrderControls();

        if (Managers.Input.ControlDown(InputManager.Control.CameraReset)) {
            Managers.Camera.ResetCamera();
        }

        PanControls();
        RotateControls();

        // Menu back and open handling is skipped during the title card and the chapter intro menu.
        if (
        !Mode.TitleCard() &&
        !(Mode.AnyMenu() && MenuHelper.GetMode() == MenuMode.chapterIntro)) {
            bool backClicked = false;
            if (Managers.Input.ControlDown(InputManager.Control.MenuBack) || Managers.Input.ControlDown(InputManager.Control.Escape)) {
                // Back and Escape first look for an active, available, interactable cancel button.
                // Only the first one returned is clicked, and clicking it suppresses the fallback
                // menu logic below.
                var clickableBackButtons = GameObject.FindObjectsOfType<MainMenuButton>()
                    .Where(b => b.gameObject.activeInHierarchy && b.isCancelButton && b.IsAvailable() && b.CanvasIsInteractible);
                var firstClickableBackButton = clickableBackButtons.FirstOrDefault();
                if (firstClickableBackButton != null) {
                    firstClickableBackButton.SimulateClick();
                    backClicked = true;
                }
            }
            if (!backClicked) {
                // Inside a menu, Back or Escape goes back if MenuHelper allows it. Otherwise, in
                // the in-game menu, MenuOpen or Escape closes the menu. Outside menus, the same
                // keys open the main menu.
                if (Mode.InGameMenu() || Mode.MenuScene()) {
                    if ((Managers.Input.ControlDown(InputManager.Control.MenuBack) || Managers.Input.ControlDown(InputManager.Control.Escape)) &&
                        MenuHelper.CanUseMenuBackControl()) {
                        MenuHelper.Back();
                    }
                    else if (Mode.InGameMenu() && (Managers.Input.ControlDown(InputManager.Control.MenuOpen) || Managers.Input.ControlDown(InputManager.Control.Escape))) {
                        Managers.InGameMenu.ExitMenuViaMenuOpenControl();
                    }
                }
                else if (Managers.Input.ControlDown(InputManager.Control.MenuOpen) || Managers.Input.ControlDown(InputManager.Control.Escape)) {
                    Managers.InGameMenu.LaunchInMode(MenuMode.main);
                }
            }
        }

        if (Managers.Input.ControlDown(InputManager.Control.Screenshot)) {
            Managers.Screenshot.ScreenshotKeyPressed();
        }

        if (Mode.Game()) {

            if (Managers.Input.ControlDown(InputManager.Control.Foresee)) {
                Managers.UI.forseeButton.SimulateClick();
            }

            if (Managers.Input.ControlDown(InputManager.Control.EndTurn)) {
                Dev.Log("EnterNoUI", "Endturn pressed");
                Managers.UI.commitButton.SimulateClick();
            }

            if (Managers.Input.ControlDown(InputManager.Control.Rewind)) {
                // Only raises a flag; the turn manager acts on the rewind.
                Managers.Turn.rewindSignal = true;
            }

            if (Managers.Input.ControlDown(InputManager.Control.SelectNextWizard)) {
                SelectNextWizard();
            }
            else if (Managers.Input.ControlDown(InputManager.Control.SelectPrevWizard)) {
                SelectNextWizard(true);
            }
            // GetNextAbility returns null when no wizard is selected, so selectedWizard is
            // non-null whenever foundAbility is set.
            AbilitySO foundAbility = null;
            if (Managers.Input.ControlDown(InputManager.Control.SelectNextAbility)) {
                foundAbility = GetNextAbility();
            }
            else if (Managers.Input.ControlDown(InputManager.Control.SelectPrevAbility)) {
                foundAbility = GetNextAbility(true);
            }
            if (foundAbility != null) {
                selectedWizard.SelectedAbility = foundAbility;
                // On a gamepad, abilities that need a target move the virtual cursor to the
                // nearest tile they can target. Abilities used immediately leave the cursor alone.
                if (!selectedWizard.SelectedAbility.useImmediatelyWhenSelected) {
                    if (Managers.Input.GamepadMode) {
                        WarpCursorToValidPosition();
                    }
                }
            }

            // The loop stops at the first number key held down, even when no visible button exists
            // at that index. For example, Num3 with two visible buttons yields null from
            // ElementAtOrDefault(2), so nothing is activated and the loop still breaks.
            for (int i = 1; i <= 9; i++) {
                if (Managers.Input.ControlDown(string.Format("Num{0}", i))) {
                    if (Managers.UI.abilityButtons.ActiveItems
                        .Where(c => c.gameObject.activeInHierarchy)
                        .ElementAtOrDefault(i - 1) is var abilityButtonContainer) {
                        if (abilityButtonContainer != null &&
                        abilityButtonContainer.button != null &&
                        abilityButtonContainer.button.CanBeActivated) {
                            abilityButtonContainer.button.ActivateAbilityButton();
                        }
                        break;
                    }
                }
            }

            Vector2 panStickVector = Managers.Input.PanStickVector;
            // While Pan is held on a gamepad, the virtual-cursor stick pans the camera instead of
            // the pan stick. Any stick movement locks the virtual cursor, and releasing Pan
            // unlocks it.
            if (Managers.Input.ControlIsPressed(InputManager.Control.Pan) &&
                Managers.Input.CurrentControlIsDevice(InputManager.Control.Pan, InputManager.Device.Gamepad)) {
                panStickVector = Managers.Input.VectorValue(InputManager.Control.VirtualCursor);
                if (panStickVector.magnitude > 0) {
                    Managers.VirtualCursor.locked = true;
                }
            }
            else if (!Managers.Input.ControlIsPressed(InputManager.Control.Pan)) {
                Managers.VirtualCursor.locked = false;
            }
            Vector3 input = new Vector3(panStickVector.x, 0, panStickVector.y);
            // A squared-magnitude threshold of 0.1 (stick length about 0.32) ignores small stick
            // drift. Stick panning is skipped while a mouse drag pan is active, and the input is
            // scaled by buttonPanSpeed (5).
            if (!panning && input.sqrMagnitude > 0.1f) {
                Managers.Camera.PanCameraButton(input * buttonPanSpeed);
            }
        }
        if (Mode.Game() || Mode.GameSpeech()) {
            if (Managers.Input.ControlDown(InputManager.Control.CameraRotationLock)) {
                Managers.Camera.autoRotate = !Managers.Camera.autoRotate;
            }
        }

        if (Managers.Input.ControlIsPressed(InputManager.Control.SlowMo)) {
            Managers.Time.ChangeTimeScale(0.2f, 0.1f, 0.1f);
        }
        // Zoom
        if (Mode.Game() || LevelEditorEnabled) {
            // Holding Ctrl passes levelEditor: true to every camera zoom or clip call below.
            var controlPressed = Keyboard.current != null && Keyboard.current.ctrlKey.IsPressed();
            // In developer mode with Shift held in game, the scroll axis changes the clip lerp
            // instead of zoom: a positive axis decreases it and a negative axis increases it.
            if (Mode.Game() &&
                Managers.Debug.DeveloperMode() &&
                Keyboard.current != null &&
                Keyboard.current.shiftKey.IsPressed()) {
                if (Managers.Input.AxisValue(InputManager.Control.Zoom) > 0) {
                    Managers.Camera.DecreaseClipLerp(levelEditor: controlPressed);
                }
                else if (Managers.Input.AxisValue(InputManager.Control.Zoom) < 0) {
                    Managers.Camera.IncreaseClipLerp(levelEditor: controlPressed);
                }
            }
            else {
                // A positive scroll axis increases zoom distance. The held ZoomOut and ZoomIn
                // controls are only read when the axis is exactly zero, and ZoomOut is checked
                // first.
                if (Managers.Input.AxisValue(InputManager.Control.Zoom) > 0) {
                    Managers.Camera.IncreaseZoomDistance(levelEditor: controlPressed);
                }
                else if (Managers.Input.AxisValue(InputManager.Control.Zoom) < 0) {
                    Managers.Camera.DecreaseZoomDistance(levelEditor: controlPressed);
                }
                else if (Managers.Input.ControlIsPressed(InputManager.Control.ZoomOut)) {
                    Managers.Camera.DecreaseZoomContinuous();
                }
                else if (Managers.Input.ControlIsPressed(InputManager.Control.ZoomIn)) {
                    Managers.Camera.IncreaseZoomContinuous();
                }
            }
        }
        Dev.Log("Skip", "textmodefalse");

        // Developer-only shortcuts: pause, photo-mode UI toggle, level editor, level skip, mission
        // completion and repeating the last action.
        if (Managers.Debug.DeveloperMode()) {
            if (Managers.Input.ControlDown(InputManager.Control.Pause)) {
                Managers.Time.TogglePauseMode();
            }
            if (Managers.Input.ControlDown(InputManager.Control.ToggleUI)) { // Toggle all UI for screenshots
                Dev.Log("UIToggle", "toggle button pressed");
                Managers.UI.TogglePhotoMode();
            }

            // The level editor is not opened from the save list or when it is already loaded.
            if (Managers.Input.ControlDown(InputManager.Control.LevelEditor) && !Mode.SaveList() && !Mode.LevelEditor()) {
                Managers.Stage.LoadLevelEditor();
            }

            if (Mode.Game() ||
                Mode.GameSpeech() ||
                Mode.Dialogue()) {
                if (Managers.Input.ControlDown(InputManager.Control.SkipLevel)) {
                    Dev.Log("Skip", "Skip button pressed");
                    Managers.Stage.SkipLevelButtonPressed();
                }
                if (Managers.Input.ControlDown(InputManager.Control.CompleteMission)) {
                    Managers.Level.CompleteMission();
                }
            }

            if (Mode.Game() && Managers.Input.ControlDown(InputManager.Control.RepeatLastAction)) {
                Managers.Turn.repeatSignal = true;
            }
        }

    }

    /// <summary>
    /// Builds the visible, activatable abilities in button order and steps one place from the
    /// current ability, wrapping around. For example, with three abilities and the current one at
    /// index 2, forward gives (2+1)%3=0 and reverse gives (2+3-1)%3=1. Adding len before
    /// subtracting keeps C#'s % from going negative.
    /// </summary>
    public AbilitySO GetNextAbility(bool _reverse = false) {
        if (selectedWizard != null) {
            var abilityList = Managers.UI.abilityButtons.ActiveItems
                .Where(c => c.gameObject.activeInHierarchy && c.button.CanBeActivated)
                .Select(c => c.button.Ability)
                .ToList();
            if (abilityList.Any()) {
                // If the current ability is not in the list, index stays 0. Forward then returns
                // element 1 (or element 0 when the list has one entry), and reverse returns the
                // last element.
                if (selectedWizard.SelectedAbility != null) {
                    int index = 0;
                    int len = abilityList.Count;
                    for (int i = 0; i < len; i++) {
                        if (abilityList[i] == selectedWizard.SelectedAbility) {
                            index = i;
                            break;
                        }
                    }
                    if (_reverse) {
                        index = (index + len - 1) % len;
                    }
                    else {
                        index = (index + 1) % len;
                    }
                    return abilityList[index];
                }
                else {
                    // With no ability selected, both directions return the first activatable
                    // ability.
                    return abilityList.First();
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Scans every valid level position and picks the one nearest the cursor tile that the selected
    /// ability can target. The strict &lt; keeps the first position visited when distances tie.
    /// Precise abilities are skipped, and if no tile qualifies the cursor is not moved.
    /// </summary>
    private void WarpCursorToValidPosition() {
        if (selectedWizard.SelectedAbility is WizardPreciseAbility) {
            return;
        }
        float _bestDist = float.MaxValue;
        GridPosition _bestPosition = CursorGridPosition;
        bool _foundAny = false;
        Managers.Level.ForEachValidPosition((x, z) => {
            var pos = new GridPosition(x, z);
            var dist = GridPosition.Distance(pos, CursorGridPosition);
            if (dist < _bestDist && selectedWizard.SelectedAbility.CanTargetPosition(pos)) {
                _bestDist = dist;
                _bestPosition = pos;
                _foundAny = true;
            }
        });
        if (_foundAny) {
            // The chosen tile is projected through the game camera to screen coordinates, because
            // the virtual cursor is warped in screen space.
            var point = Managers.Camera.camera.WorldToScreenPoint(_bestPosition.AsVector3());
            Vector2 newPos = point;
            Managers.VirtualCursor.WarpTo(newPos);
        }
    }

    public bool CanSelectWizardsAndAbilities() {
        return Managers.Turn.IsWizardTurn() && Mode.Game();
    }

    /// <summary>
    /// Handles mouse or keyboard drag panning; gamepad panning is handled in Update instead. A pan
    /// begins only if startPanningPriority is still available, and it anchors at the cursor
    /// position.
    /// </summary>
    private void PanControls() {
        if ((Mode.Game() || LevelEditorEnabled || Mode.GameSpeech()) &&
            !Managers.Level.usingCreditsCamera &&
            Managers.Input.ControlIsPressed(InputManager.Control.Pan) &&
            !Managers.Input.CurrentControlIsDevice(InputManager.Control.Pan, InputManager.Device.Gamepad)) {
            if (!panning && Managers.ClickPriority.Check(ClickPriority.startPanningPriority)) {
                Managers.Camera.SetPanAnchor(Managers.Input.CursorPosition);
                panning = true;
            }
            if (panning) {
                bool clickMustBeCounted = false;
                // A mouse drag claims alreadyPanningPriority only after the camera has moved at
                // least panTolerance. Non-mouse pan devices claim it at once. Below the tolerance,
                // the pan is abandoned if another consumer has taken the start priority, so a
                // short click can still select or order.
                if (Managers.Camera.currentPanDistance >= panTolerance ||
                    !Managers.Input.CurrentControlIsDevice(InputManager.Control.Pan, InputManager.Device.Mouse)) {
                    Managers.ClickPriority.Request(ClickPriority.alreadyPanningPriority);
                    clickMustBeCounted = true;
                }
                else if (!Managers.ClickPriority.Check(ClickPriority.startPanningPriority)) {
                    panning = false;
                }

                Managers.Camera.PanCamera(Managers.Input.CursorPosition, clickMustBeCounted);

                if (clickMustBeCounted) {
                    Managers.Cursor.Set(CursorManager.CursorType.pan);
                }
            }
        } else {
            // Any frame in which the pan conditions fail ends the pan, which lets the stick pan in
            // Update resume.
            panning = false;
        }
    }

    private void RotateControls() {
        // The cursor delta is taken every frame, even when not rotating, so it always measures
        // only the last frame's movement.
        Vector3 _heightVector = UpdateMousePosition();
        if ((Mode.Game() || LevelEditorEnabled || Mode.GameSpeech()) &&
            !Managers.Level.usingCreditsCamera &&
            Managers.Input.ControlIsPressed(InputManager.Control.CameraRotate) &&
            !Managers.LevelEditor.IsPaintingNow()) {
            // With a mouse, rotation waits until the summed movement exceeds _deltaToRotateAt.
            // Other devices rotate at once, because MouseIsRotating is then true.
            if (!MouseIsRotating()) {
                if (Managers.ClickPriority.Check(ClickPriority.startRotatingPriority)) {
                    var currentMouseDelta = _heightVector.magnitude / Time.unscaledDeltaTime;
                    float maxMouseDelta = 2000f;
                    // The first delta of a drag is discarded if it moves at 2000 or more units per
                    // second. For example, 50 units over a 0.02 s frame is 2500/s and is ignored,
                    // while 50 units over 0.05 s is 1000/s and counts.
                    if (cumulativeRotateDelta == 0 && currentMouseDelta >= maxMouseDelta) {
                        Dev.Log("cumulativeMouseDelta", "<color=red>ignoring delta", _heightVector.magnitude, "cumulative", cumulativeRotateDelta, "per second", currentMouseDelta, "</color>");
                    }
                    else {
                        cumulativeRotateDelta += _heightVector.magnitude;
                        Dev.Log("cumulativeMouseDelta", "applying delta", _heightVector.magnitude, "cumulative", cumulativeRotateDelta, "per second", currentMouseDelta);
                    }
                }
                else {
                    cumulativeRotateDelta = 0;
                }
                if (MouseIsRotating()) {
                    Managers.ClickPriority.Request(ClickPriority.alreadyRotatingPriority);
                }
            }
            else {
                Managers.ClickPriority.Request(ClickPriority.alreadyRotatingPriority);
                // The delta is normalized to screen size, so a drag across the full screen width
                // gives x = 1 whatever the resolution.
                _heightVector.x = _heightVector.x / Screen.width;
                _heightVector.y = _heightVector.y / Screen.height;
                Managers.Camera.RotateCamera(_heightVector);
                Managers.Time.ChangeTimeScale(0.3f, 0.2f, 0.5f);
                // The cursor stays hidden while rotating and is shown again once the rotate
                // control is idle.
                Managers.Cursor.SetVisible(false);
            }
        }
        else if ((!Managers.Input.ControlUp(InputManager.Control.CameraRotate) && !Managers.Input.ControlIsPressed(InputManager.Control.CameraRotate))) {
            cumulativeRotateDelta = 0;
            if (!Mode.LevelEditor() &&
               (Managers.UI == null ||
                (!Managers.UI.photoMode &&
                 Managers.Camera.autoRotate))) {
                Dev.Log("CamReset", "Trying to reset");
            }
            Managers.Cursor.SetVisible(true);
        }
    }

    public bool MouseIsRotating() {
        // True for any non-mouse rotate device, so keyboard or gamepad rotation skips the mouse
        // dead zone.
        return (cumulativeRotateDelta > _deltaToRotateAt ||
            !Managers.Input.CurrentControlIsDevice(InputManager.Control.CameraRotate, InputManager.Device.Mouse));
    }

    private void SelectionControls() {
        // Only acts in game mode. Looks up the solid target under the cursor tile, and an
        // undeployed person counts as no target.
        TargetableObject tempTO = Dev.SolidTargetAtPosition(CursorGridPosition);

        if (Mode.Game()) { // select wizards, select abilities
            if (tempTO as Person is Person tempP &&
                !tempP.IsDeployed) {
                tempTO = null;
                tempP = null;
            }
            if (tempTO != null) {
                Dev.Log("EnumLog", tempTO.clickPriority);
                // The target reacts to hover only when its own click priority is available.
                // Pressing Select claims that priority, and releasing Select selects the wizard
                // nearest the cursor.
                if (Managers.ClickPriority.Check(tempTO.clickPriority)) {
                    tempTO.OnCursorHover();
                    if (CanSelectWizardsAndAbilities()) {
                        if (Managers.Input.ControlIsPressed(InputManager.Control.Select)) {
                            Managers.ClickPriority.Request(tempTO.clickPriority);
                        }
                        if (tempTO as Wizard != null && tempTO != selectedWizard) {
                            Managers.Cursor.Set(CursorManager.CursorType.leftClick);
                        }
                        if (Managers.Input.ControlUp(InputManager.Control.Select) && CanSelectWizardsAndAbilities()) {
                            Managers.ClickPriority.Request(tempTO.clickPriority);
                            SelectWizardUnderCursor();
                        }
                    }
                }
            }
            else {
                Interactible interactibleTO = Dev.InteractibleAtPosition(CursorGridPosition);
                // With no solid target, hover feedback tries, in order, an interactible that
                // handles the cursor, an info panel under the cursor, and finally tile sprite info
                // for the cursor tile.
                if (interactibleTO == null || !interactibleTO.OnCursorOver()) {
                    var mouseOver = Dev.GetObjectUnderCursor<InfoPanelMouseOver>();
                    if (mouseOver != null) {
                        mouseOver.ShowInfoPanel();
                    }
                    else {
                        var pos = CursorGridPosition;
                        Managers.TileSprite.ShowTileSpriteInfo(pos);
                    }
                }
            }
            // Deselect acts on release. With a mouse, the first press drops the ability and a
            // second press drops the wizard. On a gamepad, a wizard with an ability calls
            // SelectMoveOrDeselect(true) instead.
            if (Managers.Input.ControlUp(InputManager.Control.Deselect) && Managers.ClickPriority.Check(ClickPriority.deselectPriority)) {
                Managers.ClickPriority.Request(ClickPriority.deselectPriority);
                if (selectedWizard != null) {
                    if (selectedWizard.SelectedAbility != null) {
                        if (Managers.Input.GamepadMode) {
                            selectedWizard.SelectMoveOrDeselect(true);
                        }
                        else {
                            selectedWizard.DeselectAbility();
                        }
                    }
                    else {
                        DeselectWizard();
                    }
                }
            }
        }
    }
    private void IssueOrderControls() {
        if (Managers.Turn.ReadyToReceiveWizardOrders()) {

            if (selectedWizard != null &&
                selectedWizard.SelectedAbility != null &&
                Managers.ClickPriority.Check(ClickPriority.issueOrderPriority)) {
                // Immediate abilities fire while IssueOrder is pressed and target
                // FindBestTargetPosition from the wizard's tile. The move state is saved first and
                // deleted again when no target is found and the ability is not adaptive, so an
                // attempt that does nothing leaves no saved move.
                if (selectedWizard.SelectedAbility.useImmediatelyWhenSelected &&
                    selectedWizard.SelectedAbility.IsAvailable()) {
                    if (Managers.Input.ControlIsPressed(InputManager.Control.IssueOrder)) {
                        Managers.ClickPriority.Request(ClickPriority.issueOrderPriority);
                        var usageString = string.Format("{0} used {1}", selectedWizard.name, selectedWizard.SelectedAbility.AbilityClassName);
                        var targetPosition = selectedWizard.SelectedAbility.FindBestTargetPosition(selectedWizard.gridPosition);
                        var extraUsageString = selectedWizard.SelectedAbility.GetUsageString(targetPosition);
                        Managers.Save.SaveMoveState(usageString, extraUsageString);
                        if (targetPosition == GridPosition.NullGridPosition && !selectedWizard.SelectedAbility.adaptive) {
                            Managers.Save.DeleteLastMoveState();
                        }
                        else {
                            selectedWizard.SelectedAbility.CommitAbility(targetPosition);
                        }
                    }
                }
                else {

                    // Targeted abilities show the mouse tile sprite and the usable area every
                    // frame. The order is only sent when IssueOrder is released over a usable
                    // position; pressing just claims issueOrderPriority so other click consumers
                    // back off.
                    Managers.TileSprite.PlaceTileSprite(TileSpriteType.MousePos, CursorGridPosition);

                    selectedWizard.HighlightUseOnPosition(selectedWizard.SelectedAbility);
                    if (selectedWizard.CanUseSelectedAbilityOnPosition(CursorVectorPosition)) {
                        if (selectedWizard.SelectedAbility.faceCursorWhileAiming) {
                            selectedWizard.TurnToFacePosition(CursorGridPosition);
                        }
                        if (Managers.Input.ControlIsPressed(InputManager.Control.IssueOrder)) {
                            Managers.ClickPriority.Request(ClickPriority.issueOrderPriority);
                        }
                        if (Managers.Input.ControlUp(InputManager.Control.IssueOrder)) {
                            Managers.ClickPriority.Request(ClickPriority.issueOrderPriority);

                            var usageString = string.Format("{0} used {1}", selectedWizard.name, selectedWizard.SelectedAbility.AbilityClassName);
                            Managers.Save.SaveMoveState(usageString, selectedWizard.GetAbilityUsageString(CursorVectorPosition));
                            if (selectedWizard.TryToUseSelectedAbilityOnPosition(CursorVectorPosition)) {
                                // A successful order locks the cursor tile, so the same tile reads
                                // as null until the cursor moves or the ability stops being
                                // Reposition.
                                lockedPosition = CursorGridPosition;
                            }
                            else {
                                if (selectedWizard.SelectedAbility as Move != null) {
                                    Dev.LogError("MoveBug", "Move failed after click for", selectedWizard.name, "to pos:", CursorVectorPosition);
                                }
                                // A failed attempt removes the move state saved just before it.
                                Managers.Save.DeleteLastMoveState();
                            }

                        }
                    }

                }
            }
        }
    }

    /// <summary>
    /// Rounded move input from the end of the previous frame, written by
    /// UpdateDirectionInputRoutine.
    /// </summary>
    private Vector2Int moveButtonValue;

    IEnumerator UpdateDirectionInputRoutine() {
        yield return new WaitForEndOfFrame();
        moveButtonValue = Vector2Int.RoundToInt(Managers.Input.MoveVector);
    }

    public bool VerticalPositiveDown() {
        // True only on the frame the rounded vertical input becomes 1. For example, stick y 0.7
        // rounds to 1 while last frame's value was 0, so this returns true; if the stick is still
        // held next frame, the stored value is 1 and it returns false.
        return Mathf.RoundToInt(Managers.Input.MoveVector.y) == 1 && moveButtonValue.y != 1;
    }

    public bool VerticalNegativeDown() {
        return Mathf.RoundToInt(Managers.Input.MoveVector.y) == -1 && moveButtonValue.y != -1;
    }

    public void SelectWizardByCharacterName(CharacterNames name) {
        // Expects the named character to be a Wizard. The direct cast throws for another non-null
        // type, and a null result selects nothing.
        var wizard = (Wizard)Managers.Characters.FindCharacterInGameplay(name);
        if (wizard != null) {
            SelectWizard(wizard, true);
        }
    }

    public Wizard GetSelectedWizard() {
        return selectedWizard;
    }

    public void DeselectWizard() {
        if (selectedWizard != null) {
            selectedWizard.Deselect();
            selectedWizard = null;
        }
        // Tile sprites are cleared even when no wizard was selected.
        Managers.TileSprite.ClearAllTileSprites();
    }
    /// <summary>
    /// Call this when a mouse click happens.  Returns false if no wizard was selected, true if one was.
    /// </summary>
    private bool SelectWizardUnderCursor() {
        float bestDist = 0.65f; // This cutoff determines what actually selects a Wizard when they're close together, but it shouldn't matter too much
        Vector3 cursorPosition = Dev.GetCursorPosition();
        Wizard wizard = null;
        // Keeps the closest alive wizard within 0.65 world units of the cursor, shrinking the
        // cutoff as it goes. For example, wizards at 0.5 and 0.3 units give the one at 0.3.
        foreach (Wizard tempWizard in Lists.RealWizards) {
            if (tempWizard.Alive()) {
                float dist = Vector3.Distance(tempWizard.transform.position, cursorPosition);
                if (dist < bestDist) {
                    bestDist = dist;
                    wizard = tempWizard;
                }
            }
        }
        if (wizard != null) {
            // Clicking the wizard that is already selected only auto-selects an ability when it
            // has none. SelectWizard then changes nothing unless forced, and the selection sound
            // plays only for a different wizard.
            if (wizard == selectedWizard) {
                if (selectedWizard.SelectedAbility == null) {
                    selectedWizard.AutoSelectAbility();
                }
            }
            else {
                Managers.Sound.PlaySound(Managers.Sound.selectWizard);
            }
            SelectWizard(wizard, true);
            return true;
        }
        return false;
    }

    public void SelectDefaultWizard() {
        Wizard autoWiz = null;
        // The order of choice is: the level's initial wizard, then the first alive wizard standing
        // on any door's breach-from or opposite breach tile, then the first alive wizard. The
        // logged HasBreachAbility value plays no part in the choice.
        if (Managers.Level.initialSelectedWizard != CharacterNames.None) {
            autoWiz = Managers.Characters.FindCharacterInGameplay(Managers.Level.initialSelectedWizard) as Wizard;
            Dev.Log("AutoSelect", "selecting hardcoded wizard", autoWiz);
        }

        if (autoWiz == null) {
            if (Lists.RealWizards.Count() > 0) {
                var breachFrom = new List<GridPosition>();
                breachFrom.AddRange(Lists.Doors.Select(d => d.BreachFromPosition).ToList());
                breachFrom.AddRange(Lists.Doors.Select(d => d.OppositeBreachPosition).ToList());
                foreach (var wiz in Lists.RealWizards) {
                    if (wiz.Alive() && breachFrom.Contains(wiz.gridPosition)) {
                        Dev.Log("AutoSelect", wiz, "alive and has breach, selecting");
                        autoWiz = wiz;
                        break;
                    }
                    else {
                        Dev.Log("AutoSelect", wiz, "alive", wiz.Alive(), "hasbreach", wiz.HasBreachAbility());
                    }
                }
            }

            if (autoWiz == null) {
                autoWiz = Lists.RealWizards.Where(w => w.Alive())
                    .FirstOrDefault<Wizard>();
                Dev.Log("AutoSelect", "noone had breach, picking ifrst wizard", autoWiz);
            }
        }
        if (autoWiz != null) {
            // Forced so the wizard's Select and the UI refresh run even if this wizard is already
            // selected.
            SelectWizard(autoWiz, false, _forceSelect: true);
        }
        else {
            Dev.LogError("AutoSelect", "No RealWizards available to select");
        }
    }

    public void SelectUndeployedWizard() {
        // Picks the first wizard that is not deployed, alive or not, and does nothing if every
        // wizard is deployed.
        var undeployedtWiz = Lists.RealWizards.FirstOrDefault(_wiz => !_wiz.IsDeployed);
        if (undeployedtWiz != null) {
            SelectWizard(undeployedtWiz, false, _forceSelect: true);
        }
    }

    /// <summary>
    /// Call this when you simply want to select the specified wizard.  Eg, in response to Tab.
    /// </summary>
    public void SelectWizard(Wizard _wizard, bool _selectAbility, bool _forceSelect = false, bool _centerOnWizard = false) {
        // A new wizard records its InstanceID and current ability name and broadcasts
        // NewWizardSelected. Reselecting the same wizard with _forceSelect only reruns Select and
        // the UI update, and without _forceSelect nothing happens.
        if (selectedWizard != _wizard) {
            selectedWizard = _wizard;
            selectedWizard.Select(_selectAbility);


            Managers.UI.SetSelectedWizard(_wizard);

            lastSelectedWizardInstanceID = selectedWizard.InstanceID;
            SelectedWizardAbility();


            Managers.Message.SendMessage("NewWizardSelected");
        }
        else if (_forceSelect) {
            selectedWizard.Select(_selectAbility);
            Managers.UI.SetSelectedWizard(_wizard);
        }
    }

    public void SelectedWizardAbility() {
        lastSelectedAbilityName = selectedWizard?.SelectedAbility?.AbilityClassName;
    }

    public void ClearLastSelectedAbility() {
        lastSelectedAbilityName = null;
    }

    public bool AbilityIsAutoSelected() {
        // True when the current ability's class name differs from the recorded one. For example,
        // if "Move" was recorded and the wizard now holds a different ability, it returns true;
        // with no wizard and nothing recorded, both sides are null and it returns false.
        return lastSelectedAbilityName != selectedWizard?.SelectedAbility?.AbilityClassName;
    }

    public void RewindOverrideSelectAbility(AbilitySO _ability) {
        if (_ability != null) {
            // A null ability leaves the recorded name unchanged.
            lastSelectedAbilityName = _ability.AbilityClassName;
        }
    }

    /// <summary>
    /// Call this when you simply want to select the next wizard in list.  Eg, in response to Tab.
    /// </summary>
    public void SelectNextWizard(bool _reverse = false) {
        // Cycles through the alive wizards and does nothing with fewer than two. If the selected
        // wizard is not in that list, foundIndex stays -1, so forward picks index 0 and reverse
        // picks count-2; with three alive, that is (-1+3-1)%3=1. With no wizard selected, it falls
        // back to SelectDefaultWizard.
        if (selectedWizard != null) {
            var alives = Lists.RealWizards.Where(w => w.Alive()).ToList();
            int count = alives.Count;
            if (count >= 2) {
                int foundIndex = -1;
                for (int i = 0; i < count; i++) {
                    if (selectedWizard == alives[i]) {
                        foundIndex = i;
                        break;
                    }
                }
                if (_reverse) {
                    foundIndex = (foundIndex + count - 1) % count;
                }
                else {
                    foundIndex = (foundIndex + 1) % count;
                }
                SelectWizard(alives[foundIndex], true, _forceSelect: true, _centerOnWizard: true);
                Managers.Sound.PlaySound(Managers.Sound.selectWizard);
            }
        }
        else {
            SelectDefaultWizard();
        }
    }

    public void SelectLastUsedWizard() {
        // Starts from the first wizard in the list, dead or alive. The loop does not break, so the
        // last wizard whose InstanceID matches wins.
        Wizard wizardToSelect = Lists.RealWizards.FirstOrDefault ();
        foreach(Wizard potentialWizard in Lists.RealWizards) {
            if(potentialWizard.InstanceID == lastSelectedWizardInstanceID) {
                wizardToSelect = potentialWizard;
            }
        }
        if (RewindKeepSelectedAbility && !string.IsNullOrEmpty(lastSelectedAbilityName)) {
            var ability = wizardToSelect.abilityInstanceList.FirstOrDefault((AbilitySO _ability) => _ability.AbilityClassName == lastSelectedAbilityName);
            if (ability != null) {
                SelectWizard (wizardToSelect, false);
                selectedWizard.SelectedAbility = ability;
            }
            else {
                SelectWizard(wizardToSelect, true);
            }
        }
        else {
            SelectWizard(wizardToSelect, true);
        }
    }

    private Vector3 UpdateMousePosition() {
        // Returns the cursor movement since the previous call. Right after the sentinel is set, it
        // returns zero and only stores the position.
        if (lastMousePosition == Dev.nullVector) {
            lastMousePosition = Managers.Input.CursorPosition;
            return Vector3.zero;
        }
        Vector3 result = Managers.Input.CursorPosition - lastMousePosition;
        lastMousePosition = Managers.Input.CursorPosition;
        return result;
    }
}
