/*
 * Runs the between-stage menu: it additively loads the perk, outfit and map scenes at start, keeps
 * them hidden, and switches which one is live when a tab is clicked. ShowScene is the one place
 * that toggles those scenes, the menu camera and any loaded chat scene. Each frame Update decides
 * whether the tab canvas shows, which buttons are enabled, and whether a locked panel replaces the
 * tabs while perk or map tasks are outstanding. Chat sequences load one scene per entry behind a
 * black fade, advance when DialogEnded is called, and return to the chat menu after the last
 * entry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Wizards.Stages;
using Wizards.Dialog;
using Wizards.SaveSystem;
using UnityEngine.UI;
using TMPro;

namespace Wizards.UI {
    public class MetaMenu : MonoBehaviour {

        /// <summary>
        /// Names the view being shown. NewGameChapterSelect is only a launch request and is
        /// displayed as Chapter, and Chat marks a loaded chat scene rather than a tab.
        /// </summary>
        public enum MetaMenuScene {
            Perks,
            Map,
            Outfit,
            Meta,
            ChatMenu,
            Chat,
            Chapter,
            Dreams,
            NewGameChapterSelect
        }

        public SceneReference perkSceneAsset;
        public SceneReference mapSceneAsset;
        public SceneReference outfitSceneAsset;

        public GameObject buttonPanel;
        public GameObject lockedPanel;

        public MetaMenuButton perkButton;
        public MetaMenuButton mapButton;
        public MetaMenuButton outfitButton;
        public MetaMenuButton chatButton;
        public MetaMenuButton chapterButton;
        public MetaMenuButton dreamsButton;
        public MetaMenuNextStageButton nextStageButton;

        public TextMeshProUGUI lockedTitle;
        public TextMeshProUGUI lockedMessage;
        public CanvasGroup nextStageMessageParent;
        public TextMeshProUGUI nextStageMessage;
        /// <summary>
        /// Eases the next-stage hover message in and out; its progress becomes the message's alpha.
        /// </summary>
        Fader nextStageMessageFader;

        public Image fadeImage;

        /// <summary>
        /// Length in seconds of each half of the chat fade, measured in real time.
        /// </summary>
        public float chatFadeTime;

        /// <summary>
        /// Hides and restores one additively loaded scene without unloading it, by switching its
        /// root objects off and back on. Two helpers are equal when they hold the same Scene,
        /// whatever their menuScene.
        /// </summary>
        class SceneHelper : System.IEquatable<SceneHelper> {

            public readonly MetaMenuScene menuScene;
            Scene scene;
            Camera sceneCamera;
            /// <summary>
            /// Roots this helper switched off, so Activate re-enables only those and leaves roots
            /// that were already inactive untouched.
            /// </summary>
            List<GameObject> deactivatedObjects;
            /// <summary>
            /// Starts true because a freshly loaded scene is live; it stops Deactivate or Activate
            /// from running twice in a row.
            /// </summary>
            bool isActive;

            public static SceneHelper Load(MetaMenuScene _type, string _sceneName) {

                // The returned Scene has not finished loading yet, so callers poll isLoaded or
                // wait for the sceneLoaded callback before touching its contents.
                Scene _scene = SceneManager.LoadScene(_sceneName, new LoadSceneParameters(LoadSceneMode.Additive));
                return new SceneHelper(_type, _scene);
            }

            public bool isLoaded {
                get {
                    return scene.isLoaded;
                }
            }

            public SceneHelper(MetaMenuScene _type, Scene _scene) {

                menuScene = _type;
                scene = _scene;
                deactivatedObjects = new List<GameObject>();
                isActive = true;
            }

            public void Deactivate() {
                // Both toggles refuse an unloaded scene and only log, so a helper whose load is
                // still running is left as it is.
                if(!isLoaded) {

                    Dev.LogError("SceneHelper", "Scene", scene.name, "tried to deactivate, but not loaded");
                    return;
                }
                if(isActive) {

                    // The camera is found before the roots are switched off, because
                    // Camera.allCameras lists only enabled cameras. It is cached so Activate can
                    // pass it to Managers.Camera.AssignCamera; if several cameras match, the last
                    // one found is kept.
                    if(sceneCamera == null) {

                        foreach(var _camera in Camera.allCameras) {

                            if(_camera.gameObject.scene == scene && _camera.name == "Main Camera") {

                                sceneCamera = _camera;
                            }
                        }
                    }
                    foreach(var _root in scene.GetRootGameObjects()) {

                        if(_root != null && _root.activeSelf) {

                            _root.SetActive(false);
                            deactivatedObjects.Add(_root);
                        }
                    }
                    isActive = false;
                }
            }

            public void Activate() {
                if(!isLoaded) {
					
                    Dev.LogError("SceneHelper", "Scene", scene.name, "tried to activate, but not loaded");
                    return;
                }
                if(!isActive) {

                    foreach(var _root in deactivatedObjects) {

                        if(_root != null) {

                            _root.SetActive(true);
                        }
                    }
                    if(sceneCamera != null) {

                        Managers.Camera.AssignCamera(sceneCamera);
                    }

                    // Clearing the list keeps a later Deactivate from recording the same roots
                    // twice.
                    deactivatedObjects.Clear();
                    isActive = true;
                }
                // Runs even when the scene was already live, so every Activate also makes it the
                // active scene for newly created objects.
                SceneManager.SetActiveScene(scene);
            }

            public void Unload() {

                // Starts an asynchronous unload without waiting; callers drop their reference
                // afterwards, as ShowScene does.
                SceneManager.UnloadSceneAsync(scene);
            }

            public override bool Equals(object obj) {

                return obj is SceneHelper helper && Equals(helper);
            }

            public bool Equals(SceneHelper other) {

                return other != null &&
                    EqualityComparer<Scene>.Default.Equals(scene, other.scene);
            }

            public override int GetHashCode() {

                // The hash depends only on the Scene, matching Equals.
                int hashCode = -21506805;
                hashCode = hashCode + scene.GetHashCode();
                return hashCode;
            }

            public static bool operator ==(SceneHelper a, SceneHelper b) {
                // The object casts compare references directly, so this operator does not call
                // itself on null. Two nulls are equal, and one null is not.
                if(((object)a) == null || ((object)b) == null) {
                    return ((object)a) == ((object)b);
                }
                return a.scene == b.scene;
            }
            public static bool operator !=(SceneHelper a, SceneHelper b) {

                return !(a == b);
            }
        }

        /// <summary>
        /// Helpers for the three persistent menu scenes, filled in Start; the chat scene is kept
        /// apart in loadedChatScene.
        /// </summary>
        List<SceneHelper> scenes;
        /// <summary>
        /// The menu's own camera, captured in Awake and active only for views that have no scene
        /// camera of their own.
        /// </summary>
        Camera metaCamera;

        Canvas canvas;
        Wizards.SaveSystem.UnlockableChat currentChat;
        SceneHelper loadedChatScene;
        /// <summary>
        /// Index into currentChat.chats of the entry being played, or -1 when no chat sequence is
        /// running.
        /// </summary>
        int currentChatIndex = -1;
        bool loadingChat;
        public MetaMenuScene currentScene {
            get;
            private set;
        }

        /// <summary>
        /// Outstanding-task locks. perksLock is refreshed from PerksMenu.Completed on each frame
        /// the canvas is visible, if that manager exists; mapLock is never written in this class.
        /// </summary>
        public bool perksLock;
        public bool mapLock;
        /// <summary>
        /// Becomes true the first time either lock is seen and is never reset here, so Update's
        /// stalled check can keep the locked panel up after the tasks are done.
        /// </summary>
        bool lockedEver;

        public bool BlockMissionSelect {
            get {
                return perksLock || mapLock;
            }
        }

        public bool TabsVisible {
            get {
                return canvas.enabled;
            }
        }

        /// <summary>
        /// Combined hint for the outstanding locks; it is null when neither lock is set.
        /// </summary>
        public string LockString {
            get {
                if(perksLock && mapLock) {
                    return "Assign Perk Points and Map Connections";
                } else if(perksLock) {
                    return "Assign and save Perk Points";
                } else if(mapLock) {
                    return "Assign Map Connections";
                }
                return null;
            }
        }

        public string currentChatName {
            get {
                if(currentChat != null) {
                    return currentChat.displayName;
                }

                return null;
            }
        }

        // Use this for initialization
        void Awake() {

            // Camera.main is taken as the menu camera here, before the scenes loaded in Start add
            // their own cameras.
            metaCamera = Camera.main;
            perkButton.AssignAction(OnPerkClicked);
            mapButton.AssignAction(OnMapClicked);
            outfitButton.AssignAction(OnOutfitClicked);
            chatButton.AssignAction(OnChatClicked);
            nextStageButton.AssignAction(OnNextStageClicked);
			chapterButton.AssignAction(OnChapterSelectClicked);
            dreamsButton.AssignAction(OnDreamSelectClicked);
            canvas = GetComponent<Canvas>();
            currentScene = MetaMenuScene.Meta;
            fadeImage.color = new Color(0f, 0f, 0f, 0f);
            fadeImage.enabled = false;

            nextStageMessageFader = new Fader(0.1f, 0.3f);
        }

        void Start() {

            // Every scene load, including the three below and each chat scene, re-finds the
            // managers and re-hides every loaded menu scene. Newly loaded menu scenes therefore
            // stay hidden until ShowScene activates one.
            SceneManager.sceneLoaded += (scene, mode) => OnSceneLoaded();
            scenes = new List<SceneHelper>();
            scenes.Add(SceneHelper.Load(MetaMenuScene.Perks, perkSceneAsset.SceneName));
            scenes.Add(SceneHelper.Load(MetaMenuScene.Outfit, outfitSceneAsset.SceneName));
            scenes.Add(SceneHelper.Load(MetaMenuScene.Map, mapSceneAsset.SceneName));

            UpdateButtonCounts();
            buttonPanel.SetActive(true);
            lockedPanel.SetActive(false);
            StartCoroutine(Dev.WaitOneFrame(() => Managers.Steam.MetaMenuAchievementChecks()));
        }

        // Update is called once per frame
        void Update() {

            // The tab canvas hides during dialogue and during any in-game menu mode except the six
            // panels the tabs themselves open, so those panels keep the tabs visible.
            bool meta = Mode.Dialogue() || (Mode.InGameMenu() &&
                Managers.InGameMenu.MenuMode != MenuMode.perks &&
                Managers.InGameMenu.MenuMode != MenuMode.missionSelect &&
                Managers.InGameMenu.MenuMode != MenuMode.chatSelect &&
                Managers.InGameMenu.MenuMode != MenuMode.outfits &&
                Managers.InGameMenu.MenuMode != MenuMode.chapterSelect &&
                Managers.InGameMenu.MenuMode != MenuMode.dreamSelect);
            canvas.enabled = !meta;

            // Only the map, chat and dreams tabs follow progression unlocks; the other buttons are
            // not toggled here.
            if(canvas.enabled) {
                mapButton.gameObject.SetActive(Managers.Progress.mapPanel.unlocked);
                chatButton.gameObject.SetActive(Managers.Progress.chatPanel.unlocked);
                dreamsButton.gameObject.SetActive(Managers.Progress.dreamsPanel.unlocked);
            }

            if(canvas.enabled) {

                // The button for the current view is disabled so that view cannot be reopened.
                perkButton.SetButtonEnabled(currentScene != MetaMenuScene.Perks);
                mapButton.SetButtonEnabled(currentScene != MetaMenuScene.Map);
                chatButton.SetButtonEnabled(currentScene != MetaMenuScene.ChatMenu);
                outfitButton.SetButtonEnabled(currentScene != MetaMenuScene.Outfit);
                chapterButton.SetButtonEnabled(currentScene != MetaMenuScene.Chapter);
                dreamsButton.SetButtonEnabled(currentScene != MetaMenuScene.Dreams);
                // Next stage needs both locks clear and a stage after this one. It also stays
                // hidden when no stage is current and the last stage is completed.
                bool showNextStageButton = !perksLock && !mapLock && !Managers.Stage.InLastStage;
                if(showNextStageButton && Managers.Stage.currentStage == null && Managers.Stage.LastStageCompleted) {
                    showNextStageButton = false;
                }

                nextStageButton.SetButtonEnabled(showNextStageButton);
                nextStageButton.gameObject.SetActive(showNextStageButton);

                if(Managers.PerksMenu != null) {
                    perksLock = !Managers.PerksMenu.Completed;
                }

                lockedEver = lockedEver || perksLock || mapLock;

                // Stays empty unless the next-stage button is hovered while a lock is set. With
                // only mapLock set, for example, it reads "Assign Map Connections to continue".
                string showNextStageMessage = "";
                if(nextStageButton.isHovering) {
                    if(perksLock || mapLock) {
                        showNextStageMessage = LockString + " to continue";
                    }
                }

                // Stalled means a lock was seen at some point, the perk or map view is still
                // showing, and the next stage is another meta-menu stage.
                bool stalled = lockedEver && (currentScene == MetaMenuScene.Perks || currentScene == MetaMenuScene.Map) && Managers.Stage.NextStageIsMetaMenuStage();

                // Branch order matters: a lock replaces the tabs only while its own view is
                // showing. With perksLock set, mapLock clear, the Map view open and no stall, the
                // final else shows the tabs.
                if(!perksLock && !mapLock && !stalled) {

                    ShowTabsPanel(true);
                } else if(perksLock && currentScene == MetaMenuScene.Perks) {

                    ShowTabsPanel(false);
                    lockedTitle.text = "Perks";
                    lockedMessage.text = "Spend each character's perk points";
                    LayoutRebuilder.MarkLayoutForRebuild(lockedPanel.GetComponent<RectTransform>());
                } else if(mapLock && currentScene == MetaMenuScene.Map) {

                    ShowTabsPanel(false);
                    lockedTitle.text = "Map";
                    lockedMessage.text = Managers.Map.GetMetaMenuObjective();
                    LayoutRebuilder.MarkLayoutForRebuild(lockedPanel.GetComponent<RectTransform>());
                } else if(stalled) {
                    
                    ShowTabsPanel(false);
                    // The branches above already catch the case where the current view's own lock
                    // is set, so one of these two messages always applies here.
                    if(currentScene == MetaMenuScene.Perks && !perksLock) {

                        lockedTitle.text = "Perks";
                        lockedMessage.text = "Perks assigned, continue when ready";
                    } else if(currentScene == MetaMenuScene.Map && !mapLock) {

                        lockedTitle.text = "Map";
                        lockedMessage.text = "Map saved, continue when ready";
                    }
                    LayoutRebuilder.MarkLayoutForRebuild(lockedPanel.GetComponent<RectTransform>());
                } else {

                    ShowTabsPanel(true);
                }

                // Text is replaced only when there is a message, so the last message stays
                // readable while the fader runs down.
                if(showNextStageMessage != "") {

                    nextStageMessage.text = showNextStageMessage;
                }
                nextStageMessageFader.Update(showNextStageMessage != "");
                nextStageMessageParent.alpha = nextStageMessageFader.progress;
                nextStageMessageParent.gameObject.SetActive(nextStageMessageFader.IsVisible());
            }
        }

        void ShowTabsPanel(bool _show) {

            // Acts only on a change, so the forced layout rebuild runs once per switch rather than
            // on every frame.
            if(buttonPanel.activeSelf != _show) {

                buttonPanel.SetActive(_show);
                lockedPanel.SetActive(!_show);
                LayoutRebuilder.ForceRebuildLayoutImmediate(canvas.GetComponent<RectTransform>());
            }
        }

        /// <summary>
        /// Refreshes the tab badges; it runs in Start and at the end of every ShowScene. The map
        /// tab shows its pending-connection count when there is one, and otherwise an important
        /// icon driven by mapLock.
        /// </summary>
        public void UpdateButtonCounts() {

            int mapHolds = 0;
            if(Managers.Map != null) {

                mapHolds = Managers.Map.GetConnectionsToSetCount();
            }
            if(mapHolds > 0) {

                mapButton.SetUnreadCount(mapHolds);
            } else {

                mapButton.SetImportantIcon(mapLock);
            }
            perkButton.SetUnreadCount(Managers.Perks.GetMaxPerkPoints());
            dreamsButton.ShowNewBadge(Managers.Progress.GetNewMissionCount() > 0);
            chatButton.ShowNewBadge(Managers.Progress.GetNewChatCount() > 0);
            outfitButton.SetUnreadCount(Managers.ConfidencePoints.GetTotalAvailableUnlocks());
        }

        /// <summary>
        /// Skips helpers whose scene is still loading, since Deactivate would only log an error for
        /// them.
        /// </summary>
        void OnSceneLoaded() {

            Managers.instance.FindManagers();
            foreach(var _scene in scenes) {

                if(_scene.isLoaded) {

                    _scene.Deactivate();
                }
            }
        }

        /// <summary>
        /// Each tab handler follows the same order: clear every panel's in-scene flag, switch
        /// scenes through ShowScene, open the matching panel, then set only that panel's flag.
        /// </summary>
        void OnPerkClicked() {

            ClearSceneSettings();
            ShowScene(MetaMenuScene.Perks);
            Managers.InGameMenu.LaunchMenuPerksPanel();
            Managers.PerksMenu.inPerksScene = true;
        }

        /// <summary>
        /// Shared by the map tab and LaunchScene; only the tab click also asks the map to load its
        /// data.
        /// </summary>
        void LaunchMap() {
            ClearSceneSettings();
            ShowScene(MetaMenuScene.Map);
            Mode.ChangeToMap();
        }

        void OnMapClicked() {
            LaunchMap();
            Managers.Map.LoadDataIfNeeded();
        }

        void OnChapterSelectClicked() {
            ClearSceneSettings();
            ShowScene(MetaMenuScene.Chapter);
            Managers.InGameMenu.LaunchChapterSelectPanel();
            Managers.MissionSelectPanel.inMissionSelectScene = true;
        }

        void OnDreamSelectClicked() {
            ClearSceneSettings();
            ShowScene(MetaMenuScene.Dreams);
            Managers.InGameMenu.LaunchDreamSelectPanel();
            Managers.MissionSelectPanel.inMissionSelectScene = true;
        }

        /// <summary>
        /// Shows the ordinary Chapter view but opens the new-game variant of the chapter panel.
        /// </summary>
        void LaunchNewGameChapterSelect() {
            ClearSceneSettings();
            ShowScene(MetaMenuScene.Chapter);
            Managers.InGameMenu.LaunchNewGameChapterSelectPanel();
            Managers.MissionSelectPanel.inMissionSelectScene = true;
        }

        void OnChatClicked() {
            ClearSceneSettings();
            ShowScene(MetaMenuScene.ChatMenu);
            Managers.InGameMenu.LaunchChatSelectPanel();
            Managers.ChatSelectPanel.inChatSelectScene = true;
        }

        void OnOutfitClicked() {
            ClearSceneSettings();
            ShowScene(MetaMenuScene.Outfit);
            Managers.InGameMenu.LaunchOutfitPanel();
            Managers.OutfitsPanel.inOutfitScene = true;
        }

        /// <summary>
        /// The map object is switched on for the analytics event and the save, then returned to its
        /// previous active state, so both calls run with the map active even while its scene is
        /// hidden.
        /// </summary>
        public void OnBeforeLeaveMetaMenu() {

            if(Managers.Map != null && Managers.Map.hasInitialized) {

                bool _wasActive = Managers.Map.gameObject.activeSelf;
                Managers.Map.gameObject.SetActive(true);
                Managers.Analytics.MapCompleteEvent();
                Managers.Save.SaveMapData();
                Managers.Map.gameObject.SetActive(_wasActive);
            }
        }

        public static void ClearMultiStageData() {

            Managers.Progress.ClearNewSideMissions();
            Managers.Progress.ClearNewChats();
        }

        /// <summary>
        /// Map data is saved and the per-stage new markers are cleared before the stage manager
        /// loads the next stage.
        /// </summary>
        void OnNextStageClicked() {
            OnBeforeLeaveMetaMenu();
            MetaMenu.ClearMultiStageData();
            Managers.Stage.incompleteMetaMenuStage = false;
            Managers.Stage.LoadNextStage();
        }

        void ClearSceneSettings() {

            Managers.PerksMenu.inPerksScene = false;
            Managers.MissionSelectPanel.inMissionSelectScene = false;
            Managers.ChatSelectPanel.inChatSelectScene = false;
            Managers.OutfitsPanel.inOutfitScene = false;
        }

        /// <summary>
        /// Sends a requested view to the handler a tab click would use, except that Map skips
        /// LoadDataIfNeeded. Meta and Chat cannot be launched and only log an error.
        /// </summary>
        public void LaunchScene(MetaMenuScene _type) {

            if(_type == MetaMenuScene.Perks) {
                OnPerkClicked();
            } else if(_type == MetaMenuScene.Chapter) {
                OnChapterSelectClicked();
            } else if(_type == MetaMenuScene.Dreams) {
                OnDreamSelectClicked();
            }else if(_type == MetaMenuScene.NewGameChapterSelect) {
                LaunchNewGameChapterSelect(); 
            } else if(_type == MetaMenuScene.Map) {
                LaunchMap();
            } else if(_type == MetaMenuScene.ChatMenu) {
                OnChatClicked();
            } else if(_type == MetaMenuScene.Outfit) {
                OnOutfitClicked();
            } else {
                Dev.LogError("MetaMenu", "Cannot launch Meta Menu in Scene:", _type.ToString());
            }
        }

        /// <summary>
        /// Starts a chat sequence at its first entry; a chat with no entries fails at the index.
        /// </summary>
        public void LaunchChatScene(UnlockableChat _chat) {

            currentChat = _chat;
            currentChatIndex = 0;
            StartCoroutine(LaunchChatSceneRoutine(_chat.chats[currentChatIndex]));
        }

        /// <summary>
        /// Each entry gets its own scene: fade to black, drop any previous chat scene, load the new
        /// one, wait until it is loaded, switch to it, start the dialogue, then fade back in.
        /// </summary>
        IEnumerator LaunchChatSceneRoutine(ChatEntry _chat) {

            loadingChat = true;
            yield return FadeOut();

            // ShowScene with Meta unloads the previous chat scene, first ending its conversation
            // if dialogue mode is still on.
            if(loadedChatScene != null) {

                ShowScene(MetaMenuScene.Meta);
            }
            loadedChatScene = SceneHelper.Load(MetaMenuScene.Chat, _chat.scene.SceneName);

            // Checked once per frame until the additive load completes.
            while(!loadedChatScene.isLoaded) {

                yield return null;
            }

            ClearSceneSettings();
            ShowScene(MetaMenuScene.Chat);

            Managers.Conversation.StartChat(_chat.dialogFile);
            Mode.ChangeToDialogue();

            yield return FadeIn();
            loadingChat = false;
        }

        /// <summary>
        /// Called when one entry's dialogue finishes. With three entries, indices 0 to 2 play in
        /// turn; the call after the third raises the index to 3, which ends the sequence.
        /// </summary>
        public void DialogEnded() {

            ++currentChatIndex;
            if(currentChatIndex >= currentChat.chats.Count) {

                StartCoroutine(EndChatSequenceRoutine());
                return;
            }
            StartCoroutine(LaunchChatSceneRoutine(currentChat.chats[currentChatIndex]));
        }

        /// <summary>
        /// ChatMenu is reopened behind the black overlay, and that ShowScene unloads the last chat
        /// scene before the fade back in.
        /// </summary>
        IEnumerator EndChatSequenceRoutine() {

            yield return FadeOut();
            currentChat = null;
            currentChatIndex = -1;
            LaunchScene(MetaMenuScene.ChatMenu);
            yield return FadeIn();
        }

        /// <summary>
        /// Returning the Coroutine lets callers yield on it and wait for the fade to finish.
        /// </summary>
        Coroutine FadeOut() {
            return StartCoroutine(MetaMenuFade(chatFadeTime, false));
        }

        Coroutine FadeIn() {

            return StartCoroutine(MetaMenuFade(chatFadeTime, true));
        }

        /// <summary>
        /// Moves the full-screen black image from its current alpha toward 0 (fade in) or 1 (fade
        /// out), so a fade that starts partway continues from the present darkness.
        /// </summary>
        IEnumerator MetaMenuFade(float _time, bool _fadeIn) {

            float _startAlpha = fadeImage.color.a;
            float _goalAlpha = _fadeIn ? 0f : 1f;
            float _endTime = Time.realtimeSinceStartup + _time;
            fadeImage.enabled = true;
            while(Time.realtimeSinceStartup < _endTime) {

                // Fraction of the time elapsed: with _time 0.5 and 0.2 s remaining, 1 - 0.2 / 0.5
                // = 0.6 of the way to the goal.
                float _interp = 1f - (_endTime - Time.realtimeSinceStartup) / _time;
                float _value = Mathf.Lerp(_startAlpha, _goalAlpha, _interp);
                fadeImage.color = new Color(0f, 0f, 0f, _value);
                yield return null;
            }

            // Snaps to the exact goal after the loop, which also covers a zero duration where the
            // loop never runs. After a fade in the transparent image is disabled; after a fade out
            // it stays on at full black.
            fadeImage.color = new Color(0f, 0f, 0f, _goalAlpha);
            if(_fadeIn) {

                fadeImage.enabled = false;
            }
        }

        /// <summary>
        /// The menu camera stays on only for Meta, Chapter, Dreams and ChatMenu; the other views
        /// use their scene's own camera, which Activate assigns.
        /// </summary>
        public void ShowScene(MetaMenuScene _type) {

            metaCamera.gameObject.SetActive(_type == MetaMenuScene.Meta || _type == MetaMenuScene.Chapter || _type == MetaMenuScene.Dreams || _type == MetaMenuScene.ChatMenu);
            currentScene = _type;
            foreach(var _scene in scenes) {

                // A helper is activated when its own view is requested, or when it is tagged Meta
                // and Chapter, Dreams or ChatMenu is requested; all others are hidden.
                if(_scene.menuScene == _type || (_scene.menuScene == MetaMenuScene.Meta && (_type == MetaMenuScene.Chapter || _type == MetaMenuScene.Dreams || _type == MetaMenuScene.ChatMenu))) {

                    _scene.Activate();
                } else {

                    _scene.Deactivate();
                }
            }

            // Any request other than Chat tears the chat scene down: it ends an interrupted
            // conversation, hides the scene, unloads it and forgets it.
            if(_type == MetaMenuScene.Chat && loadedChatScene != null) {
                loadedChatScene.Activate();
            } else if(loadedChatScene != null) {

                if(Mode.Dialogue()) {
                    Managers.Conversation.EndChatInterrupted();
                }
                loadedChatScene.Deactivate();
                loadedChatScene.Unload();
                loadedChatScene = null;
            }
            UpdateButtonCounts();
        }
    }
}
