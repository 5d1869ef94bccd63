/*
 * Runs an in-game level editor through Unity's immediate-mode GUI. OnGUI redraws the panels on
 * every GUI event, and Update turns mouse input into placing, moving, selecting and deleting
 * saveable prefabs on the grid. Each OnGUI call draws at most one modal popup, picked from a fixed
 * priority of flags, and then returns early. Otherwise it draws the left tool panel, the
 * enemy-door slot chooser, the right popups column and the right settings panel. Update stops
 * while a popup is open or while the cursor is over GUI, which the layout wrappers report through
 * cursorIsOverGUI during Repaint. Edits set anythingChanged; SaveLevel writes the level, renames
 * it from its number and name, and reloads it through LoadLevel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Wizards;
using Wizards.Controls;
using Wizards.Interactive;
using Wizards.Music;
using Wizards.People;
using Wizards.Perks;
using Wizards.SaveSystem;
using Wizards.Steam;
using Wizards.TileSprite;

namespace Wizards.LevelBuilding {
    /// <summary>
    /// Other code reaches this component as Managers.LevelEditor, as PrepareWorkshopRoutine does.
    /// Its state lives in fields shared between OnGUI and Update, so both must run on the same
    /// object.
    /// </summary>
    public class LevelEditor : MonoBehaviour {
        /// <summary>
        /// Mirrors anyPopupOpen. OnGUI sets that flag true whenever it draws a modal popup in place
        /// of the normal panels, so readers of this property see true exactly while such a popup is
        /// showing.
        /// </summary>
        public bool BlockGameplayControls => anyPopupOpen;

        /// <summary>
        /// Awake clears this and StartLevelEditor sets it again. Within this class it is only
        /// written, never read.
        /// </summary>
        public bool on = true;
        /// <summary>
        /// GUI reference size. OnGUI scales every control by Screen.height / _nativeHeight, so the
        /// layout is always 820 units tall. For example, a 1920x1080 screen gives a factor of about
        /// 1.317 and a scaled width of about 1458 units.
        /// </summary>
        public float _nativeWidth = 1400;
        public float _nativeHeight = 820;

        /// <summary>
        /// Prefab types placed by dragging rather than by single clicks. When currentSaveableType
        /// is in this list and the mode is placeObject, Update shows no cursor ghost and instead
        /// spawns one copy in every empty grid cell the cursor crosses while IssueOrder is held.
        /// </summary>
        public List<PrefabSaveBehaviour> prefabsThatUsePaintMode;
        public PrefabSaveBehaviour cornerSaveable;
        public PrefabSaveBehaviour lowCornerSaveable;
        /// <summary>
        /// StartLevelEditor deactivates this object when the editor opens.
        /// </summary>
        public GameObject fog;
        /// <summary>
        /// SetHighlightOnObject appends this as an extra last shared material on every mesh
        /// renderer of a highlighted object. It removes it only when it is still the last entry.
        /// </summary>
        public Material highlightMaterial;

        /// <summary>
        /// The prefab, not a scene instance, that clicks will instantiate. In move mode it holds
        /// the prefab matching the instance being moved, so the ghost looks like that instance.
        /// Null means nothing is being placed.
        /// </summary>
        private PrefabSaveBehaviour currentSaveableType = null;
        /// <summary>
        /// Ghost instance that follows the cursor. Update creates it lazily and ClearCursorObject
        /// destroys it, so any path that changes currentSaveableType should clear it or the old
        /// ghost stays in the scene.
        /// </summary>
        private PrefabSaveBehaviour cursorSaveable = null;
        /// <summary>
        /// Placed object picked in select or move mode. It stays highlighted while held, and Update
        /// drops it as soon as the mode is neither select nor move.
        /// </summary>
        private PrefabSaveBehaviour currentSaveableInstance = null;
        /// <summary>
        /// Category whose prefab buttons the left panel lists below the category browser.
        /// </summary>
        private LevelEditorCategory currentPrefabCategory;
        /// <summary>
        /// Base spacing in scaled GUI units. Panel rectangles and gaps are built from multiples of
        /// it.
        /// </summary>
        private float margin = 10f;


        //------

        private Modes mode = Modes.none;
        /// <summary>
        /// Lets the category list open automatically the first time the place tool panel is drawn.
        /// After that it opens only on request.
        /// </summary>
        private bool everShownCategoryList = false;
        /// <summary>
        /// Content width of both side panels. CursorIsOverButtons treats a strip of this width plus
        /// margin on each screen edge as GUI, and the right popups column sits one more width to
        /// the left of the right panel.
        /// </summary>
        private float levelListWidth = 250;
        /// <summary>
        /// World position under the cursor, refreshed at the start of each active Update. Awake
        /// seeds it with Dev.nullVector.
        /// </summary>
        private Vector3 cursorPosition;
        /// <summary>
        /// Most recent instance created by a click or a paint stroke.
        /// </summary>
        private PrefabSaveBehaviour lastThingCreated = null;

        /// <summary>
        /// True when the cursor was over any drawn control during the last Repaint. OnGUI clears it
        /// at the start of each Repaint and the layout wrappers set it. Update reads it to keep
        /// clicks on panels from also acting on the level.
        /// </summary>
        private bool cursorIsOverGUI = false;

        /// <summary>
        /// In the New Mission panel inside the Unity editor, chooses whether a new folder is a
        /// Template or an Official one.
        /// </summary>
        private bool newLevelIsTemplate = false;

        /// <summary>
        /// Each of these flags opens one panel. The modal ones are tested by OnGUI in a fixed
        /// order, and only the first set one is drawn in a frame.
        /// </summary>
        bool tilesetPopup = false;
        bool musicPopup = false;
        bool commentaryPopup = false;
        bool speechPopup = false;
        bool unlockablePopup = false;
        /// <summary>
        /// Sub-dropdown in the unlockables popup that lists things to add. It closes after any
        /// choice.
        /// </summary>
        bool newUnlockablePopup = false;
        /// <summary>
        /// Sub-dropdown in the unlockables popup that lists campaign perks to remove after the
        /// level.
        /// </summary>
        bool removePerkPopup = false;
        /// <summary>
        /// Expands the list of objective types that can be added to the level.
        /// </summary>
        bool newObjectivePopup = false;
        /// <summary>
        /// The objective whose editor UI is expanded in the objectives tab. Null means all are
        /// collapsed, and only one can be expanded at a time.
        /// </summary>
        LevelObjective objectivePopup = null;
        /// <summary>
        /// Expands the list of confidence goal types that can be added.
        /// </summary>
        bool newConfidenceGoalPopup = false;
        /// <summary>
        /// The confidence goal whose editor UI is expanded. Null means all are collapsed.
        /// </summary>
        ConfidenceGoal confidenceGoalPopup = null;
        /// <summary>
        /// Opens the list of wizards that can be the level's initially selected character.
        /// </summary>
        bool selectedWizardPopup = false;
        /// <summary>
        /// The New/Select Mission panel. ToggleRightPanelPopup keeps it exclusive with
        /// settingsPopup and levelPopup.
        /// </summary>
        bool buildingPopup = false;
        /// <summary>
        /// Category chosen in the mission picker. None hides the mission list until a category
        /// button is pressed.
        /// </summary>
        MissionCategory buildingPopupSelected = MissionCategory.None;
        /// <summary>
        /// Zero-based act index used when the category is Campaign; buttons show it as Act i+1.
        /// RightPanelPopups clamps it to the acts that exist.
        /// </summary>
        int buildingPopupActSelected = 0;
        /// <summary>
        /// The Level Select panel, listing the levels in directory.
        /// </summary>
        bool levelPopup = false;
        /// <summary>
        /// Confirmation modal for deleting the current level file. It is first in OnGUI's popup
        /// order.
        /// </summary>
        bool deletePopup = false;
        /// <summary>
        /// Steam Workshop upload modal. PrepareWorkshopRoutine opens it after it has taken the
        /// screenshot.
        /// </summary>
        bool workshopPopup = false;
        /// <summary>
        /// The Level Settings panel in the right popups column.
        /// </summary>
        bool settingsPopup = false;
        /// <summary>
        /// Modal for choosing the breach dialog file and conversation style.
        /// </summary>
        bool dialogPopup = false;
        /// <summary>
        /// Index into the selected door's spawnQueue of the slot being edited, or -1 for none. It
        /// is reset whenever the selection or the queue length changes, because an index is
        /// meaningful only for one door's current list.
        /// </summary>
        int enemyDoorSpawnPopup = -1;
        /// <summary>
        /// Category shown in the slot chooser. It starts as None and is replaced by the first
        /// allowed category as soon as the chooser sees it is not in the door's list.
        /// </summary>
        LevelEditorCategory enemyDoorCategory = LevelEditorCategory.None;
        /// <summary>
        /// Modal for editing mission-wide data. RightPanelLevelSettings reloads that data from disk
        /// whenever it opens.
        /// </summary>
        bool missionSettingsPopup = false;
        /// <summary>
        /// The player-made level whose mission must be upgraded before loading, or LevelFile.none
        /// when the upgrade modal is closed.
        /// </summary>
        LevelFile missionUpgradePopup = LevelFile.none;
        /// <summary>
        /// True while UpgradeMissionRoutine runs. MissionUpgradePopup disables its buttons during
        /// that time so the coroutine cannot be started twice.
        /// </summary>
        bool missionUpgradeInProgress = false;
        bool objectiveGoalPopup = false;
        /// <summary>
        /// Tab shown in the objectives modal. It is forced back to Objectives whenever the tabs are
        /// not offered.
        /// </summary>
        ObjectivePanelTab objectivePanelTab = ObjectivePanelTab.Objectives;

        /// <summary>
        /// Set by OnGUI each call; read by Update and BlockGameplayControls to stop world input
        /// while a modal is up.
        /// </summary>
        bool anyPopupOpen = false;

        /// <summary>
        /// The mission folder the right panel names and the Level popup lists. New-level numbering
        /// also uses it. It can point away from the current level's folder while the pickers are
        /// open.
        /// </summary>
        LevelFile directory;

        /// <summary>
        /// Categories offered when filling a hostile door's spawn slot. The order matters: the
        /// first entry becomes the default category.
        /// </summary>
        List<LevelEditorCategory> enemyCats = new List<LevelEditorCategory>();
        /// <summary>
        /// Categories offered for doors with spawnFriendly set.
        /// </summary>
        List<LevelEditorCategory> friendlySpawnCats = new List<LevelEditorCategory>();

        /// <summary>
        /// Background scenes left out of the Mission Settings list unless running in Unity editor
        /// dev mode.
        /// </summary>
        static readonly HashSet<string> sceneBlacklist = new HashSet<string>() {
            "Flashback","AlpineStormFinale"
        };

        /// <summary>
        /// Tilesets to hide outside the Unity editor. No names are listed, so only tilesets with
        /// onlyForDevelopers are hidden.
        /// </summary>
        static readonly HashSet<string> tilesetBlacklist = new HashSet<string>() {
        };


        /// <summary>
        /// Text of the New Mission name field. It is cleared once the folder is created.
        /// </summary>
        private string newDirectoryName = "";
        /// <summary>
        /// Warning shown at the top of the workshop popup. WorkshopPopup sets it when the title or
        /// description is blank, and StartLevelEditor clears it.
        /// </summary>
        private string workshopMessage = "";
        /// <summary>
        /// Unsaved-level flag. It shows Save and Revert in place of Play, and it blocks the mission
        /// and level dropdowns. SaveLevel returns without writing when it is false, so callers that
        /// must write set it first.
        /// </summary>
        public bool anythingChanged = false;
        /// <summary>
        /// Separate unsaved flag for mission data. It enables the Save button in Mission Settings
        /// together with CanSave.
        /// </summary>
        private bool missionAnythingChanged = false;
        /// <summary>
        /// Set when a new background scene is chosen. Saving Mission Settings then reloads the
        /// whole editor scene, which drops unsaved level edits.
        /// </summary>
        private bool backgroundChanged = false;
        /// <summary>
        /// The object currently wearing the hover or selection highlight. HighlightObject moves it
        /// and ClearHighlightedObject removes it.
        /// </summary>
        private GameObject highlightedObject = null;
        /// <summary>
        /// Grid cells whose contents conflict. Update draws a warning tile sprite on each one every
        /// frame, and OnGUI shows their count.
        /// </summary>
        private HashSet<GridPosition> conflictPositions = new HashSet<GridPosition>();

        /// <summary>
        /// Level header fields. LoadLevel fills them from the file's header, and SaveLevel and
        /// StartNewLevel write them back through SaveLevelFromEditor.
        /// </summary>
        private string levelName = "";
        private string levelDescription = "";
        private bool levelIsReplayable = true;

        /// <summary>
        /// Copied from the mission data when a player-made level loads.
        /// </summary>
        private string workshopID = "";
        /// <summary>
        /// Change notes typed in the workshop popup. PrepareWorkshopRoutine clears them before the
        /// popup opens.
        /// </summary>
        private string workshopChangeNotes = "";

        [Header("Building Appearance")]
        public Shader buildingReplacementShader;
        /// <summary>
        /// Written to the copies' _LineColor property.
        /// </summary>
        public Color buildingHighlightColor;
        /// <summary>
        /// Alpha given to the copies' main colour.
        /// </summary>
        public float buildingHighlightAlpha;
        /// <summary>
        /// Cache from each original building material to its editor copy. ReplaceBuildingMaterials
        /// clears it on every load, so materials shared by several renderers are copied only once
        /// per load.
        /// </summary>
        private Dictionary<Material, Material> buildingMaterialReplacements = new Dictionary<Material, Material>();

        /// <summary>
        /// Style that marks the current or selected option. Lists draw that option as a box in this
        /// style instead of as a button.
        /// </summary>
        public GUIStyle boxStyle = null;
        /// <summary>
        /// Style fields built lazily by CreateStyles on the first OnGUI call, since GUI.skin can
        /// only be used from inside OnGUI.
        /// </summary>
        private GUIStyle dropDownButtonActive = null;
        private GUIStyle warningStyle = null;
        private GUIStyle titleStyle = null;
        private GUIStyle filenameStyle = null;
        private GUIStyle miniLabelStyle = null;

        /// <summary>
        /// Folder names of all campaign buildings, copied in StartLevelEditor. The Other mission
        /// category excludes these names.
        /// </summary>
        private HashSet<string> campaignBuildings;
        /// <summary>
        /// Number of acts, set in StartLevelEditor. It sets how many Act buttons appear and bounds
        /// buildingPopupActSelected.
        /// </summary>
        private int actCount;
        /// <summary>
        /// One set of building folder names per act. Index i matches the Act i+1 button.
        /// </summary>
        private HashSet<string>[] actBuildings;
        /// <summary>
        /// Campaign buildings the player has completed. Outside developer mode only these appear
        /// under an act.
        /// </summary>
        private HashSet<string> completedCampaignBuildings;
        /// <summary>
        /// Folder names of dream buildings.
        /// </summary>
        private HashSet<string> dreamBuildings;
        /// <summary>
        /// Dream buildings the player has unlocked. Outside developer mode only these appear under
        /// Dream.
        /// </summary>
        private HashSet<string> unlockedDreamBuildings;

        /// <summary>
        /// Cache from a confidence goal's save name to its readable name. It fills one entry per
        /// name the first time GetReadableGoalName sees it.
        /// </summary>
        private Dictionary<string, string> confidenceGoalNameHelper = new Dictionary<string, string>();

        /// <summary>
        /// Screen size in GUI units after OnGUI's height-based scaling. Every panel rectangle is
        /// computed from these two values.
        /// </summary>
        private float scaledWidth;
        private float scaledHeight;
        /// <summary>
        /// Scroll offset of the dialog file list in DialogPopup.
        /// </summary>
        private Vector2 breachScroll;
        /// <summary>
        /// Music category listed in MusicPopup. The empty string is a real category, shown as
        /// "&lt;no category&gt;".
        /// </summary>
        private string musicCategory = "";

        //-----

        private enum Modes {
            /// <summary>
            /// Ghost follows the cursor and each click creates an instance of currentSaveableType,
            /// unless the prefab uses paint mode.
            /// </summary>
            placeObject,
            /// <summary>
            /// Clicking destroys the saveable under the cursor, and hovering highlights it.
            /// </summary>
            deleteObject,
            /// <summary>
            /// The first click picks an instance, and the next click moves it to the snapped cursor
            /// cell using the ghost's rotation.
            /// </summary>
            moveObject,
            /// <summary>
            /// Clicking picks an instance and shows its component settings in the left panel.
            /// </summary>
            selectObject,
            /// <summary>
            /// Idle state of the Place tool. The category browser shows, and picking a prefab
            /// switches to placeObject.
            /// </summary>
            none
        }

        /// <summary>
        /// Gates developer-only choices such as template folders, credits camera controls, hidden
        /// scenes and tilesets, and keeping a level's own type when saving.
        /// </summary>
        bool InUnityEditor => Managers.Debug.DevModeInEditor();

        /// <summary>
        /// True only in Unity editor dev mode for Official or Template levels. Those are then
        /// written in place; elsewhere such levels are saved as player-made copies.
        /// </summary>
        bool SaveToStreamingAssets => this.InUnityEditor && (Managers.Level.currentFile.levelType == LevelFile.LevelType.Official || Managers.Level.currentFile.levelType == LevelFile.LevelType.Template);

        /// <summary>
        /// Template levels hide the level name, breach dialog and selected-wizard options, and show
        /// the finale-template toggle instead.
        /// </summary>
        bool TemplateLevel => this.InUnityEditor && Managers.Level.currentFile.levelType == LevelFile.LevelType.Template;

        /// <summary>
        /// Player-made levels can always be saved in place; Official and Template only when
        /// SaveToStreamingAssets is true. Any other type gives false. For example, an Official
        /// level outside the Unity editor gives false, so the panel offers Save Custom Copy.
        /// </summary>
        bool CanSave => Managers.Level.currentFile.levelType == LevelFile.LevelType.PlayerMade
            || ((Managers.Level.currentFile.levelType == LevelFile.LevelType.Official || Managers.Level.currentFile.levelType == LevelFile.LevelType.Template) && this.SaveToStreamingAssets);

        /// <summary>
        /// Resets runtime state and fills the fixed spawn category lists. The editor stays off
        /// until StartLevelEditor runs.
        /// </summary>
        void Awake() {
            this.on = false;
            this.cursorPosition = Dev.nullVector;
            this.currentSaveableType = null;
            this.highlightedObject = null;

            // Fresh collections so no conflict cells or cached building materials carry over into
            // a new component.
            this.conflictPositions = new HashSet<GridPosition>();
            this.buildingMaterialReplacements = new Dictionary<Material, Material>();

            this.enemyCats.Add(LevelEditorCategory.Misc);
            this.enemyCats.Add(LevelEditorCategory.Reactor);
            this.enemyCats.Add(LevelEditorCategory.Police);
            this.enemyCats.Add(LevelEditorCategory.Mafia);
            this.enemyCats.Add(LevelEditorCategory.Chapel);
            this.enemyCats.Add(LevelEditorCategory.PeopleVariants);

            this.friendlySpawnCats.Add(LevelEditorCategory.Wizards);
            this.friendlySpawnCats.Add(LevelEditorCategory.PeopleVariants);
        }

        /// <summary>
        /// Draws the left column: the four tool buttons, then one of three bodies chosen by mode.
        /// Select and move show the picked instance, delete names the hovered object, and the Place
        /// tool shows the category browser with prefab buttons.
        /// </summary>
        private void LeftPanelPlacementControls() {
            // The backdrop box spans the content width plus a margin on each side. The layout area
            // inside starts one margin in from the top-left.
            GUI.Box(new Rect(0, 0, this.levelListWidth + (2 * this.margin), this.scaledHeight), "");

            GUILayout.BeginArea(new Rect(this.margin, this.margin, this.levelListWidth, this.scaledHeight - (2 * this.margin)));

            this.LayoutLabel("Tools");

            GUILayout.BeginHorizontal();
            // "Place" maps to Modes.none, not placeObject; choosing a prefab switches to
            // placeObject through SelectSaveable. Pressing the button of the mode already active
            // just reopens the category list.
            this.DrawModeButton(Modes.none, "Place");
            this.DrawModeButton(Modes.deleteObject, "Delete");
            this.DrawModeButton(Modes.moveObject, "Move");
            this.DrawModeButton(Modes.selectObject, "Select");
            GUILayout.EndHorizontal();

            GUILayout.Space(this.margin);

            // Select and move share one panel; selectMode picks which texts and controls it shows.
            if (this.mode == Modes.selectObject || this.mode == Modes.moveObject) {
                bool selectMode = this.mode == Modes.selectObject;

                if (this.currentSaveableInstance == null) {
                    this.LayoutLabel(selectMode ? "Object Settings" : "Move Object");
                    this.LayoutBox("Nothing Selected", this.boxStyle);

                } else {
                    if (selectMode) {
                        // Every settings section below draws inside one popup group, so hovering
                        // any of it marks the cursor as over GUI.
                        this.BeginPopup();
                        this.LayoutLabel($"{this.currentSaveableInstance.prefabName} Settings");
                        GUILayout.Space(this.margin);

                        // One object may have several of these components; each one found adds its
                        // own section, and the fallback box shows only when none match.
                        bool gotSettings = false;

                        EnemyDoor enemyDoor = this.currentSaveableInstance.GetComponent<EnemyDoor>();
                        if (enemyDoor != null) {
                            this.DrawEnemyDoorSettings(enemyDoor);
                            gotSettings = true;
                        }

                        Person person = this.currentSaveableInstance.GetComponent<Person>();
                        if (person != null) {
                            this.DrawPersonSettings(person);
                            gotSettings = true;
                        }

                        SecurityDoor securityDoor = this.currentSaveableInstance.GetComponent<SecurityDoor>();
                        if (securityDoor != null) {
                            this.DrawSecurityDoorSettings(securityDoor);
                            gotSettings = true;
                        }

                        PlaceholderTile placeholderTile = this.currentSaveableInstance.GetComponent<PlaceholderTile>();
                        if (placeholderTile != null) {
                            this.DrawPlaceholderSettings(placeholderTile);
                            gotSettings = true;
                        }

                        if (!gotSettings) {
                            this.LayoutBox("No Settings", this.boxStyle);
                        }

                        this.EndPopup();

                    } else {
                        this.LayoutLabel($"Moving {this.currentSaveableInstance.prefabName}");
                    }

                    // In move mode, clearing the selection also drops the ghost and the prefab
                    // type. Otherwise Update would keep drawing the ghost of the object that was
                    // being moved.
                    if (this.LayoutButton("Clear Selection")) {
                        if (!selectMode) {
                            this.StopPlacingAnything();
                        }

                        this.ClearCurrentSaveableInstance();
                    }
                }
            }
            else if (this.mode == Modes.deleteObject) {
                // Re-queried on every GUI event, so the label follows whatever is under the
                // cursor.
                PrefabSaveBehaviour selectedThing = Dev.GetObjectUnderCursor<PrefabSaveBehaviour>();
                this.LayoutLabel(selectedThing == null ? "Delete Object" : $"Delete {selectedThing.prefabName}");
            } else {
                this.LayoutLabel("Categories");
                // Opens the category list on the first visit; later it opens only through Back, a
                // mode change, or pressing the active mode button.
                if (!this.everShownCategoryList) {
                    this.showCategoriesList = true;
                }
                if (this.showCategoriesList) {
                    this.everShownCategoryList = true;
                    // One button per category value except None. Clicking one closes the list so
                    // that category's prefabs fill the panel.
                    foreach (LevelEditorCategory category in Enum.GetValues(typeof(LevelEditorCategory))) {
                        if (category != LevelEditorCategory.None && this.LayoutButton(category.ToString())) {
                            this.currentPrefabCategory = category;
                            this.showCategoriesList = false;
                            Dev.Log("ShowCats", "set to false when cat button clicked");
                        }
                    }
                } else {
                    if (this.LayoutButton("(Back)")) {
                        this.showCategoriesList = true;
                    }
                }

                // Always drawn below the list or the Back button, so the current category's
                // prefabs stay visible while browsing.
                this.LayoutLabel(this.currentPrefabCategory.ToString());
                this.DrawButtonsForPrefabCategory(this.currentPrefabCategory);

                GUILayout.Space(this.margin);
            }
            GUILayout.EndArea();
        }

        /// <summary>
        /// Draws the right column: mission and level settings buttons, rotation and shift controls,
        /// save, play and delete actions, the mission type and workshop entry, and the mission and
        /// level pickers. Picker and settings contents are drawn by RightPanelPopups in the column
        /// to its left.
        /// </summary>
        private void RightPanelLevelSettings() {
            // Same width as the left panel; the backdrop is anchored to the right edge of the
            // scaled screen.
            float rightPanelWidth = this.levelListWidth + (this.margin * 2);
            GUI.Box(new Rect(this.scaledWidth - rightPanelWidth, 0, rightPanelWidth, this.scaledHeight), "");

            GUILayout.BeginArea(new Rect(this.scaledWidth - this.levelListWidth - this.margin, this.margin, this.levelListWidth, this.scaledHeight - (2 * this.margin)));

            // Mission Settings

            if (this.DropDownButton("Mission Settings", this.missionSettingsPopup)) {
                // Opening reloads mission data from disk, dropping any edits held in memory. While
                // the modal is open OnGUI returns before reaching this panel, so in practice this
                // button only opens it; the modal's Cancel and Save close it.
                Managers.Level.missionData = Managers.Save.LoadMissionData(Managers.Level.currentFile);
                this.missionAnythingChanged = false;
                this.backgroundChanged = false;
                this.missionSettingsPopup = !this.missionSettingsPopup;
            }

            // Level Settings

            if (this.DropDownButton("Level Settings", this.settingsPopup)) {
                // ToggleRightPanelPopup closes the level and mission pickers when this opens, so
                // only one of the three is ever shown.
                this.ToggleRightPanelPopup(ref this.settingsPopup);
            }

            GUILayout.Space(this.margin);

            // Level Panel

            this.BeginPopup();

            // Rotation toggles are shown as selected only while no explicit camera position is
            // stored, since a stored position overrides yAngle.
            this.LayoutLabel("Level Rotation");

            GUILayout.BeginHorizontal();
            // Four toggles for 0, 90, 180 and 270 degrees. Only a switch from off to on acts:
            // clicking the active toggle off changes nothing, and clicking "180" while at 90 calls
            // SetYAngle(180) and marks the level dirty.
            for (float angle = 0; angle < 360f; angle += 90f) {
                bool active = !Managers.Level.cameraPosition.HasValue && Dev.SameAngle(Managers.Level.yAngle, angle);
                bool shouldBeActive = GUILayout.Toggle(active, angle.ToString());
                if (shouldBeActive && !active) {
                    Managers.Level.SetYAngle(angle);
                    this.anythingChanged = true;
                }
            }

            GUILayout.EndHorizontal();
            GUILayout.Space(this.margin);

            // Each button moves every saveable one cell along X or Z. ShiftPositions recomputes
            // the level bounds afterwards.
            this.LayoutLabel("Shift Level");
            GUILayout.BeginHorizontal();
            if (this.LayoutButton("X+")) {
                this.ShiftPositions(new Vector3Int(1, 0, 0));
            }

            if (this.LayoutButton("X-")) {
                this.ShiftPositions(new Vector3Int(-1, 0, 0));
            }

            if (this.LayoutButton("Z+")) {
                this.ShiftPositions(new Vector3Int(0, 0, 1));
            }

            if (this.LayoutButton("Z-")) {
                this.ShiftPositions(new Vector3Int(0, 0, -1));
            }

            GUILayout.EndHorizontal();

            // Shown only for Official levels in the Unity editor, and only once a credits camera
            // position exists. It can be set from the camera buttons at the bottom of the screen.
            if (this.InUnityEditor && Managers.Level.currentFile.levelType == LevelFile.LevelType.Official && Managers.Level.creditsCameraPosition.HasValue) {
                GUILayout.Space(this.margin);
                this.LayoutLabel("Credits Camera Position");
                GUILayout.BeginHorizontal();
                if (this.LayoutButton("Show")) {
                    Managers.Camera.MoveCameraToCreditsPosition(Managers.Level.creditsCameraPosition.Value);
                }

                if (this.LayoutButton("Clear")) {
                    Managers.Level.creditsCameraPosition = null;
                    this.anythingChanged = true;
                }

                GUILayout.EndHorizontal();
            }

            this.EndPopup();

            // Level Save/Play

            GUILayout.Space(this.margin);
            // Save, revert, play and delete controls.
            this.LayoutLabel("Level Actions");
            this.BeginPopup();

            // Revert reloads the current file from disk, dropping every unsaved edit.
            if (this.anythingChanged && this.LayoutButton("Revert")) {
                this.ReloadCurrentLevel();
            }

            // StartNewLevel clears the scene, numbers a new level after the highest one in the
            // current folder, and writes it to disk straight away.
            if (this.LayoutButton("New")) {
                this.StartNewLevel(Managers.Level.currentFile);
            }

            // With unsaved changes the panel shows save buttons; without them it shows Play, so
            // Play always runs the saved file.
            if (this.anythingChanged) {
                if (this.CanSave) {
                    // SetNewFilename first points currentFile at the next free number, or at a
                    // player-made copy outside the editor, and SaveLevel then writes there. The
                    // original file is left untouched.
                    if (this.LayoutButton("Save as new")) {
                        this.SetNewFilename();
                        this.SaveLevel();
                    }

                    if (this.LayoutButton("Save")) {
                        this.SaveLevel();
                    }
                }

            } else {
                // Play also requires the level manager to judge the current level valid.
                if (Managers.Level.CurrentLevelIsValid()) {
                    if (this.LayoutButton("Play")) {
                        // Destroys the ghost before switching to play mode, so the placement
                        // preview does not carry into the played level.
                        this.ClearCursorObject();
                        Managers.Stage.EnterPlayModeFromLevelEditor(Managers.Level.currentFile);
                    }
                }
            }

            // For levels that cannot be saved in place. Forcing anythingChanged keeps SaveLevel
            // from returning early, and for Official or Template levels SaveLevel's filename step
            // redirects the write into a player-made file. directory then follows the new file's
            // folder.
            if (!this.CanSave) {
                if (this.LayoutButton("Save Custom Copy")) {
                    this.anythingChanged = true;
                    this.SaveLevel();
                    this.directory = Managers.Level.currentFile.GetDirectory();
                }
            }

            if (this.CanSave) {
                GUILayout.Space(this.margin);
                // Only opens the confirmation modal; the file is deleted there.
                if (this.LayoutButton("Delete Entire Level")) {
                    this.deletePopup = true;
                }
            }

            this.EndPopup();


            GUILayout.Space(this.margin);

            // level select

            this.LayoutLabel("Mission");
            // Official is the fallback, so any level type not tested below, such as Generated, is
            // also labelled Official.
            string buildingKindString = "Official";
            if (Managers.Level.currentFile.levelType == LevelFile.LevelType.PlayerMade) {
                buildingKindString = "Custom";
            } else if (Managers.Level.currentFile.levelType == LevelFile.LevelType.Workshop) {
                buildingKindString = "Workshop";
            } else if (Managers.Level.currentFile.levelType == LevelFile.LevelType.Template) {
                buildingKindString = "Template";
            }
            this.LayoutBox(buildingKindString, this.boxStyle);
            // Workshop upload is offered only for player-made levels with Steam initialised. The
            // coroutine saves the level, plays it for a screenshot, then reopens the editor with
            // the workshop popup.
            if (Managers.Level.currentFile.levelType == LevelFile.LevelType.PlayerMade) {
                GUILayout.Space(this.margin);
                if (Managers.Steam.initialized) {
                    if (this.LayoutButton("Steam Workshop")) {
                        base.StartCoroutine(this.PrepareWorkshopRoutine());
                    }
                } else {
                    this.LayoutBox("Not connected to Steam", this.boxStyle);
                }
            }

            this.LayoutLabel("Select Mission/Level");
            this.BeginPopup();
            this.LayoutLabel("Mission");

            // Shows the folder name and type of directory, which can differ from the loaded level
            // while a mission is being picked.
            string mapLabel = $"{this.directory.folder} ({this.directory.levelType.ToString()})";

            // The button still draws with unsaved changes but does nothing, so switching mission
            // or level cannot silently discard edits.
            if (this.DropDownButton(mapLabel, this.buildingPopup) && !this.anythingChanged) {
                this.ToggleRightPanelPopup(ref this.buildingPopup);
            }

            this.LayoutLabel("Level");

            if (this.DropDownButton(Managers.Level.currentFile.FileName, this.levelPopup) && !this.anythingChanged) {
                this.ToggleRightPanelPopup(ref this.levelPopup);
            }

            this.EndPopup();
            GUILayout.EndArea();
        }

        /// <summary>
        /// Draws the panel column between the canvas and the right settings panel: Level Settings,
        /// New/Select Mission, and Level Select, followed by one Cancel button. selectLevelFile
        /// carries a choice from the mission list into the level-loading step further down in the
        /// same call.
        /// </summary>
        void RightPanelPopups() {
            bool settingsPanel = false;
            LevelFile selectLevelFile = LevelFile.none;

            // The x position equals scaledWidth minus two panel widths minus two margins, which
            // puts this column right next to the right panel.
            GUILayout.BeginArea(new Rect(this.scaledWidth - (this.levelListWidth * 2) - (this.margin * 2), this.margin, this.levelListWidth, this.scaledHeight - (2 * this.margin)));

            if (this.settingsPopup) {
                settingsPanel = true;

                // Level Settings

                this.LayoutLabel("Level settings");
                // The whole settings body is one popup group, so hovering it blocks world clicks.
                this.BeginPopup();

                // Template levels have no name field. Streaming-assets levels with a blank name
                // show the label in red as a warning.
                if (!TemplateLevel) {
                    if (string.IsNullOrWhiteSpace(this.levelName) && this.SaveToStreamingAssets) {
                        GUIStyle warningStyle = new GUIStyle(GUI.skin.label);
                        warningStyle.normal.textColor = new Color(1f,0.2f,0.2f,1f);

                        this.LayoutLabel($"! Level Name !",warningStyle);
                    } else {
                        this.LayoutLabel("Level Name");
                    }
                    GUI.SetNextControlName("TextLevelName");
                    // Named with the "Text" prefix so OnGUI can tell that a text field has focus.
                    string newLevelName = GUILayout.TextField(this.levelName);
                    if (newLevelName != this.levelName) {
                        this.levelName = newLevelName;
                        this.anythingChanged = true;
                    }
                    GUILayout.Space(this.margin);
                }

                if (this.DropDownButton("Tileset", this.tilesetPopup)) {
                    this.tilesetPopup = !this.tilesetPopup;
                }

                string reason;
                // ValidateLevelMusic's failure only colours this button red and wraps its label;
                // the reason is shown inside the music popup.
                if (this.DropDownButton("Music", this.musicPopup, !this.ValidateLevelMusic(out reason))) {
                    this.musicPopup = !this.musicPopup;
                    // Opening jumps the category list to the gameplay track's category, so the
                    // current track is visible at once.
                    if (this.musicPopup) {
                        this.musicCategory = Managers.Level.musicTrackName.category;
                    }
                }

                // The label only names the tabs. ObjectiveGoalPopup shows the Goals and Tutorial
                // tabs just when editing a non-template streaming-assets level.
                var goalsAndTutLabel = this.SaveToStreamingAssets? "Objectives, Goals, & Tutorial" : "Objectives";
                if (this.DropDownButton(goalsAndTutLabel, this.objectiveGoalPopup)) {
                    this.objectiveGoalPopup = !this.objectiveGoalPopup;
                    this.objectivePanelTab = ObjectivePanelTab.Objectives;
                }

                // Breach dialog, speech, commentary, unlocks and the behaviour toggles are offered
                // only for Official levels in the Unity editor.
                if (this.SaveToStreamingAssets && !TemplateLevel) {
                    if (this.DropDownButton("Breach Dialog", this.dialogPopup, !this.ValidateLevelDialog(out reason))) {
                        this.dialogPopup = !this.dialogPopup;
                    }

                    if (this.DropDownButton("Mid-Game Speech", this.speechPopup)) {
                        this.speechPopup = !this.speechPopup;
                    }
                    if (this.DropDownButton("Dev Commentary", this.commentaryPopup, !this.ValidateDevCommentary(out reason))) {
                        this.commentaryPopup = !this.commentaryPopup;
                        // Clearing the sorted list makes the commentary popup start from the full
                        // track list again.
                        this.commentarySortedTrackNames = null;
                    }

                    if (this.DropDownButton("Unlocks & Perks", this.unlockablePopup)) {
                        this.unlockablePopup = !this.unlockablePopup;
                    }

                    GUILayout.Space(this.margin);

                    // Each toggle here keeps the old value, assigns the toggle's result, and
                    // compares the two to mark the level dirty. Despite its name,
                    // newLevelIsReplayable holds the value from before the toggle.
                    bool newLevelIsReplayable = this.levelIsReplayable;
                    this.levelIsReplayable = GUILayout.Toggle(this.levelIsReplayable, "Is Replayable");
                    if (newLevelIsReplayable != this.levelIsReplayable) {
                        this.anythingChanged = true;
                    }

                    bool newDisableAutoWall = Managers.Level.disableAutoWall;
                    Managers.Level.disableAutoWall = GUILayout.Toggle(Managers.Level.disableAutoWall, "Disable Auto-Walls");
                    if (newDisableAutoWall != Managers.Level.disableAutoWall) {
                        this.anythingChanged = true;
                    }

                    bool newCarryOverPositions = Managers.Level.carryOverWizardPositions;
                    Managers.Level.carryOverWizardPositions = GUILayout.Toggle(Managers.Level.carryOverWizardPositions, "Wizard positions carry over to next level");
                    if (newCarryOverPositions != Managers.Level.carryOverWizardPositions) {
                        this.anythingChanged = true;
                    }

                    bool newIsFinale = Managers.Level.isFinale;
                    Managers.Level.isFinale = GUILayout.Toggle(Managers.Level.isFinale, "Is Finale");
                    if (newIsFinale != Managers.Level.isFinale) {
                        this.anythingChanged = true;
                    }

                    bool newRequireWizardsEnter = Managers.Level.requireWizardsToEnterRoom;
                    Managers.Level.requireWizardsToEnterRoom = GUILayout.Toggle(Managers.Level.requireWizardsToEnterRoom, "Require Wizards to enter room");
                    if (newRequireWizardsEnter != Managers.Level.requireWizardsToEnterRoom) {
                        this.anythingChanged = true;
                    }

                    bool newIgnoreReinforcements = Managers.Level.ignoreReinforcementDifficulty;
                    Managers.Level.ignoreReinforcementDifficulty = GUILayout.Toggle(Managers.Level.ignoreReinforcementDifficulty, "Ignore Reinforcement Difficulty Setting");
                    if (newIgnoreReinforcements != Managers.Level.ignoreReinforcementDifficulty) {
                        this.anythingChanged = true;
                    }

                    bool newIgnoreActions = Managers.Level.ignoreActionsDifficulty;
                    Managers.Level.ignoreActionsDifficulty = GUILayout.Toggle(Managers.Level.ignoreActionsDifficulty, "Ignore Actions Difficulty Setting");
                    if (newIgnoreActions != Managers.Level.ignoreActionsDifficulty) {
                        this.anythingChanged = true;
                    }
                }

                GUILayout.Space(this.margin);
                this.LayoutLabel("Badges");
                GUILayout.BeginHorizontal();
                this.LayoutLabel("Turn Limit");
                GUI.SetNextControlName("TextTurnLimit");
                // The field always shows the stored number. Text that int.Parse rejects, such as
                // "" or "1a", is discarded: the value stays unchanged and the next frame redraws
                // the old number. To enter a new value, type over the digits rather than clearing
                // the field first.
                var turnLimit = GUILayout.TextField(Managers.Level.badgeTurnLimit.ToString(), GUILayout.Width(70));
                if (turnLimit != Managers.Level.badgeTurnLimit.ToString()) {
                    try {
                        Managers.Level.badgeTurnLimit = int.Parse(turnLimit);
                        this.anythingChanged = true;
                    } catch (Exception) {

                    }
                }
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
                this.LayoutLabel("Time Limit (sec)");
                GUI.SetNextControlName("TextTimeLimit");
                // Same parse-or-ignore handling as the turn limit, but in seconds. The turnLimit
                // variable is reused only as a text buffer.
                turnLimit = GUILayout.TextField(Managers.Level.badgeTimeLimit.ToString(), GUILayout.Width(70));
                if (turnLimit != Managers.Level.badgeTimeLimit.ToString()) {
                    try {
                        Managers.Level.badgeTimeLimit = int.Parse(turnLimit);
                        this.anythingChanged = true;
                    } catch (Exception) {

                    }
                }
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
                this.LayoutLabel("Defen. Limit (%)");
                // Stored as a fraction, shown as a rounded percent. For example, 0.25 shows as
                // "25" and typing "40" stores 0.4. A stored 0.333 shows as "33" but is not written
                // back unless the field is edited.
                int defenLimitPercent = Mathf.RoundToInt(Managers.Level.badgeDefenestrationLimit * 100);
                string defenLimitString = defenLimitPercent.ToString();
                GUI.SetNextControlName("TextDefenestrationLimit");
                turnLimit = GUILayout.TextField(defenLimitString, GUILayout.Width(70));
                if (turnLimit != defenLimitString) {
                    try {
                        Managers.Level.badgeDefenestrationLimit = int.Parse(turnLimit) / 100f;
                        this.anythingChanged = true;
                    } catch (Exception) {

                    }
                }
                GUILayout.EndHorizontal();

                // Only streaming-assets levels pick an initial wizard or set the template finale
                // flag; other levels clear the unlock dropdown flags instead.
                if (this.SaveToStreamingAssets) {
                    if (!this.TemplateLevel) {
                        GUILayout.Space(this.margin);
                        this.LayoutLabel("Selected Wizard");
                        if (this.DropDownButton(Managers.Level.initialSelectedWizard.ToString(), this.selectedWizardPopup)) {
                            this.selectedWizardPopup = !this.selectedWizardPopup;
                        }
                        if (this.selectedWizardPopup) {
                            this.BeginPopup();
                            // Lists every character name that currently has a Wizard in the level,
                            // plus None. The current choice is drawn as a box and picking one
                            // closes the list.
                            foreach (CharacterNames _name in Enum.GetValues(typeof(CharacterNames))) {
                                if (_name == Managers.Level.initialSelectedWizard) {
                                    this.LayoutBox(_name.ToString(), this.boxStyle);
                                    continue;
                                }
                                Wizard charWithName = Managers.Characters.FindCharacterInGameplay(_name) as Wizard;
                                if (charWithName != null || _name == CharacterNames.None) {
                                    if (this.LayoutButton(_name.ToString())) {
                                        Managers.Level.initialSelectedWizard = _name;
                                        this.selectedWizardPopup = false;
                                        this.anythingChanged = true;
                                    }
                                }
                            }
                            this.EndPopup();
                        }
                    } else {
                        GUILayout.Space(this.margin);
                        this.LayoutLabel("Template");
                        bool newFinale = GUILayout.Toggle(Managers.Level.isFinaleTemplate, "Finale");
                        if (newFinale != Managers.Level.isFinaleTemplate) {
                            // Goes through SetFinaleTemplate rather than assigning the field, so
                            // the level manager can react to the change.
                            Managers.Level.SetFinaleTemplate(newFinale);
                            this.anythingChanged = true;
                        }

                    }
                } else {
                    // don't allow unlocks or perks on non-streaming assets levels
                    this.newUnlockablePopup = false;
                    // Also closes the remove-perk dropdown, so it cannot remain open for a level
                    // that cannot use it.
                    this.removePerkPopup = false;
                }
                this.EndPopup();
            }

            // set it up so only one of these can be open at a time
            if (this.buildingPopup) {
                // Shares the Cancel button drawn at the end of this method.
                settingsPanel = true;
                this.LayoutLabel("New Mission");
                this.BeginPopup();
                if (this.InUnityEditor) {
                    this.newLevelIsTemplate = GUILayout.Toggle(this.newLevelIsTemplate, "Level Generator Template");
                }

                // Outside the Unity editor every new mission folder is player-made. Inside it, the
                // template toggle picks Template or Official.
                LevelFile.LevelType newDirectoryType = LevelFile.LevelType.PlayerMade;
                if (this.InUnityEditor) {
                    newDirectoryType = this.newLevelIsTemplate ? LevelFile.LevelType.Template : LevelFile.LevelType.Official;
                }
                GUILayout.BeginHorizontal();
                GUI.SetNextControlName("TextDirectoryName");
                this.newDirectoryName = GUILayout.TextField(this.newDirectoryName);
                // New is enabled only for a non-empty name whose folder does not already exist for
                // that type. GUI.enabled is restored right after the button so later controls stay
                // live.
                GUI.enabled = !string.IsNullOrEmpty(this.newDirectoryName) && !LevelFile.FolderExists(this.newDirectoryName, newDirectoryType);
                if (this.LayoutButton("New", GUILayout.Width(50))) {
                    // The folder is created before StartNewLevel, which then numbers and saves
                    // level 1 inside it.
                    this.directory = new LevelFile(this.newDirectoryName, "", newDirectoryType);
                    LevelFile.CreateFolder(this.directory.folder, this.directory.levelType);
                    this.newDirectoryName = "";

                    this.StartNewLevel(this.directory);
                }
                GUI.enabled = true;
                GUILayout.EndHorizontal();
                this.EndPopup();

                this.LayoutLabel("Select Mission");
                this.BeginPopup();
                this.LayoutLabel("Category");
                // One button per act. Each one selects the Campaign category together with that
                // act's index.
                for (int i = 0; i < this.actCount; ++i) {
                    var category = MissionCategory.Campaign;
                    if (this.buildingPopupSelected == category && this.buildingPopupActSelected == i) {
                        this.LayoutBox($"Act {i+1}", this.boxStyle);
                    } else {
                        if (this.LayoutButton($"Act {i+1}")) {
                            this.buildingPopupSelected = category;
                            this.buildingPopupActSelected = i;
                        }
                    }
                }
                // The remaining categories. None and Campaign are skipped because Campaign is
                // covered by the act buttons, and Template is offered only in developer mode.
                IEnumerable<MissionCategory> categories = Enum.GetValues(typeof(MissionCategory)).Cast<MissionCategory>();
                foreach (MissionCategory category in categories) {
                    if (category == MissionCategory.None || category == MissionCategory.Campaign) {
                        continue;
                    }
                    if (category == MissionCategory.Template && !Managers.Debug.DeveloperMode()) {
                        continue;
                    }
                    if (this.buildingPopupSelected == category) {
                        this.LayoutBox(category.ToString(), this.boxStyle);
                        continue;
                    }

                    string label = category.ToString();

                    if (this.LayoutButton(label)) {
                        this.buildingPopupSelected = category;
                    }
                }

                if (this.buildingPopupSelected != MissionCategory.None) {
                    IEnumerable<LevelFile> folderDirectories = null;
                    if (this.buildingPopupSelected == MissionCategory.Campaign) {
                        // Keeps the act index inside 0..actCount-1 before indexing actBuildings.
                        // For example, index 5 with three acts becomes 2.
                        this.buildingPopupActSelected = Mathf.Clamp(this.buildingPopupActSelected, 0, this.actCount-1);
                        // hide act buildings that aren't in the act
                        // hide act buildings the player hasn't completed before, unless DeveloperMode
                        folderDirectories = LevelFile.GetFolders(LevelFile.LevelType.Official).Where(_dir => {
                            // A campaign folder is listed when it belongs to the chosen act and,
                            // outside developer mode, the player has completed it. The Prologue
                            // folder is never listed outside developer mode.
                            return this.actBuildings[this.buildingPopupActSelected].Contains(_dir.folder) && 
                                (Managers.Debug.DeveloperMode() || 
                                (this.completedCampaignBuildings.Contains(_dir.folder) && _dir.folder != "Prologue"));
                        });
                    } else if (this.buildingPopupSelected == MissionCategory.Dream) {
                        // Dream folders appear when they are dream buildings and, outside
                        // developer mode, unlocked.
                        folderDirectories = LevelFile.GetFolders(LevelFile.LevelType.Official).Where(_dir => {
                            return this.dreamBuildings.Contains(_dir.folder) && (Managers.Debug.DeveloperMode() || this.unlockedDreamBuildings.Contains(_dir.folder));
                        });
                    } else if (this.buildingPopupSelected == MissionCategory.Template) {
                        folderDirectories = LevelFile.GetFolders(LevelFile.LevelType.Template);
                    } else if (this.buildingPopupSelected == MissionCategory.Player) {
                        folderDirectories = LevelFile.GetFolders(LevelFile.LevelType.PlayerMade);
                    } else if (this.buildingPopupSelected == MissionCategory.Other) {
                        // Official folders that are neither campaign nor dream buildings. Outside
                        // developer mode only the "Example Mission" folder qualifies.
                        folderDirectories = LevelFile.GetFolders(LevelFile.LevelType.Official).Where(_dir => {
                            return !this.campaignBuildings.Contains(_dir.folder) && !this.dreamBuildings.Contains(_dir.folder) && (Managers.Debug.DeveloperMode() || _dir.folder == "Example Mission");
                        });
                    }

                    this.LayoutLabel("Missions");
                    // The Where filters are lazy, so Any() and the foreach below each run the
                    // filter over the folders again.
                    if (folderDirectories != null && folderDirectories.Any()) {
                        foreach (LevelFile folderDirectory in folderDirectories) {
                            if (this.directory == folderDirectory) {
                                this.LayoutBox(folderDirectory.folder, this.boxStyle);
                            } else {
                                if (this.LayoutButton(folderDirectory.folder)) {
                                    // Picking a mission closes this picker, opens Level Select,
                                    // and queues the mission's first level file. The level block
                                    // below then loads it in this same call.
                                    this.directory = folderDirectory;
                                    this.buildingPopup = false;
                                    this.buildingPopupSelected = MissionCategory.None;
                                    this.levelPopup = true;
                                    selectLevelFile = LevelFile.GetLevelFiles(this.directory)[0];
                                }
                            }
                        }
                    } else {
                        this.LayoutLabel("No Missions for selection.", this.warningStyle);
                    }


                }

                this.EndPopup();

            }

            if (this.levelPopup) {
                settingsPanel = true;
                this.LayoutLabel("Level Select");
                this.BeginPopup();
                // Lists the levels of directory. The loaded one shows as a box, and clicking
                // another queues it and closes the panel.
                LevelFile[] levelFiles = LevelFile.GetLevelFiles(this.directory);


                foreach (LevelFile levelFile in levelFiles) {
                    if (levelFile == Managers.Level.currentFile) {
                        this.LayoutBox(levelFile.FileName, this.boxStyle);
                    } else {
                        if (this.LayoutButton(levelFile.FileName)) {
                            selectLevelFile = levelFile;
                            this.levelPopup = false;
                        }
                    }
                }

                // Player-made levels whose mission data lacks the current workshop file version
                // are not loaded. Instead they open the upgrade modal, which re-saves every level
                // of that mission first.
                if (selectLevelFile != LevelFile.none) {
                    if (selectLevelFile.levelType == LevelFile.LevelType.PlayerMade) {
                        MissionData loadedMissionData = Managers.Save.LoadMissionData(selectLevelFile);
                        if (loadedMissionData.workshopFileVersion == null || loadedMissionData.workshopFileVersion != SteamManager.workshopFileVersion) {
                            this.missionUpgradePopup = selectLevelFile;
                            selectLevelFile = LevelFile.none;
                            this.levelPopup = false;
                        }
                    }

                    // Loads only when no upgrade was demanded above.
                    if (this.missionUpgradePopup == LevelFile.none) {
                        Managers.Level.currentBuildingFolder = "";
                        this.LoadLevel(selectLevelFile);
                    }
                }

                this.EndPopup();
            }

            // close buttons for settings popups
            if (settingsPanel) {
                // One Cancel closes every panel in this column through ClearRightPanelPopups.
                GUILayout.Space(this.margin);
                if (this.LayoutButton("Cancel")) {
                    this.ClearRightPanelPopups();
                }
            }

            GUILayout.EndArea();
        }

        //----------------------
        //----------------------

        bool showCategoriesList = false;

        /// <summary>
        /// Unity calls this several times per frame, once per GUI event. Each call draws either one
        /// modal popup and returns, or the full editor layout, and the layout wrappers record
        /// cursor hover during Repaint.
        /// </summary>
        void OnGUI() {
            // Styles are built before the mode check, because GUI.skin is only usable inside
            // OnGUI.
            this.CreateStyles();

            if (!Mode.LevelEditor()) {
                return;
            }

            // Every text field in this class is named with the "Text" prefix, so a focused name
            // starting with it tells the control manager that typing is in progress. A new text
            // field needs such a name, or it will not be detected.
            Managers.Control.levelEditorTextInputMode = GUI.GetNameOfFocusedControl().StartsWith("Text");

            // Hover is recomputed from scratch on each Repaint, the only event in which
            // CursorOverRect can set it.
            if (Event.current.type == EventType.Repaint) {
                this.cursorIsOverGUI = false;
            }

            // Only the height ratio is applied, so the layout is always 820 units tall and only
            // its width varies. For example, a 1640x820 screen gives factor 1; a 3280x1640 screen
            // gives factor 2 and the same 1640x820 layout.
            float scaleHeight = Screen.height / _nativeHeight;
            float scaleWidth = Screen.width / _nativeWidth;
            var scaleFactor = scaleHeight;
            this.scaledWidth = Screen.width / scaleFactor;
            this.scaledHeight = Screen.height / scaleFactor;


            Dev.Log("LevelEdScale", "Screen.width", Screen.width, "Screen.height", Screen.height);
            Dev.Log("LevelEdScale", "scaledWidth", this.scaledWidth, "scaledHeight", this.scaledHeight);

            Vector3 scaleVector = new Vector3(scaleFactor, scaleFactor, 1);
            // All GUI coordinates from here on are in scaled units; the matrix maps them to screen
            // pixels.
            GUI.matrix = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, scaleVector);

            // Assumes a modal will be drawn; the flag is cleared below only when none of the
            // branches returned.
            this.anyPopupOpen = true;

            // Fixed modal order: delete, workshop busy, workshop, mission settings, mission
            // upgrade, objectives, tileset, music, commentary, speech, unlockables, dialog. Only
            // the first whose flag is set is drawn, and it hides every other panel.
            if (this.deletePopup) {
                this.DeletePopup();
                return;

            } else if (Managers.Steam.WorkshopBusy) {
                this.WorkshopBusyPopup();
                return;

            } else if (this.workshopPopup) {
                this.WorkshopPopup();
                return;

            } else if (this.missionSettingsPopup) {
                this.MissionSettingsPopup();
                return;

            } else if (this.missionUpgradePopup != LevelFile.none) {
                this.MissionUpgradePopup();
                return;

            } else if (this.objectiveGoalPopup) {
                this.ObjectiveGoalPopup();
                return;

            } else if (this.tilesetPopup) {
                this.TilesetPopup();
                return;

            } else if (this.musicPopup) {
                this.MusicPopup();
                return;

            } else if (this.commentaryPopup) {
                this.CommentaryPopup();
                return;

            } else if (this.speechPopup) {
                this.GameSpeechPopup();
                return;

            } else if (this.unlockablePopup) {
                this.UnlockablePopup();
                return;

            } else if (this.dialogPopup) {
                this.DialogPopup();
                return;
            }

            this.anyPopupOpen = false;

            // The normal layout; drawing order sets which rectangles claim hover this frame.
            this.LeftPanelPlacementControls();
            // Draws the spawn-slot chooser to the right of the left panel, only while a door slot
            // is being edited.
            this.SelectEnemyForDoorPopup();

            this.RightPanelPopups();
            this.RightPanelLevelSettings();

            // Warnings stack downward from the top centre, each 20 units below the previous one.
            int labelY = 5;
            if (this.anythingChanged) {
                this.Label(new Rect(this.scaledWidth / 2 - 200, labelY, 400, 20), "Unsaved changes", this.warningStyle);
                labelY += 20;
            }

            if (this.conflictPositions.Count > 0) {
                this.Label(new Rect(this.scaledWidth / 2 - 200, labelY, 400, 20), $"{this.conflictPositions.Count} Conflicts in Placed Objects", this.warningStyle);
                labelY += 20;
            }

            if (Managers.Debug.DeveloperMode() && !this.SaveToStreamingAssets) {
                this.Label(new Rect(this.scaledWidth / 2 - 200, labelY, 400, 20), "- Level will NOT be saved to StreamingAssets -", this.warningStyle);
                labelY += 20;
            }

            // The current file's full path sits at the bottom centre in faint text.
            this.Label(new Rect(this.scaledWidth / 2 - 400, this.scaledHeight - 45, 800, 40), Managers.Level.currentFile.FullName, this.filenameStyle);

            // Camera buttons appear only once the camera has been moved or rotated. Set Level
            // Camera Position stores the current view in the level and marks it dirty.
            if (Managers.Camera.cameraIsRotated || Managers.Camera.cameraIsMoved) {
                if (this.Button(new Rect(this.scaledWidth / 2 - 205, this.scaledHeight - 70, 150, 20), "Reset Camera")) {
                    Managers.Camera.ResetCamera(true);
                }

                if (this.Button(new Rect(this.scaledWidth / 2 - 45, this.scaledHeight - 70, 200, 20), "Set Level Camera Position")) {
                    Managers.Level.SetCameraPosition(Managers.Camera.GetLevelPosition());
                    this.anythingChanged = true;
                }

                // The credits camera position is stored only for Official levels in the Unity
                // editor.
                if (this.InUnityEditor && Managers.Level.currentFile.levelType == LevelFile.LevelType.Official) {
                    if (this.Button(new Rect(this.scaledWidth / 2 + 160, this.scaledHeight - 70, 200, 20), "Set Credits Camera Position")) {
                        Managers.Level.creditsCameraPosition = Managers.Camera.GetLevelPosition();
                        this.anythingChanged = true;
                    }
                }
            }
        }

        //----------------------

        void DeletePopup() {
            // A 400x100 box centred in the scaled screen.
            GUILayout.BeginArea(new Rect(this.scaledWidth / 2 - 200, this.scaledHeight / 2 - 100, 400, 100));
            Color prevColor = GUI.color;
            // The box is drawn at 85% opacity, and the colour is restored right after so the
            // contents draw normally. The other modals use the same pattern.
            GUI.color = new Color(1, 1, 1, 0.85f);
            GUILayout.BeginVertical(this.boxStyle);
            GUI.color = prevColor;
            this.LayoutLabel($"Delete '{Managers.Level.currentFile.ShortName}' ({Managers.Level.currentFile.levelType.ToString()})?", this.titleStyle);
            this.LayoutLabel("This file will be permanently deleted!", this.warningStyle);
            GUILayout.Space(this.margin);
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            if (this.LayoutButton("Yes", GUILayout.Width(100))) {
                // Yes deletes the file, forces a garbage collection, and blocks the main thread
                // for half a second before moving to the next level. If currentFile then names no
                // existing file, StartNewLevel creates and saves a fresh one so the editor always
                // has a level.
                File.Delete(Managers.Level.currentFile.FullName);
                System.GC.Collect();
                Thread.Sleep(500);
                Managers.Level.GoToNextLevel(true, false);
                if (!Managers.Level.currentFile.Exists()) {
                    StartNewLevel(Managers.Level.currentFile);
                }
                this.deletePopup = false;
            }
            GUILayout.FlexibleSpace();
            if (this.LayoutButton("No", GUILayout.Width(100))) {
                this.deletePopup = false;
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.Space(this.margin);
            GUILayout.EndVertical();

            GUILayout.EndArea();
        }

        //----------------------

        void WorkshopBusyPopup() {
            // A small centred box that only says the workshop is busy; it has no buttons.
            GUILayout.BeginArea(new Rect(this.scaledWidth / 2 - 100, this.scaledHeight / 2 - 20, 200, 40));
            Color prevColor = GUI.color;
            GUI.color = new Color(1, 1, 1, 0.85f);
            GUILayout.BeginVertical(this.boxStyle);
            GUI.color = prevColor;
            GUILayout.FlexibleSpace();
            this.LayoutLabel("Loading...", this.titleStyle);
            GUILayout.FlexibleSpace();
            GUILayout.EndVertical();

            GUILayout.EndArea();
        }

        //----------------------

        void WorkshopPopup() {
            // Both a title and a description must be non-blank before any upload buttons appear.
            // They are edited in Mission Settings.
            bool titleAndDescriptionAvailable = !(string.IsNullOrWhiteSpace(Managers.Level.missionData.title) || string.IsNullOrWhiteSpace(Managers.Level.missionData.description));
            if (!titleAndDescriptionAvailable) {
                this.workshopMessage = "Title and Description Required.\nSee Mission Settings to assign these.";
            }

            GUILayout.BeginArea(new Rect(
                this.scaledWidth / 2 - 350, 
                this.scaledHeight / 2 - 400, 
                700,
                800));
            Color prevColor = GUI.color;
            GUI.color = new Color(1, 1, 1, 0.85f);
            GUILayout.BeginHorizontal(this.boxStyle);
            GUI.color = prevColor;
            GUILayout.Space(20);
            GUILayout.BeginVertical();
            this.LayoutLabel("Steam Workshop", this.titleStyle);

            if (!string.IsNullOrWhiteSpace(this.workshopMessage)) {
                GUILayout.Space(this.margin * 2);
                this.LayoutLabel(this.workshopMessage, this.warningStyle);
            }

            GUILayout.Space(this.margin * 2);

            // With a workshop ID, item details are shown from the Steam manager's cache. While the
            // ID is not in the cache, details are requested again on every GUI call until they
            // arrive.
            if (string.IsNullOrWhiteSpace(Managers.Level.missionData.workshopID)) {
                this.LayoutLabel("Not uploaded to Steam Workshop");
            } else {
                if (Managers.Steam.workshopItemData.ContainsKey(Managers.Level.missionData.workshopID)) {
                    GUILayout.BeginHorizontal();
                    // The cache entry can be present but null; the name and the date are then
                    // skipped.
                    if (Managers.Steam.workshopItemData[Managers.Level.missionData.workshopID] != null) {
                        this.LayoutLabel($"Item Name: \"{Managers.Steam.workshopItemData[Managers.Level.missionData.workshopID].name}\"", null, GUILayout.Width(460));
                    }
                    if (this.LayoutButton("Open in Workshop", GUILayout.Width(200))) {
                        Managers.Steam.ShowWorkshopItemPage(Managers.Level.missionData.workshopID);
                    }
                    GUILayout.FlexibleSpace();
                    GUILayout.EndHorizontal();

                    if (Managers.Steam.workshopItemData[Managers.Level.missionData.workshopID] != null) {
                        // updateTime is seconds since the Unix epoch. It is converted to local
                        // time and formatted with the general short pattern "g".
                        var epoch = System.DateTimeOffset.FromUnixTimeSeconds((long)Managers.Steam.workshopItemData[Managers.Level.missionData.workshopID].updateTime);
                        epoch = epoch.ToLocalTime();
                        string workshopItemDate;
                        workshopItemDate = epoch.ToString("g");
                        this.LayoutLabel("Last Uploaded: " + workshopItemDate);
                    }
                } else {
                    Managers.Steam.RequestItemDetails(Managers.Level.missionData.workshopID);
                }
            }

            GUILayout.Space(this.margin * 4);

            if (titleAndDescriptionAvailable) {
                if (!string.IsNullOrWhiteSpace(Managers.Level.missionData.workshopID)) {
                    this.LayoutLabel($"Update existing Steam Workshop item: \"{Managers.Level.missionData.title}\"");
                    this.LayoutLabel("Change Notes (Optional)");
                    GUI.SetNextControlName("TextChangeNotes");
                    // Change notes are capped at 8000 characters.
                    this.workshopChangeNotes = GUILayout.TextArea(Dev.NonNullString(this.workshopChangeNotes), 8000, GUILayout.Height(90));

                    GUILayout.BeginHorizontal();
                    if (this.LayoutButton("Update Workshop Item", GUILayout.Width(400))) {
                        // The upload carries the title, the description, the mission folder path,
                        // and the workshop screenshot encoded as JPG, which PrepareWorkshopRoutine
                        // took before opening this popup. Update reuses the stored file ID and
                        // leaves the popup open.
                        WorkshopUploadData uploadData = new WorkshopUploadData(Managers.Level.missionData.title, Managers.Level.missionData.description, Managers.Level.currentFile.FullFolderName, Managers.Screenshot.ScreenshotWorkshop.EncodeToJPG());
                        uploadData.SetFileID(SteamManager.ParseFileID(Managers.Level.missionData.workshopID));
                        Managers.Steam.UpdateWorkshopItem(uploadData, this.workshopChangeNotes);
                    }
                    GUILayout.FlexibleSpace();
                    // Creates a separate new workshop item even though an ID exists, and closes
                    // the popup.
                    if (this.LayoutButton("Upload as new item", GUILayout.Width(180))) {
                        WorkshopUploadData uploadData = new WorkshopUploadData(Managers.Level.missionData.title, Managers.Level.missionData.description, Managers.Level.currentFile.FullFolderName, Managers.Screenshot.ScreenshotWorkshop.EncodeToJPG());
                        Managers.Steam.UploadNewWorkshopItem(uploadData);
                        this.workshopPopup = false;
                    }
                    GUILayout.EndHorizontal();
                    GUILayout.Space(this.margin);

                } else {
                    this.LayoutLabel($"Create a new Steam Workshop item: \"{Managers.Level.missionData.title}\"");
                    GUILayout.BeginHorizontal();
                    GUILayout.FlexibleSpace();

                    // The first upload of a mission; the popup closes once the upload starts.
                    if (this.LayoutButton("Upload to Steam Workshop", GUILayout.Width(350))) {
                        WorkshopUploadData uploadData = new WorkshopUploadData(Managers.Level.missionData.title, Managers.Level.missionData.description, Managers.Level.currentFile.FullFolderName, Managers.Screenshot.ScreenshotWorkshop.EncodeToJPG());
                        Managers.Steam.UploadNewWorkshopItem(uploadData);
                        this.workshopPopup = false;
                    }
                    GUILayout.FlexibleSpace();
                    GUILayout.EndHorizontal();
                }
            }

            GUILayout.Space(this.margin * 4);
            GUILayout.BeginHorizontal();
            this.LayoutLabel("By submitting this item, you agree to the workshop terms of service.");
            if (this.LayoutButton("View terms of service", GUILayout.Width(250))) {
                Managers.Steam.OpenWorkshopTOS();
            }
            GUILayout.EndHorizontal();

            GUILayout.Space(this.margin);

            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            // Back only closes the popup; nothing here is saved to the level file.
            if (this.LayoutButton("Back")) {
                this.workshopPopup = false;
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            GUILayout.Space(this.margin);

            GUILayout.EndVertical();

            GUILayout.Space(20);

            GUILayout.EndHorizontal();

            GUILayout.EndArea();
        }

        //----------------------

        void MissionSettingsPopup() {
            // Edits Managers.Level.missionData in place. Cancel reloads it from disk to undo the
            // edits, and Save writes it.
            GUILayout.BeginArea(new Rect(this.scaledWidth / 2 - 350, 20, 700, 800));
            Color prevColor = GUI.color;
            GUI.color = new Color(1, 1, 1, 0.5f);
            GUILayout.BeginHorizontal(this.boxStyle);
            GUI.color = prevColor;
            GUILayout.Space(20);
            GUILayout.BeginVertical();

            // Header text.
            this.LayoutLabel("Mission Settings", this.titleStyle);

            // Mission title.
            GUILayout.Space(this.margin);

            // Mission titles are capped at 129 characters.
            this.LayoutLabel("Title");
            GUI.SetNextControlName("TextMissionTitle");
            string newTitle = GUILayout.TextField(Dev.NonNullString(Managers.Level.missionData.title), 129);
            if (Managers.Level.missionData.title != newTitle) {
                this.missionAnythingChanged = true;
                Managers.Level.missionData.title = newTitle;
            }

            // Mission description.
            this.LayoutLabel("Description");
            // Descriptions are capped at 8000 characters.
            GUI.SetNextControlName("TextMissionDescription");
            string newDescription = GUILayout.TextArea(Dev.NonNullString(Managers.Level.missionData.description), 8000, GUILayout.Height(130));
            if (Managers.Level.missionData.description != newDescription) {
                this.missionAnythingChanged = true;
                Managers.Level.missionData.description = newDescription;
            }

            GUILayout.Space(this.margin);
            int rowCount = 0;

            // Region colour and the two mission flags are offered only for Official levels in the
            // Unity editor.
            if (this.InUnityEditor && Managers.Level.currentFile.levelType == LevelFile.LevelType.Official) {
                this.LayoutLabel("Region (Title Color)");

                GUILayout.BeginHorizontal();

                // "None" counts as selected whenever the stored region is not a valid region
                // colour, including null.
                if (!Managers.UI.regionColors.ValidRegionColor(Managers.Level.missionData.missionRegion)) {
                    this.LayoutBox($"None", this.boxStyle, GUILayout.Width(150));
                } else {
                    if (this.LayoutButton("None", GUILayout.Width(150))) {
                        Managers.Level.missionData.missionRegion = null;
                        this.missionAnythingChanged = true;
                    }
                }
                // None takes the first slot of the row, so the first row holds None plus three
                // regions and later rows hold four.
                rowCount++;

                foreach (var regionColor in Managers.UI.regionColors.regionColors) {
                    if (regionColor.regionName == Managers.Level.missionData.missionRegion) {
                        this.LayoutBox(Dev.TextInColour(regionColor.regionName, regionColor.color), this.boxStyle, GUILayout.Width(150));
                    } else {
                        if (this.LayoutButton(Dev.TextInColour(regionColor.regionName, regionColor.color), GUILayout.Width(150))) {
                            Managers.Level.missionData.missionRegion = regionColor.regionName;
                            this.missionAnythingChanged = true;
                        }
                    }
                    rowCount++;
                    // Closes the row after every fourth button and starts a new one.
                    if (rowCount >= 4) {
                        GUILayout.FlexibleSpace();
                        GUILayout.EndHorizontal();
                        GUILayout.Space(5);
                        GUILayout.BeginHorizontal();
                        rowCount = 0;
                    }
                }
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();

                GUILayout.Space(this.margin);

                // Mission-wide flag. On save it also makes SaveLevel fill in proving-grounds goals
                // for Official levels.
                bool newProvingGrounds = GUILayout.Toggle(Managers.Level.missionData.isProvingGrounds, "Proving Grounds");
                if (newProvingGrounds != Managers.Level.missionData.isProvingGrounds) {
                    Managers.Level.missionData.isProvingGrounds = newProvingGrounds;
                    this.missionAnythingChanged = true;
                }

                bool newHideOtherLevels = GUILayout.Toggle(Managers.Level.missionData.hideOtherLevels, "Hide Other Levels");
                if (newHideOtherLevels != Managers.Level.missionData.hideOtherLevels) {
                    Managers.Level.missionData.hideOtherLevels = newHideOtherLevels;
                    this.missionAnythingChanged = true;
                }

                GUILayout.Space(this.margin);
            }

            // Background scenes are also laid out four per row; blacklisted scenes are hidden
            // outside the Unity editor.
            rowCount = 0;
            this.LayoutLabel("Background Scene");

            GUILayout.BeginHorizontal();
            foreach (string sceneName in Managers.Stage.gameplaySceneList.GetSceneNames()) {
                if (!this.InUnityEditor && sceneBlacklist.Contains(sceneName)) continue;
                if (sceneName == Managers.Level.missionData.backgroundScene) {
                    this.LayoutBox(sceneName, this.boxStyle, GUILayout.Width(150));
                } else {
                    if (this.LayoutButton(sceneName, GUILayout.Width(150))) {
                        Managers.Level.missionData.backgroundScene = sceneName;
                        this.missionAnythingChanged = true;
                        // Also sets backgroundChanged, so saving reloads the editor scene.
                        this.backgroundChanged = true;
                    }
                }
                rowCount++;
                if (rowCount >= 4) {
                    GUILayout.FlexibleSpace();
                    GUILayout.EndHorizontal();
                    GUILayout.Space(5);
                    GUILayout.BeginHorizontal();
                    rowCount = 0;
                }
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            GUILayout.Space(this.margin);

            // Proving-grounds missions are warned about when their folder holds more than one
            // level.
            if (Managers.Level.missionData.isProvingGrounds) {
                int levelsInMission = LevelFile.GetLevelFiles(this.directory).Count();
                if (levelsInMission > 1) {
                    this.LayoutLabel($"Proving Grounds missions should only have one level. This mission has {levelsInMission}.", this.warningStyle);
                    GUILayout.Space(this.margin/2);
                }
            }

            if (this.backgroundChanged) {
                this.LayoutLabel("Changing background scene will delete any unsaved changes.", this.warningStyle);
                GUILayout.Space(this.margin/2);
            }

            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();

            if (this.LayoutButton("Cancel", GUILayout.Width(150))) {
                // Cancel reloads the saved mission data, dropping every edit made in this popup.
                Managers.Level.missionData = Managers.Save.LoadMissionData(Managers.Level.currentFile);
                this.missionAnythingChanged = false;
                this.backgroundChanged = false;
                this.missionSettingsPopup = false;
            }
            GUILayout.FlexibleSpace();
            // Save is enabled only when mission data changed and the level can be saved in place.
            GUI.enabled = this.missionAnythingChanged && this.CanSave;
            if (this.LayoutButton("Save", GUILayout.Width(150))) {
                Managers.Save.SaveMissionData(Managers.Level.currentFile, Managers.Level.missionData);
                this.missionAnythingChanged = false;
                this.missionSettingsPopup = false;

                // Forces a level save as well, because SaveLevel regenerates the proving-grounds
                // goals for Official levels.
                if (Managers.Level.missionData.isProvingGrounds) {
                    this.anythingChanged = true;
                    this.SaveLevel();
                }

                if (this.backgroundChanged) {
                    this.backgroundChanged = false;
                    // Reloads the editor scene so the new background appears. Unsaved level edits
                    // are lost, as the warning above says.
                    Managers.Stage.LoadLevelEditor();
                }
            }
            GUI.enabled = true;
            GUILayout.FlexibleSpace();

            GUILayout.EndHorizontal();

            GUILayout.Space(this.margin);

            GUILayout.EndVertical();

            GUILayout.Space(20);

            GUILayout.EndHorizontal();

            GUILayout.EndArea();
        }

        //----------------------

        void MissionUpgradePopup() {
            GUILayout.BeginArea(new Rect(this.scaledWidth / 2 - 350, 20, 700, 400));
            Color prevColor = GUI.color;
            GUI.color = new Color(1, 1, 1, 0.7f);
            GUILayout.BeginHorizontal(this.boxStyle);
            GUI.color = prevColor;
            GUILayout.Space(20);
            GUILayout.BeginVertical();

            // Explains why the level cannot be opened until its mission is upgraded.
            string body = "This mission was created with an older version of Tactical Breach Wizards.  In order to load this mission, it must be updated to the latest version.";

            // Header text.
            this.LayoutLabel($"Update Mission: {this.missionUpgradePopup.folder}", this.titleStyle);
            this.LayoutLabel(body, this.warningStyle);
            GUILayout.Space(this.margin);

            // Both buttons are disabled while the upgrade coroutine runs.
            GUI.enabled = !this.missionUpgradeInProgress;

            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            if (this.LayoutButton("Cancel", GUILayout.Width(150))) {
                // Cancel points directory back at the loaded level's mission, since the picker had
                // switched it to the mission being upgraded.
                this.directory = Managers.Level.currentFile.GetDirectory();
                this.missionUpgradePopup = LevelFile.none;
            }
            GUILayout.FlexibleSpace();
            if (this.LayoutButton("Update", GUILayout.Width(150))) {
                // The coroutine re-saves every level of the mission and clears missionUpgradePopup
                // when done.
                base.StartCoroutine(this.UpgradeMissionRoutine(this.missionUpgradePopup));
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            GUI.enabled = true;

            GUILayout.Space(this.margin);
            GUILayout.EndVertical();

            GUILayout.Space(20);

            GUILayout.EndHorizontal();

            GUILayout.EndArea();
        }

        //----------------------

        void ObjectiveGoalPopup() {
            // The wide layout leaves room for the 700-unit goals column; otherwise only the
            // 500-unit objectives column is needed.
            float popupWidth = this.SaveToStreamingAssets ? 1050 : 550;
            using (new GUILayout.AreaScope(new Rect(this.scaledWidth / 2 - popupWidth / 2, 20, popupWidth, this.scaledHeight - 40))) {
                Color prevColor = GUI.color;
                GUI.color = new Color(1, 1, 1, 0.5f);
                using (new GUILayout.VerticalScope(this.boxStyle)) {
                    GUI.color = prevColor;
                    GUILayout.Space(this.margin);

                    // Tabs appear only for non-template streaming-assets levels; elsewhere the tab
                    // is forced back to Objectives every frame.
                    if (this.SaveToStreamingAssets && !TemplateLevel) {
                        using (new GUILayout.HorizontalScope()) {
                            GUILayout.FlexibleSpace();
                            if (this.DropDownButton("Objectives", this.objectivePanelTab == ObjectivePanelTab.Objectives)) {
                                this.objectivePanelTab = ObjectivePanelTab.Objectives;
                            }
                            GUILayout.Space(this.margin);
                            if (this.DropDownButton("Confidence Goals", this.objectivePanelTab == ObjectivePanelTab.ConfidenceGoals)) {
                                this.objectivePanelTab = ObjectivePanelTab.ConfidenceGoals;
                            }
                            GUILayout.Space(this.margin);
                            if (this.DropDownButton("Tutorial", this.objectivePanelTab == ObjectivePanelTab.Tutorial)) {
                                this.objectivePanelTab = ObjectivePanelTab.Tutorial;
                            }
                            GUILayout.FlexibleSpace();
                        }
                    } else {
                        this.objectivePanelTab = ObjectivePanelTab.Objectives;
                    }

                    using (new GUILayout.HorizontalScope()) {
                        GUILayout.FlexibleSpace();

                        if (this.objectivePanelTab == ObjectivePanelTab.Objectives) {
                            using (new GUILayout.VerticalScope(GUILayout.Width(500))) {
                                
                                this.LayoutLabel("Objectives", this.titleStyle);

                                // Each objective is a dropdown. The expanded one draws its own
                                // editor UI, which returns true when something changed.
                                if (Managers.Level.objectives.Count() > 0) {
                                    foreach (LevelObjective objective in Managers.Level.objectives) {
                                        if (this.objectivePopup == objective) {
                                            if (this.DropDownButton(objective.Name, true)) {
                                                this.objectivePopup = null;
                                            }
                                            this.BeginPopup();

                                            if (objective.LevelEditorUI()) {
                                                this.anythingChanged = true;
                                            }
                                            if (this.LayoutButton("Remove Objective")) {
                                                // The loop breaks right after removing because the
                                                // list it is enumerating has just changed.
                                                Managers.Level.objectives.Remove(objective);
                                                this.objectivePopup = null;
                                                this.anythingChanged = true;
                                                break;
                                            }
                                            this.EndPopup();

                                        } else {
                                            if (this.DropDownButton(objective.Name)) {
                                                this.objectivePopup = objective;
                                            }
                                        }
                                    }
                                } else {
                                    this.LayoutBox("No Objectives", this.boxStyle);
                                }

                                GUILayout.Space(this.margin * 3);

                                if (this.DropDownButton("Add New Objective", this.newObjectivePopup)) {
                                    this.newObjectivePopup = !this.newObjectivePopup;
                                }
                                if (this.newObjectivePopup) {
                                    this.BeginPopup();
                                    GUILayout.BeginHorizontal();
                                    GUILayout.BeginVertical();
                                    // Names are split into two columns. columnLength starts at
                                    // count / 2 and the second column begins when it reaches zero.
                                    // For example, with 7 names the first column gets 3 and the
                                    // second gets 4.
                                    var objectiveNames = LevelObjectiveFactory.Names(this.SaveToStreamingAssets);
                                    var columnLength = objectiveNames.Count() / 2;
                                    foreach (var name in objectiveNames) {
                                        if (columnLength == 0) {
                                            GUILayout.EndVertical();
                                            GUILayout.BeginVertical();
                                        }
                                        --columnLength;
                                        if (this.LayoutButton(name)) {
                                            LevelObjective newObjective = LevelObjectiveFactory.CreateLevelObjective(name);
                                            Managers.Level.objectives.Add(newObjective);
                                            this.newObjectivePopup = false;
                                            this.anythingChanged = true;
                                        }
                                    }
                                    GUILayout.EndVertical();
                                    GUILayout.EndHorizontal();
                                    this.EndPopup();
                                }
                            }
                        }
                        if (this.objectivePanelTab == ObjectivePanelTab.ConfidenceGoals) {
                            using (new GUILayout.VerticalScope(GUILayout.Width(700))) {

                                this.LayoutLabel("Confidence Goals", this.titleStyle);

                                // Proving-grounds goals are generated by SaveLevel, so none are
                                // listed for editing here.
                                if (Managers.Level.missionData.isProvingGrounds) {
                                    this.LayoutLabel("Confidence Goals for Proving Grounds levels are automatically configured.");
                                } else if (Managers.Level.confidenceGoals.Count() > 0) {
                                    foreach (ConfidenceGoal goal in Managers.Level.confidenceGoals) {
                                        if (this.confidenceGoalPopup == goal) {
                                            if (this.DropDownButton(goal.Name, true)) {
                                                this.confidenceGoalPopup = null;
                                            }
                                            this.BeginPopup();

                                            if (goal.LevelEditorUI()) {
                                                this.anythingChanged = true;
                                            }
                                            // The unlock achievement name is editable only for
                                            // streaming-assets levels, capped at 128 characters.
                                            if (this.SaveToStreamingAssets) {
                                                this.LayoutLabel("Unlock Achievement");
                                                GUI.SetNextControlName("TextUnlockAchievement");
                                                string newChallengeAchievement = GUILayout.TextField(Dev.NonNullString(goal.unlockAchievement), 128);
                                                if (goal.unlockAchievement != newChallengeAchievement) {
                                                    this.anythingChanged = true;
                                                    goal.unlockAchievement = newChallengeAchievement;
                                                }
                                            }
                                            if (this.LayoutButton("Remove Goal")) {
                                                // Same early break as for objectives, since the goal
                                                // list was just changed.
                                                Managers.Level.confidenceGoals.Remove(goal);
                                                this.confidenceGoalPopup = null;
                                                this.anythingChanged = true;
                                                break;
                                            }
                                            this.EndPopup();

                                        } else {
                                            if (this.DropDownButton(goal.Name)) {
                                                this.confidenceGoalPopup = goal;
                                            }
                                        }
                                    }
                                } else {
                                    this.LayoutBox("No Goals", this.boxStyle);
                                }

                                GUILayout.Space(this.margin * 3);

                                if (this.DropDownButton("Add New Goal", this.newConfidenceGoalPopup)) {
                                    this.newConfidenceGoalPopup = !this.newConfidenceGoalPopup;
                                }
                                if (this.newConfidenceGoalPopup) {
                                    this.BeginPopup();
                                    GUILayout.BeginHorizontal();
                                    GUILayout.BeginVertical();
                                    // Three columns of floor(count / 3) names each; once only one
                                    // column is left, it takes every remaining name. For example,
                                    // 10 names give columns of 3, 3 and 4, each button 950 / 3 ≈
                                    // 317 units wide.
                                    var columnsCount = 3;
                                    var columnLength = ConfidenceGoalFactory.Names.Count() / columnsCount;
                                    var nameWidthOffCounter = columnLength;
                                    var buttonWidth = 950f / columnsCount;

                                    // Sorted by readable name. GetReadableGoalName caches each
                                    // name, so goal objects are built only the first time.
                                    foreach (var name in ConfidenceGoalFactory.Names.OrderBy(_name => GetReadableGoalName(_name))) {
                                        if (nameWidthOffCounter == 0 && columnsCount > 1) {
                                            GUILayout.EndVertical();
                                            GUILayout.BeginVertical();
                                            nameWidthOffCounter += columnLength;
                                            --columnsCount;
                                        }
                                        --nameWidthOffCounter;
                                        if (this.LayoutButton(GetReadableGoalName(name), GUILayout.Width(buttonWidth))) {
                                            ConfidenceGoal newGoal = ConfidenceGoalFactory.CreateConfidenceGoal(name);
                                            Managers.Level.confidenceGoals.Add(newGoal);
                                            this.newConfidenceGoalPopup = false;
                                            this.anythingChanged = true;
                                        }
                                    }
                                    GUILayout.EndVertical();
                                    GUILayout.EndHorizontal();
                                    this.EndPopup();
                                }
                            }
                        }

                        if (this.objectivePanelTab == ObjectivePanelTab.Tutorial) {
                            using (new GUILayout.VerticalScope(GUILayout.Width(300))) {


                                this.LayoutLabel("Tutorial", this.titleStyle);

                                // Choosing a tutorial loads it into the instructions manager at
                                // once and marks the level dirty so it is saved with it.
                                foreach (Tutorial tutorial in Managers.Instructions.tutorials) {
                                    if (Managers.Instructions.currentTutorialName == tutorial.displayName) {
                                        this.LayoutBox(tutorial.displayName, this.boxStyle);
                                    } else {
                                        if (this.LayoutButton(tutorial.displayName)) {
                                            Managers.Instructions.LoadTutorial(tutorial);
                                            this.anythingChanged = true;
                                        }
                                    }
                                }
                            }
                        }

                        GUILayout.FlexibleSpace();
                    }

                    GUILayout.FlexibleSpace();
                    using (new GUILayout.HorizontalScope()) {
                        GUILayout.FlexibleSpace();
                        if (this.LayoutButton("Close", GUILayout.Width(150))) {
                            this.objectiveGoalPopup = false;
                        }
                        GUILayout.FlexibleSpace();
                        // Save Level & Close is enabled only with unsaved changes. The tileset,
                        // music, commentary, speech, unlockable and dialog popups repeat this
                        // pattern.
                        GUI.enabled = this.anythingChanged;
                        if (this.LayoutButton("Save Level & Close", GUILayout.Width(150))) {
                            this.SaveLevel();
                            this.objectiveGoalPopup = false;
                        }
                        GUI.enabled = true;
                        GUILayout.FlexibleSpace();
                    }

                    GUILayout.Space(this.margin);
                }
            }
        }

        /// <summary>
        /// Builds a goal from its save name once, to ask its display name, and caches the result.
        /// Names the factory cannot build map to "&lt;missing&gt;".
        /// </summary>
        string GetReadableGoalName(string _goalSaveName) {
            if (!this.confidenceGoalNameHelper.ContainsKey(_goalSaveName)) {
                ConfidenceGoal goalAsset = ConfidenceGoalFactory.CreateConfidenceGoal(_goalSaveName);
                if (goalAsset != null) {
                    this.confidenceGoalNameHelper.Add(_goalSaveName, goalAsset.GetGoalName(false));
                } else {
                    this.confidenceGoalNameHelper.Add(_goalSaveName, "<missing>");
                }
            }
            return this.confidenceGoalNameHelper[_goalSaveName];
        }

        //----------------------

        Tileset GetTileset() {
            // Linear search by name; returns null when the level's tileset name matches no
            // tileset.
            foreach (Tileset tileset in Managers.Art.levelTilesets) {
                if (tileset.name == Managers.Level.tilesetName) {
                    return tileset;
                }
            }
            return null;
        }

        //----------------------

        void TilesetPopup() {
            // Tileset buttons are laid out two per row, followed by tag toggles for the chosen
            // tileset.
            GUILayout.BeginArea(new Rect(this.scaledWidth / 2 - 250, this.scaledHeight / 2 - 400, 500, 800));
            Color prevColor = GUI.color;
            GUI.color = new Color(1, 1, 1, 0.5f);
            GUILayout.BeginHorizontal(this.boxStyle);
            GUI.color = prevColor;
            GUILayout.Space(20);
            GUILayout.BeginVertical();

            this.LayoutLabel("Select Tileset", this.titleStyle);
            GUILayout.Space(this.margin);
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            int rowCount = 0;
            foreach (Tileset tileset in Managers.Art.levelTilesets) {
                // Outside the Unity editor, developer-only and blacklisted tilesets are skipped.
                // They still count as selected if a level already uses one.
                if (!this.InUnityEditor && (tileset.onlyForDevelopers || tilesetBlacklist.Contains(tileset.name))) continue;
                if (Managers.Level.tilesetName == tileset.name) {
                    this.LayoutBox(tileset.name, this.boxStyle, GUILayout.Width(200));
                } else {
                    if (this.LayoutButton(tileset.name, GUILayout.Width(200))) {
                        Managers.Level.tilesetName = tileset.name;
                        this.anythingChanged = true;
                    }
                }
                rowCount++;
                // Closes the row after every second tileset.
                if (rowCount % 2 == 0) {
                    GUILayout.FlexibleSpace();
                    GUILayout.EndHorizontal();
                    GUILayout.BeginHorizontal();
                    GUILayout.FlexibleSpace();
                }
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            GUILayout.Space(this.margin);
            this.LayoutLabel("Excluded Tags");
            GUILayout.Space(this.margin);

            // The null-conditional copes with a tileset name that matches no tileset. Each toggle
            // adds its tag to, or removes it from, the level's prohibited tags.
            IEnumerable<string> currentTags = this.GetTileset()?.GetTags();
            if (currentTags == null || !currentTags.Any()) {
                this.LayoutLabel("Selected tileset has no tags", this.warningStyle);
            } else {
                foreach (string tag in currentTags) {
                    bool oldState = Managers.Level.tilesetProhibitedTags.Contains(tag);
                    bool newState = GUILayout.Toggle(oldState, tag);
                    if (newState != oldState) {
                        if (newState) {
                            Managers.Level.tilesetProhibitedTags.Add(tag);
                        } else {
                            Managers.Level.tilesetProhibitedTags.Remove(tag);
                        }
                        this.anythingChanged = true;
                    }
                }
            }

            GUILayout.Space(this.margin);

            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            if (this.LayoutButton("Close", GUILayout.Width(150))) {
                this.tilesetPopup = false;
            }
            GUILayout.FlexibleSpace();
            GUI.enabled = this.anythingChanged;
            if (this.LayoutButton("Save Level & Close", GUILayout.Width(150))) {
                this.SaveLevel();
                this.tilesetPopup = false;
            }
            GUI.enabled = true;
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            GUILayout.Space(this.margin);

            GUILayout.EndVertical();

            GUILayout.Space(20);

            GUILayout.EndHorizontal();

            GUILayout.EndArea();
        }

        //----------------------
        MusicTrackName currentTrackName => this.musicIntroMode ? Managers.Level.breachIntroTrackName : Managers.Level.musicTrackName;

        /// <summary>
        /// Picks which slot the music popup edits: false for the gameplay track, true for the
        /// breach intro track. currentTrackName reads whichever slot is active.
        /// </summary>
        bool musicIntroMode = false;
        private Vector2 musicScroll;

        /// <summary>
        /// Edits either the gameplay or the breach intro track, chosen by musicIntroMode, and lists
        /// tracks by category.
        /// </summary>
        void MusicPopup() {
            GUILayout.BeginArea(new Rect(this.scaledWidth / 2 - 300, this.scaledHeight / 2 - 400, 600, 800));
            Color prevColor = GUI.color;
            GUI.color = new Color(1, 1, 1, 0.5f);
            GUILayout.BeginHorizontal(this.boxStyle);
            GUI.color = prevColor;
            GUILayout.Space(20);
            GUILayout.BeginVertical();

            // Validation warnings for both slots are shown at the top.
            if (!this.ValidateLevelMusic(out string warning)) {
                this.LayoutLabel(warning, this.warningStyle);
            }

            this.LayoutLabel("Track Type", this.titleStyle);
            GUILayout.Space(this.margin);

            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            // Switching slot also jumps the category list to that slot's current track.
            if (this.musicIntroMode) {
                if (this.LayoutButton("Gameplay")) {
                    this.musicIntroMode = false;
                    this.musicCategory = Managers.Level.musicTrackName.category;
                }
            } else {
                this.LayoutBox("Gameplay", this.boxStyle);
            }
            if (this.musicIntroMode) {
                this.LayoutBox("Breach Intro", this.boxStyle);
            } else {
                if (this.LayoutButton("Breach Intro")) {
                    this.musicIntroMode = true;
                    this.musicCategory = Managers.Level.breachIntroTrackName.category;
                }
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            GUILayout.Space(this.margin);
            this.LayoutLabel("Category", this.titleStyle);
            GUILayout.Space(this.margin);

            GUILayout.BeginHorizontal();

            int rowCount = 0;
            // Category buttons wrap after five per row.
            int toRow = 5;

            foreach (string category in Managers.Music.musicData.Categories) {
                string displayCategoryName = category;
                if (displayCategoryName == "") displayCategoryName = "<no category>";
                if (category == this.musicCategory) {
                    this.LayoutBox(displayCategoryName, this.boxStyle);
                } else {
                    if (this.LayoutButton(displayCategoryName)) {
                        this.musicCategory = category;
                    }
                }
                rowCount++;
                if (rowCount >= toRow) {
                    rowCount = 0;
                    GUILayout.FlexibleSpace();
                    GUILayout.EndHorizontal();
                    GUILayout.BeginHorizontal();
                }
            }

            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            GUILayout.Space(this.margin);
            this.LayoutLabel("Tracks", this.titleStyle);
            GUILayout.Space(this.margin);

            this.musicScroll = GUILayout.BeginScrollView(this.musicScroll, false, true);
            // Only the chosen category's tracks are listed. A click assigns the track to whichever
            // slot is being edited.
            foreach (var track in Managers.Music.musicData.tracks.Where(t => t.name.category == this.musicCategory)) {
                if (this.currentTrackName == track.name) {
                    this.LayoutBox(track.name.name, this.boxStyle);
                } else {
                    if (this.LayoutButton(track.name.name)) {
                        if (this.musicIntroMode) {
                            Managers.Level.breachIntroTrackName = track.name;
                        } else {
                            Managers.Level.musicTrackName = track.name;
                        }
                        this.anythingChanged = true;
                    }
                }
            }
            GUILayout.EndScrollView();

            GUILayout.Space(this.margin);

            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            // Remove Music clears only the slot being edited.
            if (this.currentTrackName == MusicTrackName.None) {
                this.LayoutBox("No Music", this.boxStyle, GUILayout.Width(150));
            } else {
                if (this.LayoutButton("Remove Music", GUILayout.Width(150))) {
                    if (this.musicIntroMode) {
                        Managers.Level.breachIntroTrackName = MusicTrackName.None;
                    } else {
                        Managers.Level.musicTrackName = MusicTrackName.None;
                    }
                    this.anythingChanged = true;
                }
            }
            GUILayout.FlexibleSpace();
            // Stored per level; the label describes its meaning.
            bool shouldPlaySeamless = GUILayout.Toggle(Managers.Level.playMusicSeamless, "Don't Interrupt Music");
            if (shouldPlaySeamless != Managers.Level.playMusicSeamless) {
                Managers.Level.playMusicSeamless = shouldPlaySeamless;
                this.anythingChanged = true;
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            GUILayout.Space(this.margin);

            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            if (this.LayoutButton("Close", GUILayout.Width(150))) {
                this.musicPopup = false;
            }
            GUILayout.FlexibleSpace();
            GUI.enabled = this.anythingChanged;
            if (this.LayoutButton("Save Level & Close", GUILayout.Width(150))) {
                this.SaveLevel();
                this.musicPopup = false;
            }
            GUI.enabled = true;
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            GUILayout.Space(this.margin);

            GUILayout.EndVertical();

            GUILayout.Space(20);

            GUILayout.EndHorizontal();

            GUILayout.EndArea();
        }

        //----------------------

        private Vector2 commentaryScroll;
        /// <summary>
        /// Track names ordered by nearness to the typed name. Null means the plain commentary track
        /// list, and opening the popup from Level Settings resets it to null.
        /// </summary>
        private IEnumerable<string> commentarySortedTrackNames;

        /// <summary>
        /// Edits the commentary track name, the speaking developers, and lists the commentary
        /// tracks.
        /// </summary>
        void CommentaryPopup() {
            GUILayout.BeginArea(new Rect(this.scaledWidth / 2 - 300, this.scaledHeight / 2 - 400, 600, 800));
            Color prevColor = GUI.color;
            GUI.color = new Color(1, 1, 1, 0.5f);
            GUILayout.BeginHorizontal(this.boxStyle);
            GUI.color = prevColor;
            GUILayout.Space(20);
            GUILayout.BeginVertical();

            this.LayoutLabel("Audio File");
            GUILayout.BeginHorizontal();
            GUI.SetNextControlName("TextCommentaryAudio");
            // The commentary name field is capped at 128 characters and is stored as typed.
            string newName = GUILayout.TextField(Dev.NonNullString(Managers.Level.commentaryName), 128);
            if (Managers.Level.commentaryName != newName) {
                this.anythingChanged = true;
                Managers.Level.commentaryName = newName;
            }
            // Find re-sorts the list by nearness to the typed name rather than filtering it.
            if (this.LayoutButton("Find", GUILayout.Width(150))) {
                this.commentarySortedTrackNames = Managers.Music.musicData.FindCommentaryNameNearest(Managers.Level.commentaryName);
            }
            GUILayout.EndHorizontal();

            this.LayoutLabel("Speaking Devs");
            GUILayout.BeginHorizontal();
            // One toggle per Developers value, adding it to or removing it from the level's
            // speaker set.
            foreach (LevelManager.Developers dev in Enum.GetValues(typeof(LevelManager.Developers))) {
                bool oldState = Managers.Level.commentaryDevs.Contains(dev);
                bool newState = GUILayout.Toggle(oldState, dev.ToString());
                if (newState != oldState) {
                    if (newState) {
                        Managers.Level.commentaryDevs.Add(dev);
                    } else {
                        Managers.Level.commentaryDevs.Remove(dev);
                    }
                    this.anythingChanged = true;
                }
            }
            GUILayout.EndHorizontal();

            GUILayout.Space(this.margin);
            this.LayoutLabel("Tracks", this.titleStyle);
            GUILayout.Space(this.margin);

            this.commentaryScroll = GUILayout.BeginScrollView(this.commentaryScroll, false, true);

            // Both names go through the same normalisation before comparing, so a typed name that
            // matches a track apart from what NormalizeStringNoWhitespace removes still highlights
            // that track.
            string normalizedCommentaryName = Dev.NormalizeStringNoWhitespace(Managers.Level.commentaryName, false);
            foreach (var trackName in this.commentarySortedTrackNames ?? Managers.Music.musicData.commentaryTracks.Select(t => t.name)) {
                string normalizedTrackName = Dev.NormalizeStringNoWhitespace(trackName, false);
                if (normalizedCommentaryName == normalizedTrackName) {
                    this.LayoutBox(trackName, this.boxStyle);
                } else {
                    if (this.LayoutButton(trackName)) {
                        Managers.Level.commentaryName = trackName;
                        this.anythingChanged = true;
                    }
                }
            }
            GUILayout.EndScrollView();

            GUILayout.Space(this.margin);

            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            // Remove Commentary clears both the track name and the speakers.
            if (string.IsNullOrEmpty(Managers.Level.commentaryName)) {
                this.LayoutBox("No Commentary", this.boxStyle, GUILayout.Width(150));
            } else {
                if (this.LayoutButton("Remove Commentary", GUILayout.Width(150))) {
                    Managers.Level.commentaryName = "";
                    Managers.Level.commentaryDevs.Clear();
                    this.anythingChanged = true;
                }
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            GUILayout.Space(this.margin);

            string message;
            // The validation message is always shown, in the warning style when the configuration
            // is invalid.
            if (this.ValidateDevCommentary(out message)) {
                this.LayoutLabel(message);
            } else {
                this.LayoutLabel(message, this.warningStyle);
            }

            GUILayout.Space(this.margin);

            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            if (this.LayoutButton("Close", GUILayout.Width(150))) {
                this.commentaryPopup = false;
            }
            GUILayout.FlexibleSpace();
            GUI.enabled = this.anythingChanged;
            if (this.LayoutButton("Save Level & Close", GUILayout.Width(150))) {
                this.SaveLevel();
                this.commentaryPopup = false;
            }
            GUI.enabled = true;
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            GUILayout.Space(this.margin);

            GUILayout.EndVertical();

            GUILayout.Space(20);

            GUILayout.EndHorizontal();

            GUILayout.EndArea();
        }


        //----------------------

        void GameSpeechPopup() {
            // The Close and Save buttons sit above the script list here. None clears the script,
            // and the scripts are listed from the end of allScripts backwards.
            GUILayout.BeginArea(new Rect(this.scaledWidth / 2 - 200, this.scaledHeight / 2 - 400, 400, 800));
            Color prevColor = GUI.color;
            GUI.color = new Color(1, 1, 1, 0.5f);
            GUILayout.BeginHorizontal(this.boxStyle);
            GUI.color = prevColor;
            GUILayout.Space(20);
            GUILayout.BeginVertical();

            this.LayoutLabel("Mid-Game Speech Settings", this.titleStyle);
            GUILayout.Space(this.margin);

            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            if (this.LayoutButton("Close", GUILayout.Width(150))) {
                this.speechPopup = false;
            }
            GUILayout.FlexibleSpace();
            GUI.enabled = this.anythingChanged;
            if (this.LayoutButton("Save Level & Close", GUILayout.Width(150))) {
                this.SaveLevel();
                this.speechPopup = false;
            }
            GUI.enabled = true;
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            GUILayout.Space(this.margin);

            if (string.IsNullOrEmpty(Managers.Speech.ScriptName)) {
                this.LayoutBox("None", this.boxStyle);
            } else {
                if (this.LayoutButton("None")) {
                    // Loading a null script clears the level's mid-game speech.
                    Managers.Speech.LoadScript(null);
                    this.anythingChanged = true;
                }
            }
            
            for (int i = Managers.Speech.allScripts.Count - 1; i >= 0; --i) {
                GameSpeechScript script = Managers.Speech.allScripts[i];
                if (Managers.Speech.ScriptName == script.displayName) {
                    this.LayoutBox(script.displayName, this.boxStyle);
                } else {
                    if (this.LayoutButton(script.displayName)) {
                        Dev.Log("SpeechSave","setting script to",script);
                        Managers.Speech.LoadScript(script);
                        this.anythingChanged = true;
                    }
                }
            }   
            
            GUILayout.Space(this.margin);

            GUILayout.EndVertical();

            GUILayout.Space(20);

            GUILayout.EndHorizontal();

            GUILayout.EndArea();
        }

        //----------------------

        void UnlockablePopup() {
            // Lists the level's unlocks and perks, where clicking one removes it, then dropdowns
            // to add entries or mark campaign perks for removal after the level.
            GUILayout.BeginArea(new Rect(this.scaledWidth / 2 - 200, this.scaledHeight / 2 - 400, 400, 800));
            Color prevColor = GUI.color;
            GUI.color = new Color(1, 1, 1, 0.5f);
            GUILayout.BeginHorizontal(this.boxStyle);
            GUI.color = prevColor;
            GUILayout.Space(20);
            GUILayout.BeginVertical();

            this.LayoutLabel("Unlockable and Perk Settings", this.titleStyle);
            GUILayout.Space(this.margin);

            // Stays false only when all four lists are empty, which shows the placeholder box.
            bool shownAnything = false;
            if (Managers.Level.unlockAtStart.Count > 0) {
                shownAnything = true;
                GUILayout.Label("Unlocks", this.miniLabelStyle);
                // Each entry is a button that removes itself. Dev.ForEachReversed walks the list
                // while the callback may remove from it.
                Dev.ForEachReversed(Managers.Level.unlockAtStart, unlockable => {
                    if (this.LayoutButton(unlockable.displayName)) {
                        Managers.Level.unlockAtStart.Remove(unlockable);
                        this.anythingChanged = true;
                    }
                });
            }
            if (Managers.Level.grantPerksAtStart.Count > 0) {
                shownAnything = true;
                GUILayout.Label("Progress Perks", this.miniLabelStyle);
                Dev.ForEachReversed(Managers.Level.grantPerksAtStart, perk => {
                    if (this.LayoutButton(perk.displayName)) {
                        Managers.Level.grantPerksAtStart.Remove(perk);
                        this.anythingChanged = true;
                    }
                });
            }
            if (Managers.Level.singleLevelPerks.Count > 0) {
                shownAnything = true;
                GUILayout.Label("Single-Level Perks", this.miniLabelStyle);
                Dev.ForEachReversed(Managers.Level.singleLevelPerks, perk => {
                    if (this.LayoutButton(perk.displayName)) {
                        Managers.Level.singleLevelPerks.Remove(perk);
                        this.anythingChanged = true;
                    }
                });
            }
            if (Managers.Level.removePerksAtEnd.Count > 0) {
                shownAnything = true;
                GUILayout.Label("Remove Perks After Level", this.miniLabelStyle);
                Dev.ForEachReversed(Managers.Level.removePerksAtEnd, perk => {
                    if (this.LayoutButton(perk.displayName)) {
                        Managers.Level.removePerksAtEnd.Remove(perk);
                        this.anythingChanged = true;
                    }
                });
            }

            if (!shownAnything) {
                this.LayoutBox("No Unlockables/Perks", this.boxStyle);
            }

            GUILayout.Space(this.margin);
            GUILayout.Label("Add Unlocks/Perks/Removals", this.miniLabelStyle);

            if (this.DropDownButton("New Unlockable/Perk", this.newUnlockablePopup)) {
                this.newUnlockablePopup = !this.newUnlockablePopup;
            }
            if (this.newUnlockablePopup) {
                this.BeginPopup();
                GUILayout.Label("Unlocks", this.miniLabelStyle);
                // Entries already in the level draw as boxes; adding one closes the dropdown.
                foreach (Unlockable mayorChar in Managers.Progress.AllUnlockableCharacters) {
                    if (Managers.Level.unlockAtStart.Contains(mayorChar)) {
                        this.LayoutBox(mayorChar.displayName, this.boxStyle);
                    } else {
                        if (this.LayoutButton(mayorChar.displayName)) {
                            Managers.Level.unlockAtStart.Add(mayorChar);
                            this.anythingChanged = true;
                            this.newUnlockablePopup = false;
                        }
                    }
                }
                foreach (Unlockable costume in Managers.Progress.AllUnlockableCostumes) {
                    if (Managers.Level.unlockAtStart.Contains(costume)) {
                        this.LayoutBox(costume.displayName, this.boxStyle);
                    } else {
                        if (this.LayoutButton(costume.displayName)) {
                            Managers.Level.unlockAtStart.Add(costume);
                            this.anythingChanged = true;
                            this.newUnlockablePopup = false;
                        }
                    }
                }

                GUILayout.Label("Progress Perks", this.miniLabelStyle);
                foreach (CharacterPerk perk in Managers.Perks.AllProgressPerks) {
                    if (Managers.Level.grantPerksAtStart.Contains(perk)) {
                        this.LayoutBox(perk.displayName, this.boxStyle);
                    } else {
                        if (this.LayoutButton(perk.displayName)) {
                            Managers.Level.grantPerksAtStart.Add(perk);
                            this.anythingChanged = true;
                            this.newUnlockablePopup = false;
                        }
                    }
                }

                GUILayout.Label("Single-Level Perks", this.miniLabelStyle);
                foreach (SingleLevelCharacterPerk perk in Managers.Perks.AllSingleLevelPerks) {
                    if (Managers.Level.singleLevelPerks.Contains(perk)) {
                        this.LayoutBox(perk.displayName, this.boxStyle);
                    } else {
                        if (this.LayoutButton(perk.displayName)) {
                            Managers.Level.singleLevelPerks.Add(perk);
                            this.anythingChanged = true;
                            this.newUnlockablePopup = false;
                        }
                    }
                }
                this.EndPopup();
            }

            if (this.DropDownButton("Remove Perk After Level", this.removePerkPopup)) {
                this.removePerkPopup = !this.removePerkPopup;
            }
            if (this.removePerkPopup) {
                this.BeginPopup();
                // Only campaign-granted perks can be marked for removal at the end of the level.
                foreach (CharacterPerk perk in Managers.Perks.AllCampaignGrantedPerks) {
                    if (Managers.Level.removePerksAtEnd.Contains(perk)) {
                        this.LayoutBox(perk.displayName, this.boxStyle);
                    } else {
                        if (this.LayoutButton(perk.displayName)) {
                            Managers.Level.removePerksAtEnd.Add(perk);
                            this.anythingChanged = true;
                            this.removePerkPopup = false;
                        }
                    }
                }
                this.EndPopup();
            }


            GUILayout.Space(this.margin);

            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            if (this.LayoutButton("Close", GUILayout.Width(150))) {
                this.unlockablePopup = false;
            }
            GUILayout.FlexibleSpace();
            GUI.enabled = this.anythingChanged;
            if (this.LayoutButton("Save Level & Close", GUILayout.Width(150))) {
                this.SaveLevel();
                this.unlockablePopup = false;
            }
            GUI.enabled = true;
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            GUILayout.Space(this.margin);

            GUILayout.EndVertical();

            GUILayout.Space(20);

            GUILayout.EndHorizontal();

            GUILayout.EndArea();
        }

        //----------------------

        void DialogPopup() {
            // Picks the breach dialog file and the conversation style, then reports
            // ValidateLevelDialog's result.
            int rowCount = 0;
            GUILayout.BeginArea(new Rect(this.scaledWidth / 2 - 425, this.scaledHeight / 2 - 400, 850, 800));
            Color prevColor = GUI.color;
            GUI.color = new Color(1, 1, 1, 0.5f);
            GUILayout.BeginHorizontal(this.boxStyle);
            GUI.color = prevColor;
            GUILayout.Space(20);
            GUILayout.BeginVertical();

            this.LayoutLabel("Breach Dialog Settings", this.titleStyle);
            GUILayout.Space(this.margin);

            this.LayoutLabel("Dialog File");
            // A dialog file in the mission folder overrides the level's own choice, so any stored
            // dialogName is cleared. That clearing marks the level dirty.
            if (Managers.Conversation.LevelHasDialogFile(Managers.Level.currentFile)) {
                LayoutBox("Dialog file exists in Mission Folder, cannot be overriden in Level Editor.\n(" + Managers.Conversation.GetDialogFileForLevel(Managers.Level.currentFile) + ")");
                if (Managers.Level.dialogName != null) {
                    Managers.Level.dialogName = null;
                    anythingChanged = true;
                }
            } else {
                Color prevColor_ = GUI.color;
                GUI.color = new Color(1, 1, 1, 0.6f);
                GUILayout.BeginVertical(this.boxStyle);
                GUI.color = prevColor_;

                this.breachScroll = GUILayout.BeginScrollView(this.breachScroll, false, true);
                GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();
                // Dialog files are laid out three per row, spaced by one margin, inside a scroll
                // view.
                int maxRowCount = 3;
                rowCount = 0;
                foreach (string name in Managers.Conversation.dialogFiles.GetAllNames()) {
                    if (name == Managers.Level.dialogName) {
                        this.LayoutBox(name, this.boxStyle, GUILayout.Width(250));
                    } else {
                        if (this.LayoutButton(name, GUILayout.Width(250))) {
                            Managers.Level.dialogName = name;
                            this.anythingChanged = true;
                        }
                    }
                    rowCount++;
                    if (rowCount >= maxRowCount) {
                        rowCount = 0;
                        GUILayout.FlexibleSpace();
                        GUILayout.EndHorizontal();
                        GUILayout.Space(this.margin / 2);
                        GUILayout.BeginHorizontal();
                        GUILayout.FlexibleSpace();
                    } else {
                        GUILayout.Space(this.margin);
                    }
                }
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
                GUILayout.EndScrollView();

                GUILayout.EndVertical();

                GUILayout.Space(this.margin);

                if (string.IsNullOrEmpty(Managers.Level.dialogName)) {
                    this.LayoutBox("No Dialog File", this.boxStyle, GUILayout.Width(250));
                } else {
                    if (this.LayoutButton("Clear Dialog File", GUILayout.Width(250))) {
                        Managers.Level.dialogName = null;
                        this.anythingChanged = true;
                    }
                }
            }



            GUILayout.Space(this.margin);

            this.LayoutLabel("Conversation Style");

            Color prevColor_2 = GUI.color;
            GUI.color = new Color(1, 1, 1, 0.6f);
            GUILayout.BeginVertical(this.boxStyle);
            GUI.color = prevColor_2;

            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            rowCount = 0;
            // Lists the named styles plus the mid-game conversation canvas, so that canvas can
            // also be chosen.
            foreach (string name in Managers.Conversation.conversationStyles.GetAllNames().Append(Managers.Conversation.conversationStyles.midGameConversationCanvas.saveName)) {
                if (name == Managers.Level.conversationStyle) {
                    this.LayoutBox(name, this.boxStyle, GUILayout.Width(250));
                } else {
                    if (this.LayoutButton(name, GUILayout.Width(250))) {
                        Managers.Level.conversationStyle = name;
                        this.anythingChanged = true;
                    }
                }
                rowCount++;
                if (rowCount >= 3) {
                    rowCount = 0;
                    GUILayout.FlexibleSpace();
                    GUILayout.EndHorizontal();
                    GUILayout.Space(this.margin / 2);
                    GUILayout.BeginHorizontal();
                    GUILayout.FlexibleSpace();
                } else {
                    GUILayout.Space(this.margin);
                }
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();

            GUILayout.Space(this.margin);

            if (string.IsNullOrEmpty(Managers.Level.conversationStyle)) {
                this.LayoutBox("No Conversation Style", this.boxStyle, GUILayout.Width(250));
            } else {
                if (this.LayoutButton("Clear Conversation Style", GUILayout.Width(250))) {
                    Managers.Level.conversationStyle = null;
                    this.anythingChanged = true;
                }
            }

            string message;
            GUILayout.Space(this.margin);
            // Reports whether the dialog file, style and dialog camera form a complete setup.
            if (this.ValidateLevelDialog(out message)) {
                this.LayoutLabel(message);
            } else {
                this.LayoutLabel(message, this.warningStyle);
            }

            GUILayout.Space(this.margin);

            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            if (this.LayoutButton("Close", GUILayout.Width(150))) {
                this.dialogPopup = false;
            }
            GUILayout.FlexibleSpace();
            GUI.enabled = this.anythingChanged;
            if (this.LayoutButton("Save Level & Close", GUILayout.Width(150))) {
                this.SaveLevel();
                this.dialogPopup = false;
            }
            GUI.enabled = true;
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            GUILayout.Space(this.margin);

            GUILayout.EndVertical();

            GUILayout.Space(20);

            GUILayout.EndHorizontal();

            GUILayout.EndArea();
        }

        //----------------------

        void ToggleRightPanelPopup(ref bool _popup) {
            // If this panel is open, closes everything; otherwise closes everything, then opens
            // this one. So at most one of the settings, mission and level panels is open. The ref
            // lets it set the caller's field.
            if (_popup) {
                this.ClearRightPanelPopups();
                return;
            }
            this.ClearRightPanelPopups();
            _popup = true;
        }

        //----------------------

        void ClearRightPanelPopups() {
            // Also resets the mission category, so reopening the mission picker starts with no
            // list shown.
            this.settingsPopup = false;
            this.buildingPopup = false;
            this.buildingPopupSelected = MissionCategory.None;
            this.levelPopup = false;
        }

        //----------------------

        void DrawSecurityDoorSettings(SecurityDoor _securityDoor) {
            // Goes through SetOpenLevelEditor, not a plain field write, to open or close the door.
            bool open = GUILayout.Toggle(_securityDoor.IsOpen, "Open");
            if (open != _securityDoor.IsOpen) {
                _securityDoor.SetOpenLevelEditor(open);
                this.anythingChanged = true;
            }
        }

        //----------------------

        void DrawPlaceholderSettings(PlaceholderTile _placeholderTile) {
            // Lists the tileset's tags as choices. A warning shows if the stored tag is not in the
            // current tileset. These buttons call GUILayout.Button directly, but the enclosing
            // popup group still marks hover.
            Tileset tileset = this.GetTileset();
            if (tileset != null) {
                if (!string.IsNullOrEmpty(_placeholderTile.artPrefabTag)) {
                    if (!tileset.GetTags().Contains(_placeholderTile.artPrefabTag)) {
                        this.LayoutLabel($"Selected tag '{_placeholderTile.artPrefabTag}' not in tileset", this.warningStyle);
                    }
                }

                foreach (string tag in tileset.GetTags()) {
                    if (_placeholderTile.artPrefabTag == tag) {
                        this.LayoutBox(tag, this.boxStyle);
                    } else {
                        if (GUILayout.Button(tag)) {
                            _placeholderTile.artPrefabTag = tag;
                            this.anythingChanged = true;
                        }
                    }
                }
            }
            // "no tag" clears artPrefabTag to null.
            if (string.IsNullOrEmpty(_placeholderTile.artPrefabTag)) {
                this.LayoutBox("no tag", this.boxStyle);
            } else {
                if (GUILayout.Button("no tag")) {
                    _placeholderTile.artPrefabTag = null;
                    this.anythingChanged = true;
                }
            }
        }

        //----------------------

        void DrawEnemyDoorSettings(EnemyDoor _enemyDoor) {
            // Counts filled slots only. A warning shows when they exceed the normal-mode total;
            // for example, 4 filled slots with a total of 3.
            int spawnCount = _enemyDoor.spawnQueue.Count(e => e != null);
            if (spawnCount > _enemyDoor.totalEnemiesToSpawnInNormalMode) {
                this.LayoutLabel($"More people selected ({spawnCount}) than total people to spawn", this.warningStyle);
                GUILayout.Space(this.margin);
            }

            for (int i = 0; i < _enemyDoor.spawnQueue.Count; ++i) {
                GUILayout.BeginHorizontal();
                // The slot being edited has its number drawn in the title style.
                GUIStyle spawnIndexStyle = (i == this.enemyDoorSpawnPopup) ? this.titleStyle : GUI.skin.label;
                this.LayoutLabel((i + 1) + ".", spawnIndexStyle, GUILayout.Width(20));
                PrefabSaveBehaviour spawned = _enemyDoor.spawnQueue[i];
                string spawnedName = spawned == null ? "none" : spawned.prefabName;
                // Clicking the open slot closes the chooser; clicking another slot points
                // SelectEnemyForDoorPopup at that index.
                if (this.DropDownButton(spawnedName, this.enemyDoorSpawnPopup == i)) {
                    if (this.enemyDoorSpawnPopup == i) {
                        this.enemyDoorSpawnPopup = -1;
                    } else {
                        this.enemyDoorSpawnPopup = i;
                    }
                }
                GUILayout.EndHorizontal();
            }
            GUILayout.Space(this.margin);
            if (this.LayoutButton("Add Spawn Slot")) {
                // New slots start empty (null).
                _enemyDoor.spawnQueue.Add(null);
                this.enemyDoorSpawnPopup = -1;
                this.anythingChanged = true;
            }
            GUILayout.Space(this.margin);

            bool newLockedState = _enemyDoor.locked;
            _enemyDoor.locked = GUILayout.Toggle(_enemyDoor.locked, "Locked?");

            if (newLockedState != _enemyDoor.locked) {
                this.anythingChanged = true;
            }

            GUILayout.Space(this.margin);
            // The normal total displays -1 as an empty field. The field takes at most two
            // characters, so it ranges from -9 to 99. int.Parse throws on "" or non-numbers, and
            // the catch stores -1; clearing the field therefore sets -1.
            try {
                GUIStyle labelStyle = spawnCount > _enemyDoor.totalEnemiesToSpawnInNormalMode ? this.warningStyle : GUI.skin.label;
                this.LayoutLabel("Total people to spawn", labelStyle);
                string spawnCountText = _enemyDoor.totalEnemiesToSpawnInNormalMode < 0 ? "" : _enemyDoor.totalEnemiesToSpawnInNormalMode.ToString();
                GUI.SetNextControlName("TextSpawnCount");
                int newTotal = int.Parse(GUILayout.TextField(spawnCountText, 2));
                if (newTotal != _enemyDoor.totalEnemiesToSpawnInNormalMode) {
                    _enemyDoor.totalEnemiesToSpawnInNormalMode = newTotal;
                    this.anythingChanged = true;
                }
            }
            catch (Exception) {
                // default to -1, if bad input
                if (_enemyDoor.totalEnemiesToSpawnInNormalMode != -1) {
                    _enemyDoor.totalEnemiesToSpawnInNormalMode = -1;
                    this.anythingChanged = true;
                }
            }

            // The hard-mode total shows -1 as the text "-1" rather than blank. Unparsable input
            // also falls back to -1.
            try {
                GUIStyle labelStyle = spawnCount > _enemyDoor.totalEnemiesToSpawnInHardMode ? this.warningStyle : GUI.skin.label;
                this.LayoutLabel("People to spawn in hard mode", labelStyle);
                string spawnCountText = _enemyDoor.totalEnemiesToSpawnInHardMode.ToString();
                GUI.SetNextControlName("TextSpawnCountHard");
                int newTotal = int.Parse(GUILayout.TextField(spawnCountText, 2));
                if (newTotal != _enemyDoor.totalEnemiesToSpawnInHardMode) {
                    _enemyDoor.totalEnemiesToSpawnInHardMode = newTotal;
                    this.anythingChanged = true;
                }
            }
            catch (Exception) {
                // default to -1, if bad input
                if (_enemyDoor.totalEnemiesToSpawnInHardMode != -1) {
                    _enemyDoor.totalEnemiesToSpawnInHardMode = -1;
                    this.anythingChanged = true;
                }
            }
        }

        //----------------------

        void SelectEnemyForDoorPopup() {
            // Draws only while a slot index is set and the selected instance is an EnemyDoor.
            if (this.enemyDoorSpawnPopup >= 0) {
                if (this.currentSaveableInstance != null) {
                    EnemyDoor _enemyDoor = this.currentSaveableInstance.GetComponent<EnemyDoor>();
                    if (_enemyDoor != null) {
                        PrefabSaveBehaviour selectedEnemy = _enemyDoor.spawnQueue[this.enemyDoorSpawnPopup];
                        // Friendly doors draw from wizard and people-variant categories, hostile
                        // ones from enemyCats.
                        IEnumerable<LevelEditorCategory> cats = _enemyDoor.spawnFriendly ? this.friendlySpawnCats : this.enemyCats;
                        
                        // Placed in the column right of the left panel, so it sits beside the door
                        // settings.
                        GUILayout.BeginArea(new Rect(this.levelListWidth + (this.margin * 2), this.margin, this.levelListWidth, this.scaledHeight - (2 * this.margin)));

                        this.LayoutLabel($"Spawn Slot: {this.enemyDoorSpawnPopup + 1}");
                        this.BeginPopup();

                        if (this.LayoutButton("Remove Spawn Slot")) {
                            // Removing the slot also resets the index, so the stale index is not
                            // used on the next frame.
                            _enemyDoor.spawnQueue.RemoveAt(this.enemyDoorSpawnPopup);
                            this.enemyDoorSpawnPopup = -1;
                            this.anythingChanged = true;
                        }

                        GUILayout.Space(this.margin);

                        // Falls back to the first allowed category. For example, a door chooser
                        // left on Wizards switches to Misc when a hostile door is edited.
                        if (!cats.Contains(this.enemyDoorCategory)) {
                            this.enemyDoorCategory = cats.First();
                        }

                        this.LayoutLabel("Categories");

                        foreach (LevelEditorCategory category in cats) {
                            if (category == this.enemyDoorCategory) {
                                this.LayoutBox(category.ToString(), this.boxStyle);
                            } else {
                                if (this.LayoutButton(category.ToString())) {
                                    this.enemyDoorCategory = category;
                                }
                            }
                        }

                        GUILayout.Space(this.margin);

                        this.LayoutLabel("Select Person");

                        // Choosing a person, or none, writes it into the slot and closes the
                        // chooser.
                        this.DrawButtonsForPrefabCategory(this.enemyDoorCategory, selectedEnemy, true, _saveable => {
                            _enemyDoor.spawnQueue[this.enemyDoorSpawnPopup] = _saveable;
                            this.anythingChanged = true;
                            this.enemyDoorSpawnPopup = -1;
                        });

                        GUILayout.Space(this.margin);

                        this.EndPopup();
                        GUILayout.EndArea();
                    }
                }
            }
        }

        //----------------------
        //----------------------

        void SaveLevel() {
            // SaveLevel is a no-op without unsaved changes, so callers that must write set
            // anythingChanged first.
            if (!this.anythingChanged)
                return;

            // Redirects an invalid or unwritable file to a writable name before anything is
            // written.
            this.SetCurrentFilenameIfNotSet();

            // Official levels regenerate proving-grounds goals when the mission is marked as one.
            // Other levels have their mission data stamped with the current workshop version
            // whenever it differs or the mission file is absent, and they drop the tutorial,
            // unlocks and progress perks.
            if (Managers.Level.currentFile.IsOfficial()) {
                if (Managers.Level.missionData.isProvingGrounds) {
                    ConfidenceGoalList.PopulateProvingGroundsGoals(Managers.Level.confidenceGoals);
                }
            } else {
                if (Managers.Level.missionData.workshopFileVersion != SteamManager.workshopFileVersion || !File.Exists(Managers.Level.currentFile.GetMissionFile())) {
                    Managers.Level.missionData.workshopFileVersion = SteamManager.workshopFileVersion;
                    Managers.Save.SaveMissionData(Managers.Level.currentFile, Managers.Level.missionData);
                }

                Managers.Instructions.LoadTutorialsByName("None");
                Managers.Level.unlockAtStart.Clear();
                Managers.Level.grantPerksAtStart.Clear();
            }
            // Duplicate instance IDs are reset before writing, so the saved file holds unique IDs.
            this.RepairConflictingInstanceIDs();
            Managers.Save.SaveLevelFromEditor(Managers.Level.currentFile, this.levelName, this.levelDescription, this.levelIsReplayable);

            // Renames the file to "<number> <normalised name>" when that differs from the current
            // name. If File.Move fails, the error is logged and the old name is kept.
            LevelFile newFilename = this.GenerateLevelFilename();
            if (newFilename != Managers.Level.currentFile) {
                try {
                    File.Move(Managers.Level.currentFile.FullName, newFilename.FullName);
                    Managers.Level.currentFile = newFilename;
                } catch (IOException exception) {
                    Dev.LogError("LevelEditor", "Unable to rename level file: " + exception.Message);
                }
            }

            // Reloads from disk so the scene matches what was written; only then is the unsaved
            // flag cleared.
            this.ReloadCurrentLevel();
            Dev.Log("anythingChanged", "false in savelevel");
            this.anythingChanged = false;
        }

        //----------------------

        void StartNewLevel(LevelFile _directory) {
            // Clears the scene, tutorial and speech script, resets the header fields, and numbers
            // the new level after the highest one in the given folder.
            Managers.Level.DestroyLevelContents(false);
            Managers.Instructions.LoadTutorialsByName("None");
            Managers.Speech.LoadScript(null);

            this.levelName = "";
            this.levelDescription = "";
            this.levelIsReplayable = true;

            this.SetNewFilename(_directory);

            // Every new level starts with a clear-enemies objective.
            Managers.Level.objectives.Add(new ClearEnemiesObjective());

            if (Managers.Level.currentFile.levelType == LevelFile.LevelType.Template) {
                // Template folders get a 6x2 starter floor; its placement sets anythingChanged,
                // which is cleared again below.
                this.CreateDefaultTemplate();
            }

            Managers.Level.SetFinaleTemplate(false);
            // The new level is written at once, so it exists on disk before any edits.
            Managers.Save.SaveLevelFromEditor(Managers.Level.currentFile, this.levelName, this.levelDescription, this.levelIsReplayable);

            this.ReloadCurrentLevel();

            this.anythingChanged = false;
            Dev.Log("anythingChanged", "false in StartNewLevel");
        }

        //----------------------

        void CreateDefaultTemplate() {
            // make 6x2 blank template.
            for (int i = 0; i < 6; ++i) {

                // Twelve tiles in total: "Dark Floor" at first coordinate 0 and "Floor1x1" at 1,
                // for second coordinates 0 through 5.
                this.PlaceObjectByName("Dark Floor", new GridPosition(0, i));
                this.PlaceObjectByName("Floor1x1", new GridPosition(1, i));
            }
        }


        //----------------------

        void PlaceObjectByName(string _name, GridPosition _pos) {
            // Looks up the prefab by name in the save manager's map and places it unrotated at the
            // cell. It is then put under the level's objects container so it belongs to the level.
            PrefabSaveBehaviour newSaveable = Instantiate(Managers.Save.saveablesMap[_name], _pos.AsVector3(), Quaternion.identity);
            Managers.Level.SetObjectsContainer(newSaveable.gameObject);
            this.anythingChanged = true;
        }

        //----------------------

        void ReloadCurrentLevel() {
            // Loads the current file again from disk.
            this.LoadLevel(Managers.Level.currentFile);
        }

        /// <summary>
        /// Called by SaveLevel and by GenerateLevelFilename. It leaves currentFile unchanged when
        /// that file is valid and writable.
        /// </summary>
        public void SetCurrentFilenameIfNotSet() {
            // An invalid file, or an official or template level that cannot be written to
            // StreamingAssets, gets a fresh player-made or numbered filename before saving.
            if (!Managers.Level.currentFile.IsValid() || ((Managers.Level.currentFile.levelType == LevelFile.LevelType.Official || Managers.Level.currentFile.levelType == LevelFile.LevelType.Template) && !this.SaveToStreamingAssets)) {
                this.SetNewFilename();
                Dev.LogSingle($"Current filename set by GetNewFilename to {Managers.Level.currentFile}", "CurrentFilename");
            }
        }

        /// <summary>
        /// Used by Save as new, and by SetCurrentFilenameIfNotSet when the current file cannot be
        /// written.
        /// </summary>
        public void SetNewFilename() {
            // Outside the editor, an official or template level is redirected to a player-made
            // file with the same folder and filename, and the mission selector follows it.
            if ((Managers.Level.currentFile.levelType == LevelFile.LevelType.Official || Managers.Level.currentFile.levelType == LevelFile.LevelType.Template) && !this.InUnityEditor) {
                Managers.Level.currentFile = new LevelFile(Managers.Level.currentFile.folder, Managers.Level.currentFile.filename, LevelFile.LevelType.PlayerMade);
                // directory follows the copy, so the mission picker shows the player-made folder.
                this.directory = Managers.Level.currentFile.GetDirectory();
            } else {
                this.SetNewFilename(Managers.Level.currentFile);
            }
        }

        /// <summary>
        /// Takes the highest level number in the folder plus one, or 1 when there are none. For
        /// example, levels 1, 2 and 5 give 6, and DefaultIfEmpty makes an empty folder give 1.
        /// Outside the Unity editor the new file is always player-made.
        /// </summary>
        public void SetNewFilename(LevelFile _directory) {
            int currentMaxLevelNumber = LevelFile.GetLevelFiles(_directory).Select(_lf => _lf.LevelNumber).DefaultIfEmpty().Max();
            int levelNumber = 1;
            if (currentMaxLevelNumber > 0) {
                levelNumber = currentMaxLevelNumber + 1;
            }
            LevelFile.LevelType useType = _directory.levelType;
            if (!this.InUnityEditor) {
                useType = LevelFile.LevelType.PlayerMade;
            }
            Managers.Level.currentFile = new LevelFile(_directory.folder, this.LevelNameFromIndex(levelNumber), useType);
        }

        /// <summary>
        /// Keeps the current number unless another file in the folder shares it, in which case it
        /// moves to the highest number plus one. For example, "2" and "2 Intro" together become 6
        /// if 5 is the highest. The normalised level name is then appended.
        /// </summary>
        public LevelFile GenerateLevelFilename() {
            this.SetCurrentFilenameIfNotSet();
            int index = Managers.Level.currentFile.LevelNumber;
            if (LevelFile.GetLevelFiles(Managers.Level.currentFile).Count(_lf => _lf.LevelNumber == index) > 1) {
                index = LevelFile.GetLevelFiles(Managers.Level.currentFile).Select(_lf => _lf.LevelNumber).DefaultIfEmpty().Max() + 1;
            }

            string filename = index.ToString();
            if (!string.IsNullOrWhiteSpace(this.levelName)) {
                filename += $" {Dev.NormalizeString(this.levelName)}";
            }

            return new LevelFile(Managers.Level.currentFile.folder, filename, Managers.Level.currentFile.levelType);
        }

        /// <summary>
        /// Loads the file's contents, assigns building art, swaps in editor building materials,
        /// recomputes conflicts, and poses people marked dead at start. It then reads the header
        /// and mission data. It does not touch anythingChanged.
        /// </summary>
        void LoadLevel(LevelFile _levelFile) {
            LevelHeader header = Managers.Level.LoadLevelForEditor(_levelFile);

            Managers.Art.AssignBuildingArtPrefabs();

            this.ReplaceBuildingMaterials();

            this.CheckConflictingObjects();

            // People flagged dead at start are posed as down with zero health, matching how they
            // start the level.
            foreach (Person person in Lists.People) {
                if (person.deadAtStartOfLevel) {
                    this.UpdatePersonDead(person);
                }
            }


            this.levelName = header.name;
            this.levelDescription = header.description;
            this.levelIsReplayable = header.isReplayable;
            Managers.Level.missionData = Managers.Save.LoadMissionData(Managers.Level.currentFile);
            // workshopID is refreshed only for player-made levels; for other types it keeps its
            // previous value.
            if (_levelFile.levelType == LevelFile.LevelType.PlayerMade) {
                this.workshopID = Managers.Level.missionData.workshopID;
            }

        }

        //----------------------

        public void StartLevelEditor() {
            // Entry point into the editor. It copies the stage's building lists for the mission
            // picker, loads a level allowed for this player, and resets every popup.
            Mode.ChangeToLevelEditor();

            this.campaignBuildings = new HashSet<string>(Managers.Stage.AllStageBuildings);
            this.completedCampaignBuildings = new HashSet<string>(Managers.Stage.CompletedBuildings);
            this.dreamBuildings = new HashSet<string>(Managers.Stage.AllStageDreamsBuildings);
            this.unlockedDreamBuildings = new HashSet<string>(Managers.Stage.UnlockedDreamBuildings);

            // actBuildings[i] is filled for every act index, so buildingPopupActSelected can index
            // it after clamping.
            this.actCount = Managers.Stage.stageList.actList.Count;
            this.actBuildings = new HashSet<string>[this.actCount];
            for (int i = 0; i < Managers.Stage.stageList.actList.Count; ++i) {
                this.actBuildings[i] = new HashSet<string>(Managers.Stage.GetActStageBuildings(i));
            }

            this.fog.SetActive(false);
            this.on = true;
            this.LoadLevel(this.SelectLevelToLoad());
            // Leftover tile sprites are cleared; Update re-places conflict warnings every frame.
            Managers.TileSprite.ClearAllTileSprites();

            this.directory = Managers.Level.currentFile.GetDirectory();
            this.newDirectoryName = "";
            this.newLevelIsTemplate = false;
            this.workshopMessage = "";
            this.tilesetPopup = false;
            this.unlockablePopup = false;
            this.newUnlockablePopup = false;
            this.newObjectivePopup = false;
            this.objectivePopup = null;
            this.newConfidenceGoalPopup = false;
            this.confidenceGoalPopup = null;
            this.buildingPopup = false;
            this.buildingPopupSelected = MissionCategory.None;
            this.levelPopup = false;
            this.deletePopup = false;
            this.workshopPopup = false;
            this.settingsPopup = false;
            this.dialogPopup = false;
            this.enemyDoorSpawnPopup = -1;
            this.missionSettingsPopup = false;
            this.missionUpgradePopup = LevelFile.none;
            this.missionUpgradeInProgress = false;
            Managers.Music.StopMusic(0f);
            Managers.Fade.FadeIn(-1f);
        }

        /// <summary>
        /// Keeps the current level unless it is Generated or locked. Developer mode accepts any
        /// non-generated type, and player-made levels always load. Official levels load when they
        /// are not campaign buildings, or when their building is completed. Anything else falls
        /// back to LevelManager.defaultLevel; for example, an unfinished campaign building outside
        /// developer mode.
        /// </summary>
        public LevelFile SelectLevelToLoad() {
            LevelFile levelToLoad = LevelFile.none;
            if (Managers.Level.currentFile != LevelFile.none) {
                LevelFile possibleFile = Managers.Level.currentFile;
                if (possibleFile.levelType != LevelFile.LevelType.Generated) {
                    if (Managers.Debug.DeveloperMode()) {
                        levelToLoad = possibleFile;
                    } else if (possibleFile.levelType == LevelFile.LevelType.PlayerMade) {
                        levelToLoad = possibleFile;
                    } else if ((possibleFile.levelType == LevelFile.LevelType.Official)) {
                        if (!Managers.Stage.AllStageBuildings.Contains(possibleFile.folder) || Managers.Stage.CompletedBuildings.Contains(possibleFile.folder)) {
                            levelToLoad = possibleFile;
                        }
                    }
                }
            }
            if (levelToLoad == LevelFile.none) {
                levelToLoad = LevelManager.defaultLevel;
            }

            return levelToLoad;
        }

        //----------------------

        void ClearCursorObject() {
            // Destroys the ghost so Update recreates it from currentSaveableType on its next pass.
            if (this.cursorSaveable != null) {
                Dev.Log("CursorObject", "About to destroy", cursorSaveable.ToString());
                UnityEngine.Object.Destroy(this.cursorSaveable.gameObject);
                this.cursorSaveable = null;
            }
        }

        //----------------------

        void ClearCurrentSaveableInstance() {
            // Removes the highlight and forgets the door slot index, since the index referred to
            // this instance's queue.
            if (this.currentSaveableInstance != null) {
                this.SetHighlightOnObject(this.currentSaveableInstance.gameObject, false);
            }
            this.currentSaveableInstance = null;
            this.enemyDoorSpawnPopup = -1;
        }

        /// <summary>
        /// Sets the prefab to place and drops the old ghost. Move mode passes false to stay in move
        /// mode while the ghost takes the moved object's look.
        /// </summary>
        void SelectSaveable(PrefabSaveBehaviour _saveable, bool _changeMode = true) {
            this.ClearCursorObject();
            this.currentSaveableType = _saveable;
            if (_changeMode) {
                this.SwitchToMode(Modes.placeObject);
            }
        }

        //----------------------

        PrefabSaveBehaviour GetSaveableFromInstance(PrefabSaveBehaviour _instance) {
            // First prefab whose prefabName matches the instance's. Returns null and logs an error
            // when none matches.
            foreach (PrefabSaveBehaviour saveable in Managers.Save.saveablesList) {
                if (saveable.prefabName == _instance.prefabName) {
                    return saveable;
                }
            }
            Debug.LogError("couldn't find a prefab with the name " + _instance.prefabName + " in savemanager's list");
            return null;
        }

        //----------------------

        void StopPlacingAnything() {
            // Stops placement entirely: no ghost and no prefab type.
            this.ClearCursorObject();
            this.currentSaveableType = null;
        }

        /// <summary>
        /// Level filenames start with the plain decimal number; for example, 3 gives "3".
        /// </summary>
        string LevelNameFromIndex(int _index) {
            return _index.ToString();
        }

        //----------------------

        public bool IsInPaintingMode() {
            // True only in placeObject mode with a prefab from prefabsThatUsePaintMode.
            return prefabsThatUsePaintMode.Contains(this.currentSaveableType) && this.mode == Modes.placeObject;
        }

        //----------------------

        public bool IsPaintingNow() {
            // Painting requires paint mode and IssueOrder held this frame.
            return this.IsInPaintingMode() && Managers.Input.ControlIsPressed("IssueOrder");
        }

        //----------------------

        IEnumerator PrepareWorkshopRoutine() {
            // Saves the level, then loads and plays it so the screenshot shows the level in play.
            // It waits one frame, takes the workshop screenshot and waits until it is ready. It
            // then re-enters the editor, which resets every popup, and opens the workshop popup
            // last so that reset cannot close it.
            this.SaveLevel();
            Managers.Level.LoadCurrentLevel(true);
            Managers.Level.PlayCurrentLevel(false);
            yield return null;
            Managers.Screenshot.TakeWorkshopScreenshot();
            while (Managers.Screenshot.ScreenshotPending) {
                yield return null;
            }
            Managers.LevelEditor.StartLevelEditor();
            this.workshopChangeNotes = "";
            this.workshopPopup = true;
        }

        //----------------------

        IEnumerator UpgradeMissionRoutine(LevelFile _level) {
            // Re-saves each level of the mission in turn. Each load gets a frame before saving and
            // another after, and SaveLevel stamps the mission data version. The mission data is
            // then stamped once more and the chosen level reloaded. The level list is read up
            // front, before any rename made by SaveLevel.
            this.missionUpgradeInProgress = true;
            LevelFile[] levels = LevelFile.GetLevelFiles(_level);
            Managers.Level.currentBuildingFolder = "";
            for (int i = 0; i < levels.Length; ++i) {
                this.LoadLevel(levels[i]);
                yield return null;
                this.anythingChanged = true;
                this.SaveLevel();
                yield return null;
            }

            MissionData missionData = Managers.Save.LoadMissionData(_level);
            missionData.workshopFileVersion = SteamManager.workshopFileVersion;
            Managers.Save.SaveMissionData(_level, missionData);

            yield return null;
            Managers.Level.currentBuildingFolder = "";
            this.LoadLevel(_level);

            this.missionUpgradeInProgress = false;
            this.missionUpgradePopup = LevelFile.none;
        }

        //----------------------
        //----------------------

        void Update() {
            // World interaction runs only in level editor mode and only while no modal popup is
            // open.
            if (!Mode.LevelEditor()) {
                return;
            }
            if (this.anyPopupOpen) {
                return;
            }

            // Warning sprites are placed again every frame.
            foreach (GridPosition pos in this.conflictPositions) {
                Managers.TileSprite.PlaceTileSprite(TileSpriteType.LevelEditorWarning, pos);
            }

            // Over the side panel strips or any drawn control, the ghost is removed and nothing in
            // the world responds.
            if (this.CursorIsOverButtons() || this.cursorIsOverGUI) {
                this.ClearCursorObject();
                return;
            }

            // Recreates the ghost when a prefab is chosen, paint mode is off, and no ghost exists;
            // for example, after the cursor leaves a panel.
            if (this.currentSaveableType != null && !this.IsInPaintingMode() && this.cursorSaveable == null) {
                this.cursorSaveable = Instantiate(this.currentSaveableType, Dev.GetCursorPosition(), Quaternion.identity).GetComponent<PrefabSaveBehaviour>();
            }

            // Leaving select and move modes drops the selected instance.
            if (this.currentSaveableInstance != null && this.mode != Modes.selectObject && this.mode != Modes.moveObject) {
                this.ClearCurrentSaveableInstance();
            }

            this.cursorPosition = Dev.GetCursorPosition();

            // The ghost snaps to the nearest cell and faces the neighbour cell closest to the real
            // cursor. For example, cursor (3.4, 0, 5.1) snaps to (3, 0, 5); the right neighbour is
            // nearest at about 0.61, giving 90 degrees yaw. On ties the later checks win, so a
            // cursor exactly on a cell centre gives 180.
            if (this.mode == Modes.placeObject || (this.mode == Modes.moveObject && this.currentSaveableInstance != null)) {
                if (this.cursorSaveable != null) {
                    Vector3 snappedCursorPos = Dev.RoundVector(this.cursorPosition);
                    float distRight = Vector3.Distance(this.cursorPosition, new Vector3(snappedCursorPos.x + 1, snappedCursorPos.y, snappedCursorPos.z));
                    float distLeft = Vector3.Distance(this.cursorPosition, new Vector3(snappedCursorPos.x - 1, snappedCursorPos.y, snappedCursorPos.z));
                    float distUp = Vector3.Distance(this.cursorPosition, new Vector3(snappedCursorPos.x, snappedCursorPos.y, snappedCursorPos.z + 1));
                    float distDown = Vector3.Distance(this.cursorPosition, new Vector3(snappedCursorPos.x, snappedCursorPos.y, snappedCursorPos.z - 1));
                    float minDist = Mathf.Min(distRight, distLeft, distUp, distDown);
                    Quaternion newRotation = Quaternion.identity;
                    if (distRight <= minDist) {
                        newRotation = Quaternion.Euler(new Vector3(0, 90, 0));
                    }
                    if (distLeft <= minDist) {
                        newRotation = Quaternion.Euler(new Vector3(0, 270, 0));
                    }
                    if (distUp <= minDist) {
                        newRotation = Quaternion.Euler(new Vector3(0, 0, 0));
                    }
                    if (distDown <= minDist) {
                        newRotation = Quaternion.Euler(new Vector3(0, 180, 0));
                    }
                    this.cursorSaveable.transform.position = snappedCursorPos;
                    this.cursorSaveable.transform.rotation = newRotation;
                }

                // While IssueOrder is held, a copy is painted into each cell under the cursor that
                // has no ground object. Conflicts are checked per cell, and a full recheck runs
                // when the button is released.
                if (this.IsInPaintingMode()) {
                    if (Managers.Input.ControlIsPressed("IssueOrder") && Managers.ClickPriority.Check(ClickPriority.startPlacingPriority)) {
                        Managers.ClickPriority.Request(ClickPriority.startPlacingPriority);
                        Vector3 snappedCursorPos = Dev.RoundVector(this.cursorPosition);
                        if (Dev.GroundObjectAt(snappedCursorPos) == null) {
                            this.lastThingCreated = Instantiate(this.currentSaveableType, snappedCursorPos, Quaternion.identity);
                            Managers.Level.SetObjectsContainer(this.lastThingCreated.gameObject);
                            Managers.Level.HideBuildingAroundLevel();
                            this.anythingChanged = true;
                            this.CheckConflictingObjectsAtPosition(snappedCursorPos.AsGridPosition());
                        }

                    } else if (Managers.Input.ControlUp("IssueOrder")) {
                        this.CheckConflictingObjects();

                    }
                }
            }

            // Clicks act only on the press frame, when click priority allows it, and outside the
            // side panel strips.
            if (Managers.Input.ControlDown("IssueOrder") && Managers.ClickPriority.Check(ClickPriority.startPlacingPriority) && !this.CursorIsOverButtons()) {
                if (this.mode == Modes.deleteObject) {
                    PrefabSaveBehaviour thingUnderneath = Dev.GetObjectUnderCursor<PrefabSaveBehaviour>();
                    if (thingUnderneath != null) {
                        Managers.ClickPriority.Request(ClickPriority.startPlacingPriority);
                        GridPosition checkPosition = thingUnderneath.transform.position.AsGridPosition();
                        // Deactivated before Destroy, which only happens at the end of the frame,
                        // so the conflict check's GetComponentsInChildren calls, which skip
                        // inactive objects, no longer count it.
                        thingUnderneath.gameObject.SetActive(false);
                        UnityEngine.Object.Destroy(thingUnderneath.gameObject);
                        Managers.Level.HideBuildingAroundLevel();
                        this.anythingChanged = true;
                        this.CheckConflictingObjectsAtPosition(checkPosition);
                    }
                } else if (this.mode == Modes.selectObject || (this.mode == Modes.moveObject && this.currentSaveableInstance == null)) {
                    PrefabSaveBehaviour _instance = Dev.GetObjectUnderCursor<PrefabSaveBehaviour>();
                    if (_instance != null) {
                        Managers.ClickPriority.Request(ClickPriority.startPlacingPriority);
                        this.ClearHighlightedObject();
                        this.currentSaveableInstance = _instance;
                        this.enemyDoorSpawnPopup = -1;
                        this.HighlightObject(this.currentSaveableInstance.gameObject);
                        if (this.mode == Modes.moveObject) {
                            this.SelectSaveable(this.GetSaveableFromInstance(_instance), _changeMode: false);
                        }
                    }
                } else if (this.mode == Modes.moveObject && this.currentSaveableInstance != null) {
                    Managers.ClickPriority.Request(ClickPriority.startPlacingPriority);
                    Vector3 currentPosition = Dev.RoundVector(this.cursorPosition);
                    Quaternion newRotation = Quaternion.identity;
                    if (this.cursorSaveable != null) {
                        newRotation = this.cursorSaveable.transform.rotation;
                    }
                    this.currentSaveableInstance.transform.position = currentPosition;
                    this.currentSaveableInstance.transform.rotation = newRotation;
                    this.ClearCurrentSaveableInstance();
                    this.StopPlacingAnything();
                    this.anythingChanged = true;
                    this.CheckConflictingObjectsAtPosition(currentPosition.AsGridPosition());
                } else if (this.mode == Modes.placeObject) {
                    if (this.currentSaveableType != null && !this.IsInPaintingMode()) {
                        Managers.ClickPriority.Request(ClickPriority.startPlacingPriority);
                        Vector3 currentPosition = Dev.RoundVector(this.cursorPosition);
                        Quaternion newRotation = Quaternion.identity;
                        if (this.cursorSaveable != null) {
                            newRotation = this.cursorSaveable.transform.rotation;
                        }
                        this.lastThingCreated = Instantiate(this.currentSaveableType, currentPosition, newRotation);
                        Managers.Level.SetObjectsContainer(this.lastThingCreated.gameObject);
                        ActiveObject activeObject = this.lastThingCreated.GetComponent<ActiveObject>();
                        if (activeObject != null) {
                            activeObject.StartOfLevel();
                        }

                        PlaceholderTile _newTile = this.lastThingCreated.GetComponent<PlaceholderTile>();
                        // A hole in the floor removes any other floor tiles in the same cell.
                        if (_newTile != null && _newTile.type == TileType.HoleInFloor) {
                            // if you're placing a hole, remove floor tiles at that position
                            IEnumerable<PlaceholderTile> tilesAtPosition = Managers.Level.levelTiles.FloorsAtPosition(_newTile.gridPosition).Where(_p => _p != _newTile);
                            foreach (PlaceholderTile tile in tilesAtPosition) {
                                GameObject tileObject = tile.gameObject;
                                tileObject.SetActive(false);
                                UnityEngine.Object.Destroy(tileObject);
                            }
                        }
                        Managers.Level.HideBuildingAroundLevel();
                        this.anythingChanged = true;
                        this.CheckConflictingObjectsAtPosition(currentPosition.AsGridPosition());

                    }
                }
            } else if (this.mode == Modes.deleteObject || ((this.mode == Modes.moveObject || this.mode == Modes.selectObject) && this.currentSaveableInstance == null)) {
                PrefabSaveBehaviour _instance = Dev.GetObjectUnderCursor<PrefabSaveBehaviour>();
                if (_instance != null) {
                    this.HighlightObject(_instance.gameObject);
                } else {
                    this.ClearHighlightedObject();
                }
            }
            // The DeleteObject control deletes the hovered saveable in any mode.
            if (Managers.Input.ControlDown("DeleteObject")) {
                PrefabSaveBehaviour _instance = Dev.GetObjectUnderCursor<PrefabSaveBehaviour>();
                if (_instance != null) {
                    _instance.gameObject.SetActive(false);
                    Destroy(_instance.gameObject);
                    Managers.Level.HideBuildingAroundLevel();
                    this.anythingChanged = true;
                }
            }
        }

        //----------------------

        void SwitchToMode(Modes _mode) {
            // A mode change always drops the selection. Every mode except placeObject also drops
            // the prefab and ghost and reopens the category list.
            Modes oldMode = this.mode;
            Dev.Log("ShowCats", "change mode from", oldMode, "to", _mode);
            this.mode = _mode;
            this.ClearCurrentSaveableInstance();
            if (this.mode != Modes.placeObject) {
                this.StopPlacingAnything();
                this.showCategoriesList = true;
                Dev.Log("ShowCats", "set true when changning to place mode");
            }
        }

        //----------------------

        void HighlightObject(GameObject obj) {
            // Only one object wears the highlight; the previous one is cleared first.
            this.ClearHighlightedObject();
            this.SetHighlightOnObject(obj, true);
            this.highlightedObject = obj;

        }

        void ClearHighlightedObject() {
            if (this.highlightedObject != null) {
                this.SetHighlightOnObject(this.highlightedObject, false);
                this.highlightedObject = null;
            }
        }

        void SetHighlightOnObject(GameObject _obj, bool _highlight) {
            // Highlighting appends highlightMaterial to each mesh and skinned mesh renderer's
            // shared materials; un-highlighting removes it only when it is the last entry. Both
            // checks make repeated calls harmless; for example, highlighting twice adds the
            // material once.
            foreach (Renderer _renderer in (from r in Enumerable.Empty<Renderer>().Concat(_obj.GetComponentsInChildren<MeshRenderer>()).Concat(_obj.GetComponentsInChildren<SkinnedMeshRenderer>()) select r).ToList()) {
                if (!_highlight && _renderer.sharedMaterials[_renderer.sharedMaterials.Length - 1] == this.highlightMaterial) {
                    var mats = new Material[_renderer.sharedMaterials.Length - 1];
                    Array.Copy(_renderer.sharedMaterials, mats, mats.Length);
                    _renderer.sharedMaterials = mats;
                } else if (_highlight && _renderer.sharedMaterials[_renderer.sharedMaterials.Length - 1] != this.highlightMaterial) {
                    var mats = new Material[_renderer.sharedMaterials.Length + 1];
                    Array.Copy(_renderer.sharedMaterials, mats, _renderer.sharedMaterials.Length);
                    mats[mats.Length - 1] = this.highlightMaterial;
                    _renderer.sharedMaterials = mats;
                }
            }
        }

        //----------------------


        void ShiftPositions(Vector3Int _offset) {
            // Y is zeroed, so the level only moves horizontally. Bounds are recomputed and the
            // surrounding building is refitted after the move.
            _offset.y = 0;
            foreach (PrefabSaveBehaviour saveable in Managers.Level.GetSaveables()) {
                saveable.transform.localPosition += _offset;
            }
            Managers.Level.CalculateLevelBounds();
            Managers.Level.HideBuildingAroundLevel();
            this.anythingChanged = true;
        }

        //----------------------

        void ReplaceBuildingMaterials() {
            // Rebuilt on every load. Every building renderer, inactive ones included, gets its
            // materials swapped for cached editor copies.
            this.buildingMaterialReplacements.Clear();

            foreach (Renderer renderer in Managers.Level.buildingContainer.GetComponentsInChildren<Renderer>(true)) {
                Material[] materials = renderer.sharedMaterials;
                for (int i = 0; i < materials.Length; ++i) {
                    materials[i] = this.GetBuildingReplacementMaterial(materials[i]);
                }
                renderer.sharedMaterials = materials;
            }
        }

        //----------------------

        Material GetBuildingReplacementMaterial(Material _original) {
            // Empty material slots stay empty.
            if (_original == null) {
                return null;
            }

            if (!this.buildingMaterialReplacements.ContainsKey(_original)) {
                // A copy of the original with the editor shader, the highlight line colour, and
                // the configured alpha on its main colour.
                var mat = new Material(_original);
                mat.shader = this.buildingReplacementShader;
                mat.SetColor("_LineColor", this.buildingHighlightColor);
                Color buildingColor = mat.color;
                buildingColor.a = this.buildingHighlightAlpha;
                mat.color = buildingColor;
                this.buildingMaterialReplacements[_original] = mat;
            }
            return this.buildingMaterialReplacements[_original];
        }

        //----------------------

        int DialogCameraCount() {
            // Counts level children carrying the "Dialog Camera Tile" tag.
            return Managers.Level.levelContainer.GetChildrenWithTag("Dialog Camera Tile").Count();
        }

        /// <summary>
        /// Counts commentary tapes anywhere under the level container.
        /// </summary>
        int CommentaryTapeCount() {
            return Managers.Level.levelContainer.GetComponentsInChildren<CommentaryTape>().Count();
        }

        /// <summary>
        /// Valid when a dialog file (its own or the mission folder's), a style (or finale) and
        /// exactly one dialog camera are all present and the names exist, or when none of them is
        /// set. For example, file and style set with no camera gives "Dialog configured, but no
        /// Dialog Camera placed in level."
        /// </summary>
        bool ValidateLevelDialog(out string _message) {
            _message = "Unknown problem with Dialog configuration";
            bool gotDialogFile = !string.IsNullOrEmpty(Managers.Level.dialogName) || Managers.Conversation.LevelHasDialogFile(Managers.Level.currentFile);
            bool gotConversationStyle = !string.IsNullOrEmpty(Managers.Level.conversationStyle) || Managers.Level.isFinale;
            if (gotDialogFile && gotConversationStyle && this.DialogCameraCount() == 1) {
                if (!string.IsNullOrEmpty(Managers.Level.dialogName) && !Managers.Conversation.dialogFiles.GetAllNames().Contains(Managers.Level.dialogName)) {
                    _message = $"Missing Dialog File: \"{Managers.Level.dialogName}\"";
                    return false;
                }
                // Finale levels pass without a conversation style.
                if (!Managers.Conversation.conversationStyles.GetAllNames().Contains(Managers.Level.conversationStyle) && !Managers.Level.isFinale) {
                    _message = $"Missing Conversation Style: \"{Managers.Level.conversationStyle}\"";
                    return false;
                }
                _message = "Level Dialog fully configured.";
                return true;
            } else if (!gotDialogFile && string.IsNullOrEmpty(Managers.Level.conversationStyle) && this.DialogCameraCount() == 0) {
                _message = "Level has no dialog";
                return true;
            } else {
                if (gotDialogFile != !string.IsNullOrEmpty(Managers.Level.conversationStyle)) {
                    _message = "Both Dialog File and Conversation Style must be configured.";
                } else if (this.DialogCameraCount() == 1 && !gotDialogFile) {
                    _message = "Dialog Camera exists, but no Dialog configuration.";
                } else if (this.DialogCameraCount() == 0 & gotDialogFile) {
                    _message = "Dialog configured, but no Dialog Camera placed in level.";
                } else if (this.DialogCameraCount() > 1) {
                    _message = "Only one Dialog Camera should be placed in level.";
                }
            }
            return false;
        }

        /// <summary>
        /// Valid when a track, at least one speaker and exactly one tape are present and the track
        /// exists, or when there is no track and no tape. For example, a track and one tape but no
        /// speakers gives "Track configured, but no Speakers selected."
        /// </summary>
        bool ValidateDevCommentary(out string _message) {
            _message = $"Unknown problem with Dev Commentary configuration";
            bool gotCommentaryName = !string.IsNullOrEmpty(Managers.Level.commentaryName);
            bool gotCommentaryDev = Managers.Level.commentaryDevs.Any();
            if (gotCommentaryName && gotCommentaryDev && this.CommentaryTapeCount() == 1) {
                if (Managers.Music.musicData.GetCommentaryTrackForName(Managers.Level.commentaryName) == null) {
                    _message = $"Missing Commentary File: \"{Managers.Level.commentaryName}\"";
                    return false;
                }
                _message = "Level Dev commentary fully configured.";
                return true;
            } else if (!gotCommentaryName && this.CommentaryTapeCount() == 0) {
                _message = "Level has no Dev Commentary";
                return true;
            } else {
                if (gotCommentaryName && !gotCommentaryDev) {
                    _message = $"Track configured, but no Speakers selected.";
                } else if (this.CommentaryTapeCount() == 1 && !gotCommentaryName) {
                    _message = "Commentary Tape exists, but no Track configuration.";
                } else if (this.CommentaryTapeCount() == 0 & gotCommentaryName) {
                    _message = "Track configured, but no Commentary Tape placed in level.";
                } else if (this.CommentaryTapeCount() > 1) {
                    _message = "Only one Commentary Tape should be placed in level.";
                }
            }
            return false;
        }

        /// <summary>
        /// None is valid for either slot. When both slots name unknown tracks, the two messages are
        /// joined with line breaks.
        /// </summary>
        bool ValidateLevelMusic(out string _message) {
            _message = "Unknown problem with Music configuration";
            bool music = true;
            if (Managers.Level.musicTrackName != MusicTrackName.None && Managers.Music.musicData.GetTrackByName(Managers.Level.musicTrackName) == null) {
                _message = $"Music Track \"{Managers.Level.musicTrackName}\" cannot be found, nearest valid track: \"{Managers.Music.musicData.NearestTrackName(Managers.Level.musicTrackName)}\"";
                music = false;
            }
            if (Managers.Level.breachIntroTrackName != MusicTrackName.None && Managers.Music.musicData.GetTrackByName(Managers.Level.breachIntroTrackName) == null) {
                string message = $"\nBreach Intro Track \"{Managers.Level.breachIntroTrackName}\" cannot be found, nearest valid track: \"{Managers.Music.musicData.NearestTrackName(Managers.Level.breachIntroTrackName)}\"";
                if (music == false) {
                    _message += "\n" + message;
                } else {
                    _message = message;
                }
                music = false;
            }

            return music;
        }

        /// <summary>
        /// Rebuilds the tile store, then rechecks the cell and its four neighbours, since placing
        /// or removing something can add or clear conflicts there.
        /// </summary>
        void CheckConflictingObjectsAtPosition(GridPosition _position) {
            Managers.Level.RebuildLevelTileStore();
            CheckPositionConflictsInternal(_position);
            foreach (GridPosition pos in Dev.CardinalAdjacentTiles(_position)) {
                CheckPositionConflictsInternal(pos);
            }
        }

        /// <summary>
        /// A cell conflicts when the tile store reports a clashing editor tile, when it holds more
        /// than one targetable or turret terminal, or when it holds one on a cover tile. For
        /// example, a person standing on a cover tile is flagged.
        /// </summary>
        void CheckPositionConflictsInternal(GridPosition _position) {
            if (Managers.Level.levelTiles.AnyConflictingEditorTile(_position)) {
                this.conflictPositions.Add(_position);
                return;
            }
            bool hasCover = Managers.Level.levelTiles.TilesAtPosition(_position).Any(_tile => TileTypeTools.IsCover(_tile.type));
            int numTargetables = Managers.Level.peopleContainer.GetComponentsInChildren<TargetableObject>().Count(_target => _target.gridPosition == _position);
            numTargetables += Managers.Level.levelContainer.GetComponentsInChildren<TargetableObject>().Count(_target => _target.gridPosition == _position);
            numTargetables += Managers.Level.levelContainer.GetComponentsInChildren<TurretControlsTerminal>().Count(_term => _term.gridPosition == _position);
            if (numTargetables > 1 || (numTargetables == 1 & hasCover)) {
                this.conflictPositions.Add(_position);
            } else {
                this.conflictPositions.Remove(_position);
            }
        }

        /// <summary>
        /// Full recheck: clears every flag, then tests each position the tile store knows.
        /// </summary>
        void CheckConflictingObjects() {
            Managers.Level.RebuildLevelTileStore();
            this.conflictPositions.Clear();
            foreach (GridPosition pos in Managers.Level.levelTiles.AllPositions()) {
                CheckPositionConflictsInternal(pos);
            }
        }

        /// <summary>
        /// The first instance with a given ID keeps it; later duplicates are logged and reset to
        /// -1, which counts as no ID. The saveables are copied into a list before the loop.
        /// </summary>
        void RepairConflictingInstanceIDs() {
            var foundIDs = new Dictionary<int, PrefabSaveBehaviour>();
            foreach (PrefabSaveBehaviour _instance in new List<PrefabSaveBehaviour>(Managers.Level.GetSaveables())) {
                if (_instance.instanceID != -1) {
                    if (foundIDs.ContainsKey(_instance.instanceID)) {
                        Dev.LogError("LevelEditor", "Duplicate InstanceID found:", _instance.instanceID, "first:", foundIDs[_instance.instanceID].name, "second:", _instance.name, "removing second instance ID");
                        _instance.instanceID = -1;
                    } else {
                        foundIDs.Add(_instance.instanceID, _instance);
                    }
                }
            }
        }

        //----------------------

        void DrawModeButton(Modes _mode, string _label) {
            // The active mode's button is drawn in boxStyle to show it is selected.
            GUIStyle buttonStyle = null;
            if (this.mode == _mode) {
                buttonStyle = this.boxStyle;
            }
            if (this.LayoutButton(_label, buttonStyle)) {
                if (this.mode == _mode) {
                    this.showCategoriesList = true;
                    Dev.Log("ShowCats", "set true when clicking existing mode");
                } else {
                    this.SwitchToMode(_mode);
                }
            }
        }

        /// <summary>
        /// Active dropdowns use grey text. Warning dropdowns wrap the label in "! … !" and use a
        /// red copy of the style made on each call.
        /// </summary>
        bool DropDownButton(string _label, bool _active = false, bool _warning = false) {
            GUIStyle buttonStyle = _active ? this.dropDownButtonActive : UnityEngine.GUI.skin.button;
            if (_warning) {
                _label = "! " + _label + " !";
                buttonStyle = new GUIStyle(buttonStyle);
                buttonStyle.normal.textColor = new Color(1f, 0.2f, 0.2f, 1f);
            }
            return this.LayoutButton(_label, buttonStyle);
        }

        /// <summary>
        /// Left panel use: a click selects the prefab and switches to placeObject.
        /// </summary>
        void DrawButtonsForPrefabCategory(LevelEditorCategory _category) {
            this.DrawButtonsForPrefabCategory(_category, this.currentSaveableType, false, _saveable => {
                this.SelectSaveable(_saveable);
            });
        }

        /// <summary>
        /// Optionally offers "none", then one button per prefab in the category. Developer-only
        /// prefabs are hidden unless saving to StreamingAssets, and the selected one draws as a
        /// box. A click passes the choice to _action.
        /// </summary>
        void DrawButtonsForPrefabCategory(LevelEditorCategory _category, PrefabSaveBehaviour _selected, bool _includeNull, Action<PrefabSaveBehaviour> _action) {
            if (_includeNull) {
                if (_selected == null) {
                    this.LayoutBox("none", this.boxStyle);
                } else {
                    if (this.LayoutButton("none")) {
                        _action.Invoke(null);
                    }
                }
            }
            foreach (PrefabSaveBehaviour _saveable in Managers.Save.saveablesList) {
                if (_saveable.category == _category) {
                    if (_saveable.onlyForDevelopers && !this.SaveToStreamingAssets) continue;
                    if (_selected == _saveable) {
                        this.LayoutBox(_saveable.DisplayName(), this.boxStyle);
                    } else {
                        if (this.LayoutButton(_saveable.DisplayName())) {
                            _action.Invoke(_saveable);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same as the single-category version, but it accepts prefabs from any category in the
        /// list.
        /// </summary>
        void DrawButtonsForPrefabCategoryList(List<LevelEditorCategory> _categoryList, PrefabSaveBehaviour _selected, bool _includeNull, Action<PrefabSaveBehaviour> _action) {
            if (_includeNull) {
                if (_selected == null) {
                    this.LayoutBox("none", this.boxStyle);
                } else {
                    if (this.LayoutButton("none")) {
                        _action.Invoke(null);
                    }
                }
            }
            foreach (PrefabSaveBehaviour _saveable in Managers.Save.saveablesList) {
                if (_categoryList.Contains(_saveable.category)) {
                    if (_saveable.onlyForDevelopers && !this.SaveToStreamingAssets) continue;
                    if (_selected == _saveable) {
                        this.LayoutBox(_saveable.DisplayName(), this.boxStyle);
                    } else {
                        if (this.LayoutButton(_saveable.DisplayName())) {
                            _action.Invoke(_saveable);
                        }
                    }
                }
            }
        }

        //----------------------

        void DrawPersonSettings(Person _person) {
            // Changing the dead flag re-poses the person at once through UpdatePersonDead.
            bool deadState = GUILayout.Toggle(_person.deadAtStartOfLevel, "Dead at Start of Level");
            if (deadState != _person.deadAtStartOfLevel) {
                _person.deadAtStartOfLevel = deadState;
                this.UpdatePersonDead(_person);
                this.anythingChanged = true;
            }

            if (_person is Wizard wizard) {
                // Wizards get one extra toggle for hard-mode starting mana.
                bool ignoreHardStartingManaState = GUILayout.Toggle(wizard.ignoreHardStartingMana, "Ignore Hard Mode Starting Mana");
                if (ignoreHardStartingManaState != wizard.ignoreHardStartingMana) {
                    wizard.ignoreHardStartingMana = ignoreHardStartingManaState;
                    this.anythingChanged = true;
                }
            }
        }

        void UpdatePersonDead(Person _person) {
            // Dead at start means zero health and the "down" state; otherwise full class health
            // and "standing". The animator is refreshed and reset so the pose updates immediately.
            _person.currentHealth = _person.deadAtStartOfLevel ? 0 : _person.classSO.health;
            _person.physicalState = _person.deadAtStartOfLevel ? "down" : "standing";
            _person.UpdateAnimation();
            _person.myAnimator.Reset();
        }


        //----------------------

        void BeginPopup() {
            // Opens a translucent boxed vertical group; every call must be matched by EndPopup.
            Color prevColor = GUI.color;
            GUI.color = new Color(1, 1, 1, 0.5f);
            GUILayout.BeginVertical(GUI.skin.box);
            GUI.color = prevColor;
        }

        void EndPopup() {
            // Closes the group and marks hover over its whole rectangle, so empty space inside a
            // popup also blocks world clicks.
            GUILayout.EndVertical();
            Rect lastRect = GUILayoutUtility.GetLastRect();
            if (this.CursorOverRect(lastRect)) {
                this.cursorIsOverGUI = true;
            }
        }

        //----------------------

        bool CursorIsOverButtons() {
            // Converts the cursor x into scaled units and treats a strip of levelListWidth +
            // margin on each edge as panel. For example, with scaledWidth 1458 and a 1920-pixel
            // screen, cursor x 300 maps to about 228, which is within the left strip (≤ 260).
            float xMousePosition = Managers.Input.CursorPosition.x * (this.scaledWidth / Screen.width);
            return xMousePosition <= this.levelListWidth + this.margin || xMousePosition > this.scaledWidth - (this.levelListWidth + this.margin);
        }

        //----------------------

        public bool LayoutButton(string _text, GUIStyle _style = null, params GUILayoutOption[] _options) {
            // Picks the GUILayout.Button overload that matches the arguments given, so a null
            // style uses the skin default. Hover over the drawn rectangle is then recorded.
            bool result;
            if (_options != null && _options.Length > 0) {
                if (_style != null) {
                    result = GUILayout.Button(_text, _style, _options);
                } else {
                    result = GUILayout.Button(_text, _options);
                }
            } else {
                if (_style != null) {
                    result = GUILayout.Button(_text, _style);
                } else {
                    result = GUILayout.Button(_text);
                }
            }
            Rect lastRect = GUILayoutUtility.GetLastRect();
            if (this.CursorOverRect(lastRect)) {
                this.cursorIsOverGUI = true;
            }
            return result;
        }

        /// <summary>
        /// Shortcut without a style.
        /// </summary>
        public bool LayoutButton(string _text, params GUILayoutOption[] _options) {
            return this.LayoutButton(_text, null, _options);
        }

        //----------------------

        public bool Button(Rect _rect, string _text) {
            // Absolute-rect button, used for the camera buttons, that also records hover.
            if (this.CursorOverRect(_rect)) {
                this.cursorIsOverGUI = true;
            }
            return GUI.Button(_rect, _text);
        }

        //----------------------

        public void LayoutLabel(string _text, GUIStyle _style = null, params GUILayoutOption[] _options) {
            // Label wrapper that records hover like the button wrapper, so labels inside panels
            // also block world clicks.
            if (_options != null && _options.Length > 0) {
                if (_style != null) {
                    GUILayout.Label(_text, _style, _options);
                } else {
                    GUILayout.Label(_text, _options);
                }
            } else {
                if (_style != null) {
                    GUILayout.Label(_text, _style);
                } else {
                    GUILayout.Label(_text);
                }
            }
            Rect lastRect = GUILayoutUtility.GetLastRect();
            if (this.CursorOverRect(lastRect)) {
                this.cursorIsOverGUI = true;
            }
        }

        //----------------------

        public void Label(Rect _rect, string _text, GUIStyle _style = null) {
            // Absolute-rect label used for the top warnings and the filename; it also records
            // hover.
            if (this.CursorOverRect(_rect)) {
                this.cursorIsOverGUI = true;
            }
            if (_style != null) {
                GUI.Label(_rect, _text, _style);
            } else {
                GUI.Label(_rect, _text);
            }
        }

        //----------------------

        public void LayoutBox(string _text, GUIStyle _style = null, params GUILayoutOption[] _options) {
            // Box wrapper, mostly used to show the selected option, that also records hover.
            if (_options != null && _options.Length > 0) {
                if (_style != null) {
                    GUILayout.Box(_text, _style, _options);
                } else {
                    GUILayout.Box(_text, _options);
                }
            } else {
                if (_style != null) {
                    GUILayout.Box(_text, _style);
                } else {
                    GUILayout.Box(_text);
                }
            }
            Rect lastRect = GUILayoutUtility.GetLastRect();
            if (this.CursorOverRect(lastRect)) {
                this.cursorIsOverGUI = true;
            }
        }

        //----------------------

        bool CursorOverRect(Rect _rect) {
            // Returns false on every event except Repaint, so cursorIsOverGUI can only be raised
            // during a Repaint pass.
            if (Event.current.type == EventType.Repaint) {
                Vector2 mousePos = Managers.Input.CursorPosition * (this.scaledHeight / Screen.height);
                mousePos.y = this.scaledHeight - mousePos.y;

                // Event.current.mousePosition only works in EventType.Repaint,
                // when GUI and GUILayout rects are calculated.
                if (_rect.Contains(Event.current.mousePosition)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Each style is built once from the current skin, and only when its field is still null.
        /// </summary>
        void CreateStyles() {
            if (this.dropDownButtonActive == null) {
                this.dropDownButtonActive = new GUIStyle(UnityEngine.GUI.skin.button);
                this.dropDownButtonActive.normal.textColor = new Color(0.6f, 0.6f, 0.6f);
            }

            if (this.warningStyle == null) {
                this.warningStyle = new GUIStyle(UnityEngine.GUI.skin.label);
                this.warningStyle.fontStyle = FontStyle.Bold;
                this.warningStyle.alignment = TextAnchor.MiddleCenter;
                this.warningStyle.normal.textColor = new Color(1f, 0.2f, 0.2f, 1f);
            }

            if (this.titleStyle == null) {
                this.titleStyle = new GUIStyle(UnityEngine.GUI.skin.label);
                this.titleStyle.fontStyle = FontStyle.Bold;
                this.titleStyle.alignment = TextAnchor.UpperCenter;
            }

            if (this.filenameStyle == null) {
                this.filenameStyle = new GUIStyle(UnityEngine.GUI.skin.label);
                this.filenameStyle.alignment = TextAnchor.LowerCenter;
                this.filenameStyle.normal.textColor = new Color(1f, 1f, 1f, 0.4f);
            }

            if (this.miniLabelStyle == null) {
                this.miniLabelStyle = new GUIStyle(UnityEngine.GUI.skin.label);
                this.miniLabelStyle.fontSize = 8;
                this.miniLabelStyle.fixedHeight = 12f;
                this.miniLabelStyle.alignment = TextAnchor.MiddleCenter;
            }
        }

        //----------------------

        class VerticalBox : IDisposable {
            /// <summary>
            /// Scoped translucent box group: the constructor begins the vertical group and Dispose
            /// ends it, for use with a using block.
            /// </summary>
            public VerticalBox(params GUILayoutOption[] _options) {
                Color prevColor = GUI.color;
                GUI.color = new Color(1, 1, 1, 0.4f);
                GUILayout.BeginVertical(GUI.skin.box, _options);
                GUI.color = prevColor;
            }
            public void Dispose() {
                GUILayout.EndVertical();
            }
        }

        /// <summary>
        /// Categories in the mission picker. None means nothing chosen; Campaign is selected
        /// through the act buttons.
        /// </summary>
        enum MissionCategory {
            None,
            Campaign,
            Dream,
            Template,
            Player,
            Other,
        }
        /// <summary>
        /// Tabs of the objectives popup.
        /// </summary>
        enum ObjectivePanelTab {
            Objectives,
            ConfidenceGoals,
            Tutorial,
        }
    }
}
