/*
 * Drives the gameplay UI layer. Each frame it decides, from game mode, screenshot state and the
 * visibility setting, whether the gameplay, below-gameplay, HUD and objective panels show. It also
 * builds a camera command buffer that blurs the rendered scene into a global texture for UI
 * backgrounds. Other code calls it to spawn class panels, tutorial boxes, health bars, annotations
 * and pooled ability buttons under the right parent transforms. Ability buttons are rebuilt in two
 * steps: StartRebuildingAbilityButtons, then CreateButtonForAbility for each ability, with
 * PoolStaleObjects deferred to LateUpdate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;
using Wizards.Interactive;
using Wizards.People;
using Wizards.UI;
using Wizards.Controls;
using Wizards.LevelBuilding;
public class UIManager : MonoBehaviour
{
    /// <summary>
    /// Each later value hides more: hideObjectives hides only objective panels, hideHUD hides HUD
    /// and objective panels, and photoMode also makes Update set on to false.
    /// </summary>
    public enum Visibility { allOn, hideObjectives, hideHUD, photoMode }
    public Visibility visibility;
    public bool photoMode => visibility == Visibility.photoMode;
    public bool hideHud => visibility == Visibility.photoMode || visibility == Visibility.hideHUD;
    /// <summary>
    /// For example, visibility hideHUD makes hideHud true, and hideObjectives is then true as well
    /// because it includes hideHud.
    /// </summary>
    public bool hideObjectives => hideHud || visibility == Visibility.hideObjectives;
    /// <summary>
    /// Always returns false, whatever the visibility setting.
    /// </summary>
    public bool minimalMode { get { return false; } }
    public ActivePoolableList<AbilityButtonContainer> abilityButtons { get; private set; }
    public AbilityButtonContainer abilityButtonPrefab;
    /// <summary>
    /// Set by StartRebuildingAbilityButtons so that LateUpdate pools stale buttons after the
    /// CreateButtonForAbility calls made in between; both StartRebuildingAbilityButtons' LateUpdate
    /// step and ClearAllAbilityButtons clear it.
    /// </summary>
    bool rebuildingAbilityButtons;
    public GameObject healthUIPrefab;
    public GameObject annotationPanelPrefab;
    public GameObject annotationPrefab;
    public ClassPanel selectedClassPanel;
    public GameObject classPanelArea, classPanelPrefab, unitButtonArea;
    public InfoPanel infoPanel, enemyAbilityPanel;
    public TMPro.TextMeshProUGUI secondaryInfoText;
    public RectTransform instructionConfidencePanels;
    public InstructionPanel instructionPanel, confidenceGoalPanel;
    public Button forseeButton;
    public CommitButton commitButton;
    public TransferencePanels transferencePanels;
    public ChainShockPanel chainShockPanel;
    public GameObject customCameraAnglePanel;
    public List<CanvasGroup> objectivePanels;
    public List<CanvasGroup> hudPanels;
    public GameObject gameplayUI;
    public Transform worldSpaceUI;
    public GameObject belowGameplayUI;
    public Transform belowGameplayWorldSpaceUI;
    public Transform aboveGameplayUI;
    public bool on = true;

    [FormerlySerializedAs("confidenceGoalTutorialPopup")]
    [FormerlySerializedAs("tutorialOverlay")]
    public GameObject confidenceGoalTutorialPopupPrefab;
    public TutorialPopup currentTutorialPopup;
    [NonSerialized]
    bool showHealthSignal;
    public bool showHealthState { get; private set; }

    public TMPro.TextMeshProUGUI analyticsLabel;
    /// <summary>
    /// Times how long the analytics label stays up; Update hides the label once it completes.
    /// </summary>
    Timer analyticsLabelTimer;

    public Color armourColour, emptyPipColour, friendlyHealthColour, enemyHealthColour, poisonedHealthColour;
    public Color positiveAnnotation, negativeAnnotation, neutralAnnotation;
    public Color lessImportantTextGray;

    public TurnNumberPanel turnNumberPanel;

    public TurnButtonArea turnButtonArea;

    public float amountOfSpaceBetweenIconAndNumber;
    public string spaceBetweenIconAndNumber => Dev.SpaceTagEm(amountOfSpaceBetweenIconAndNumber);
    public float amountOfSpaceBetweenNumberAndText;
    public string spaceBetweenNumberAndText => Dev.SpaceTagEm(amountOfSpaceBetweenNumberAndText);

    public DeployTooltip deployTooltip;

    /// <summary>
    /// True while either the info panel or the enemy ability panel reports itself requested.
    /// </summary>
    public bool rightColumnActive => infoPanel.requested || enemyAbilityPanel.requested;

    #region Blurred UI Background Stuff

    public int uiBackgroundBlurIterations;
    private RenderTexture blurredGameplayTex;
    private Material blurMaterial;
    private Material clearMaterial;
    private UnityEngine.Rendering.CommandBuffer blurCommand;
    /// <summary>
    /// Camera pixel size the command buffer was last built for; starts at zero, and Update rebuilds
    /// the buffer whenever the camera size differs.
    /// </summary>
    private Vector2Int blurCommandScreenSize = Vector2Int.zero;

    #endregion

    public RegionColorListSO regionColors;
    public GameObject smallClassPanelPrefab;
    public Fader healthPipPulseFader = new Fader(.23f, .23f, true);

    /// <summary>
    /// The pool, materials and command buffer are made here because Unity calls Awake before
    /// OnEnable, which fills the buffer and attaches it to the camera.
    /// </summary>
    void Awake()
    {
        abilityButtons = new ActivePoolableList<AbilityButtonContainer>(abilityButtonPrefab, unitButtonArea.transform);
        analyticsLabel.gameObject.SetActive(false);
        analyticsLabelTimer = new Timer(true);

        blurMaterial = new Material(Shader.Find("Custom/Blur"));
        clearMaterial = new Material(Shader.Find("Custom/ClearAlpha"));
        blurCommand = new UnityEngine.Rendering.CommandBuffer();
        blurCommand.name = "Blur Gameplay";
    }

    /// <summary>
    /// Frees the two materials and the blur texture this component created; the command buffer is
    /// detached from the camera in OnDisable.
    /// </summary>
    void OnDestroy()
    {
        Destroy(blurMaterial);
        Destroy(clearMaterial);
        if (blurredGameplayTex != null)
        {
            blurredGameplayTex.Release();
            Destroy(blurredGameplayTex);
            blurredGameplayTex = null;
        }
    }

    void OnEnable()
    {
        //We can only add the blur command if the Camera is present and AWAKE has been called on SCREENSHOT
        CreateBlurCommandForCurrentScreenSize();
        // Attached at AfterImageEffects, so the blur works on the finished image each time the
        // camera renders.
        Managers.Camera.camera.AddCommandBuffer(UnityEngine.Rendering.CameraEvent.AfterImageEffects, blurCommand);
    }

    void OnDisable()
    {
        // Checks both the camera manager and its camera, so disabling does not throw when either
        // is null.
        if (Managers.Camera != null && Managers.Camera.camera != null)
        {
            Managers.Camera.camera.RemoveCommandBuffer(UnityEngine.Rendering.CameraEvent.AfterImageEffects, blurCommand);
        }
    }

    /// <summary>
    /// Rebuilds the whole blur chain for the camera's current pixel size. It copies the frame into
    /// blurredGameplayTex and runs clearMaterial over the camera target. It then blurs down through
    /// uiBackgroundBlurIterations half-size temporaries, blurs back up, writes the result into
    /// blurredGameplayTex and publishes it. Only commands are recorded here; they run whenever the
    /// camera executes the buffer.
    /// </summary>
    void CreateBlurCommandForCurrentScreenSize()
    {
        // Clearing first stops a rebuild from appending a second blur chain to the buffer, which
        // stays attached to the camera.
        blurCommand.Clear();
        int[] tmpRenderIDs = new int[uiBackgroundBlurIterations];
        {
            int width = Managers.Camera.camera.pixelWidth;
            int height = Managers.Camera.camera.pixelHeight;

            blurCommandScreenSize = new Vector2Int(width, height);
            // The old texture is released and destroyed before a new one is allocated, so a resize
            // does not leave the previous texture alive.
            if (blurredGameplayTex != null)
            {
                //This should dispose the format too if necessary?
                blurredGameplayTex.Release();
                Destroy(blurredGameplayTex);
                blurredGameplayTex = null;
            }
            blurredGameplayTex = new RenderTexture(Managers.Camera.camera.pixelWidth, Managers.Camera.camera.pixelHeight, 0);
            blurredGameplayTex.name = "Blurred Gameplay Texture";
            blurredGameplayTex.autoGenerateMips = false;
            blurredGameplayTex.Create();
            Dev.Log("UIBlur", "Created primary blur texture:", Managers.Camera.camera.pixelWidth, "x", Managers.Camera.camera.pixelHeight, "success:", blurredGameplayTex.IsCreated());


            //Copy from camera target to a temporary texture with the ClearAlpha post effect
            blurCommand.Blit(BuiltinRenderTextureType.CameraTarget, blurredGameplayTex);
            // With a null source, the blit draws clearMaterial straight onto the camera target
            // after its contents were copied out.
            blurCommand.Blit(null, BuiltinRenderTextureType.CameraTarget, clearMaterial);

            RenderTargetIdentifier prevPassDest = new RenderTargetIdentifier(blurredGameplayTex);

            //These two are used in the loop and at the end, and should persist after the loop
            float alpha;
            float valueToContributeToTarget;

            // Downsample passes: _TexSize gets the source size before halving. For a 1920x1080
            // camera and 3 iterations, the temporaries are 960x540, 480x270 and 240x135, each
            // blurred from the level before.
            for (int i = 0; i < uiBackgroundBlurIterations; ++i)
            {
                //Rescale down
                blurCommand.SetGlobalVector("_TexSize", new Vector4(width, height, 0.0f, 0.0f));
                width /= 2;
                height /= 2;
                tmpRenderIDs[i] = Shader.PropertyToID("_TempBlur" + i);
                //Create temporary render target at half size
                blurCommand.GetTemporaryRT(tmpRenderIDs[i], width, height, 0, FilterMode.Bilinear);
                //Blit Primary to tmpRenderIDs[i] using postprocess blur at 1:1 then half resolution
                blurCommand.SetGlobalFloat("_Alpha", 1.0f);
                blurCommand.SetGlobalFloat("_Delta", 1.0f);
                blurCommand.Blit(prevPassDest, tmpRenderIDs[i], blurMaterial, 0);
                // Each pass reads the previous pass's output, starting from the full-size copy in
                // blurredGameplayTex.
                prevPassDest = tmpRenderIDs[i];
            }

            // alpha shrinks by a factor of 8 after each upsample, so the _Alpha passed as 1 -
            // alpha is 0.5, 0.9375 and then 0.9921875 across two upsamples and the final pass when
            // iterations is 3.
            alpha = .5f;
            //We've got texture data at successively lower resolutions in the temporary textures - we need to go backwards again
            //Start at the last temporary texture and work up to the primary render texture
            for (int i = uiBackgroundBlurIterations - 2; i >= 0; --i)
            {

                //Rescale up
                blurCommand.SetGlobalVector("_TexSize", new Vector4(width, height, 0, -0));
                blurCommand.SetGlobalFloat("_Alpha", 1 - alpha);
                blurCommand.SetGlobalFloat("_Delta", .5f);
                // The loop starts at index iterations-2 because the smallest temporary is the
                // first source. With 3 iterations, 240x135 blurs into 480x270, then that blurs
                // into 960x540, with _TexSize carrying the source size each time.
                blurCommand.Blit(prevPassDest, tmpRenderIDs[i], blurMaterial, 0);
                prevPassDest = tmpRenderIDs[i];
                width *= 2;
                height *= 2;
                alpha /= 8f;
            }

            //Final pass - output to the primary render texture
            blurCommand.SetGlobalVector("_TexSize", new Vector4(width, height, 0.0f, 0.0f));
            blurCommand.SetGlobalFloat("_Alpha", 1 - alpha);
            blurCommand.SetGlobalFloat("_Delta", .5f);
            // Reads the largest temporary and writes the full-size result into blurredGameplayTex;
            // with a single iteration the upsample loop is skipped, so this pass reads the only
            // temporary with _Alpha 0.5.
            blurCommand.Blit(prevPassDest, blurredGameplayTex, blurMaterial, 0);

            // UI background shaders can sample the blurred frame through the global
            // _BlurredGameplay name.
            blurCommand.SetGlobalTexture("_BlurredGameplay", blurredGameplayTex);

            //Release the temporary textures we were storing intermediate results in
            for (int i = 0; i < uiBackgroundBlurIterations; ++i)
            {
                // Temporaries are released at the end of the buffer and acquired again by the same
                // IDs each time it executes.
                blurCommand.ReleaseTemporaryRT(tmpRenderIDs[i]);
            }

        }
    }

    /// <summary>
    /// Called from every Update; any change in the camera's pixel size triggers a full rebuild,
    /// including a new blurredGameplayTex.
    /// </summary>
    void RecreateBlurCommandIfScreenSizeChanged()
    {
        if (new Vector2Int(Managers.Camera.camera.pixelWidth, Managers.Camera.camera.pixelHeight) != blurCommandScreenSize)
        {
            CreateBlurCommandForCurrentScreenSize();
        }
    }

    public void FullVisibility()
    {
        visibility = Visibility.allOn;
    }
    /// <summary>
    /// Switches only between photoMode and allOn, so leaving photo mode also drops a hideHUD or
    /// hideObjectives setting that was active before.
    /// </summary>
    public void TogglePhotoMode()
    {
        if (visibility == Visibility.photoMode)
        {
            visibility = Visibility.allOn;
        }
        else
        {
            visibility = Visibility.photoMode;
        }
    }

    /// <summary>
    /// Alpha changes only across the visible/hidden boundary. A panel at 0.4 stays at 0.4 when
    /// _visible is true and drops to 0 when it is false, while a panel at 0 jumps to 1 when shown.
    /// </summary>
    void SetPanelsVisible(IEnumerable<CanvasGroup> _panels, bool _visible)
    {
        foreach (var p in _panels)
        {
            if (p.alpha > 0 && !_visible)
            {
                p.alpha = 0;
            }
            else if (p.alpha <= 0 & _visible)
            {
                p.alpha = 1;
            }
        }
    }
    void Update()
    {
        RecreateBlurCommandIfScreenSizeChanged();
        // Menus, dialogue, game speech, a screenshot that hides the UI, or a level transition hide
        // the gameplay UI; the below-gameplay layer stays up only for dialogue or speech while the
        // screenshot is not hiding UI.
        if (Mode.AnyMenu() || Mode.Dialogue() || Mode.GameSpeech() || Managers.Screenshot.hideUI || Mode.LevelTransition())
        {
            gameplayUI.ChangeActive(false);
            belowGameplayUI.ChangeActive(!Managers.Screenshot.hideUI && (Mode.Dialogue() || Mode.GameSpeech()));
            on = false;
        }
        else
        {
            // Photo mode or the in-game menu keep both layers active but set on to false, which
            // hides the custom camera angle panel and stops the ability-button visibility refresh
            // below.
            on = !photoMode && !Mode.InGameMenu();
            gameplayUI.ChangeActive(true);
            belowGameplayUI.ChangeActive(true);

            customCameraAnglePanel.ChangeActive(on && Managers.Camera.cameraIsRotated);

            // Copied before the reset, so a signal raised later in this frame shows up on the next
            // Update.
            showHealthState = showHealthSignal;
            showHealthSignal = false;

            Dev.Log("ObjPanel", "Obj panel active?", instructionPanel.gameObject.activeInHierarchy, "Info panel active?", infoPanel.IsActive());
            SetPanelsVisible(objectivePanels, !hideObjectives);
            SetPanelsVisible(hudPanels, !hideHud);
            Managers.ConfidencePoints.UpdateGoalList();

        }

        // Hides the label once the timer set to 1 by ShowAnalyticsLabel completes.
        if (analyticsLabel.gameObject.activeInHierarchy && analyticsLabelTimer.Complete)
        {
            analyticsLabel.gameObject.SetActive(false);
        }

        healthPipPulseFader.Update();

        // While a unit is acting, the buttons keep their current visibility; otherwise each active
        // button is shown or hidden every frame according to its own ShouldHideButton.
        if (on && !Managers.Turn.GetUnitIsActing())
        {
            foreach (var ab in abilityButtons.ActiveItems)
            {
                ab.gameObject.ChangeActive(!ab.ShouldHideButton());
            }
        }
    }

    void LateUpdate()
    {
        // Second half of a rebuild started by StartRebuildingAbilityButtons; running in LateUpdate
        // lets the CreateButtonForAbility calls made during Update land before PoolStaleObjects.
        if (rebuildingAbilityButtons)
        {
            abilityButtons.PoolStaleObjects();
            rebuildingAbilityButtons = false;
        }

        // Each frame the confidence goal panel is active and in the hierarchy, its RectTransform
        // is broadcast under the "ConfidenceGoals" message.
        if (confidenceGoalPanel.IsActive() && confidenceGoalPanel.gameObject.activeInHierarchy)
        {
            Managers.Message.SendMessage("ConfidenceGoals", Managers.UI.confidenceGoalPanel.GetComponent<RectTransform>());
        }

    }

    public void InitializeInstructionsPanel()
    {
        instructionPanel.PlaySlideUpAnimation();
    }

    public void ShowTurnNumberPanel(int _count)
    {
        // The panel is activated before Show so that it is live when it receives the count.
        turnNumberPanel.gameObject.SetActive(true);
        turnNumberPanel.Show(_count);
    }
    public void ShowHealthSignal()
    {
        showHealthSignal = true;
    }

    /// <summary>
    /// The panel is parented under classPanelArea, where SetSelectedWizard later reorders it; big
    /// selects classPanelPrefab, otherwise smallClassPanelPrefab.
    /// </summary>
    public GameObject CreateClassPanelFor(Wizard _user, bool big)
    {
        var prefab = smallClassPanelPrefab;
        if (big)
        {
            prefab = classPanelPrefab;
        }

        var panel = Instantiate(prefab, classPanelArea.transform);
        panel.GetComponent<ClassPanel>().SetPerson(_user);
        return panel;
    }

    /// <summary>
    /// Rotates the panels so the selected wizard's panel comes first while the rest keep their
    /// cyclic order. With A, B, C, D and B selected, flip holds D, C, B, and each move to the front
    /// gives D A B C, then C D A B, then B C D A. With no match the index clamps to 0, so all four
    /// panels move, the order ends unchanged and selectedClassPanel keeps its old value.
    /// </summary>
    public void SetSelectedWizard(Wizard _wizard)
    {
        int selectedIndex = -1;
        int numChildren = classPanelArea.transform.childCount;
        for (int i = 0; i < numChildren; i++)
        {
            var panel = classPanelArea.transform.GetChild(i).GetComponent<ClassPanel>();
            if (panel != null && panel.myPerson == _wizard)
            {
                selectedIndex = i;
                selectedClassPanel = panel;
                break;
            }
        }
        // The transforms are collected before any are moved because SetAsFirstSibling shifts the
        // child indices.
        var flip = new List<Transform>();
        for (int i = numChildren - 1; i >= Math.Max(selectedIndex, 0); i--)
        {
            flip.Add(classPanelArea.transform.GetChild(i));
        }
        foreach (var f in flip)
        {
            f.SetAsFirstSibling();
        }
    }

    public TutorialBox CreateTutorialBox(TutorialBox _prefab, Transform _follow)
    {
        var box = Instantiate(_prefab, aboveGameplayUI).GetComponent<TutorialBox>();
        box.SetFollowing(_follow);
        return box;
    }

    public TutorialBox CreateUITutorialBox(TutorialBox _prefab, RectTransform _follow = null)
    {
        var box = Instantiate(_prefab, aboveGameplayUI).GetComponent<TutorialBox>();
        // A null _follow centres the box instead of tracking a UI element.
        if (_follow != null)
        {
            box.SetUITarget(_follow);
        }
        else
        {
            box.SetCentered();
        }
        return box;
    }

    public MinimizedTutorialBox CreateMinimizedTutorialBox(MinimizedTutorialBox _prefab)
    {
        // Instantiated without a parent; its RectTransform is handed to the events manager's
        // tutorial box container.
        var box = Instantiate(_prefab).GetComponent<MinimizedTutorialBox>();
        Managers.Events.AddItemToTutorialBoxContainer(box.GetComponent<RectTransform>());
        return box;
    }

    public AbilityButton GetButtonForAbility(AbilitySO _ability)
    {
        foreach (var container in abilityButtons.ActiveItems)
        {
            // Null-conditional access skips containers without a button; the first active match is
            // returned, and null means none was found.
            if (container?.button?.Ability == _ability)
            {
                return container.button;
            }
        }
        return null;
    }

    public void CreateButtonForAbility(AbilitySO _ability, Person _user)
    {
        var container = abilityButtons.GetInstance();
        // ShouldHideButton is checked only after SetAbility, so it sees the new ability and user.
        container.EnableObject();
        container.button.SetAbility(_ability, _user);
        if (container.ShouldHideButton())
        {
            container.gameObject.ChangeActive(false);
        }
    }

    /// <summary>
    /// Call this before a series of CreateButtonForAbility calls; the pooling of stale buttons
    /// waits for LateUpdate.
    /// </summary>
    public void StartRebuildingAbilityButtons()
    {
        abilityButtons.SwapActive();
        rebuildingAbilityButtons = true;
    }

    public void ClearAllAbilityButtons()
    {
        // Swaps and pools at once, and clears the flag so that a pending LateUpdate does not pool
        // a second time.
        abilityButtons.SwapActive();
        abilityButtons.PoolStaleObjects();
        rebuildingAbilityButtons = false;
    }
    public void ShowInfoPanel(string header, string content, string secondaryContent = null)
    {
        // The status items are prepared before the panel content is shown.
        infoPanel.statusItems.BeforeShowItem();
        infoPanel.ShowInfoPanel(header, content, secondaryContent);
    }

    public void ShowEnemyAbilityPanel(string header, string content)
    {
        enemyAbilityPanel.statusItems.BeforeShowItem();
        enemyAbilityPanel.ShowInfoPanel("Ability: " + header, content);
    }

    public HealthUI CreateHealthUI(TargetableObject _target)
    {
        // Health bars go under worldSpaceUI, while annotation panels go under
        // belowGameplayWorldSpaceUI.
        var healthUI = Instantiate(healthUIPrefab, worldSpaceUI).GetComponent<HealthUI>();
        healthUI.SetTarget(_target);
        return healthUI;
    }

    public AnnotationPanel CreateAnnotationPanel(ActiveObject _object)
    {
        var panel = Instantiate(annotationPanelPrefab, belowGameplayWorldSpaceUI).GetComponent<AnnotationPanel>();
        panel.SetOwner(_object);
        return panel;
    }

    /// <summary>
    /// By C# overload rules, calls with up to five arguments resolve to this overload, which never
    /// logs; passing _alsoLog needs the six-argument form below.
    /// </summary>
    public void ShowAnnotation(ActiveObject _object, string _text, StatusData _statusData, Sentiment _sentiment = Sentiment.neutral, bool _slideRight = true)
    {
        ShowAnnotation(_object, _text, _statusData, _sentiment, _slideRight, false);
    }

    public void ShowAnnotation(ActiveObject _object, string _text, StatusData _statusData, Sentiment _sentiment, bool _slideRight, bool _alsoLog = false)
    {
        AddAnnotationToPanel(_object.myAnnotations, _text, _statusData, _sentiment, _slideRight);
        if (_alsoLog)
        {
            // Logs the text with the object's display name in parentheses.
            Managers.Events.Log(_text, "(" + _object.displayName + ")");
        }
    }

    public void ShowAnnotation(Vector3 _worldPosition, string _text, StatusData _statusData, Sentiment _sentiment = Sentiment.neutral, bool _slideRight = true)
    {
        // Each call creates a new panel pinned at the world position instead of using an object's
        // own annotation panel.
        var panel = Instantiate(annotationPanelPrefab, belowGameplayWorldSpaceUI).GetComponent<AnnotationPanel>();
        panel.SetPosition(_worldPosition);
        AddAnnotationToPanel(panel, _text, _statusData, _sentiment, _slideRight);
    }

    public void ShowAnnotationFor(ActiveObject _object, string _text, StatusData _statusData, float duration, Sentiment _sentiment = Sentiment.neutral, bool _slideRight = true)
    {
        var annotation = AddAnnotationToPanel(_object.myAnnotations, _text, _statusData, _sentiment, _slideRight);
        // lifetime is set only when an annotation came back.
        if (annotation != null)
        {
            annotation.lifetime = duration;
        }
    }

    Annotation AddAnnotationToPanel(AnnotationPanel _panel, string _text, StatusData _statusData, Sentiment _sentiment, bool _slideRight)
    {
        // Any sentiment other than positive or negative gets the neutral colour.
        Color col = neutralAnnotation;
        if (_sentiment == Sentiment.positive)
        {
            col = positiveAnnotation;
        }
        else if (_sentiment == Sentiment.negative)
        {
            col = negativeAnnotation;
        }
        var annotation = Instantiate(annotationPrefab, _panel.transform).GetComponent<Annotation>();
        annotation.SetContent(_text, col, _statusData);
        annotation.slideRight = _slideRight;
        return annotation;
    }

    public void ShowAnalyticsLabel()
    {
        analyticsLabel.gameObject.SetActive(true);
        analyticsLabelTimer.SetTimer(1);
    }

    public void ShowConfidenceGoalTutorialPopup()
    {
        Dev.Log("PopupCalled", "Popup called");
        // Keeps at most one tracked popup: the previous one is destroyed, and the new one is
        // created under this object and set to track the confidence goal panel.
        if (currentTutorialPopup != null)
        {
            Destroy(currentTutorialPopup.gameObject);
        }
        currentTutorialPopup = Instantiate(confidenceGoalTutorialPopupPrefab, transform).GetComponent<TutorialPopup>();
        currentTutorialPopup.TrackThis(confidenceGoalPanel.GetComponent<RectTransform>(), 240);
    }

    public void EnableTutorialPopupButton()
    {
        // Without a current popup, the call does nothing.
        if (currentTutorialPopup != null)
        {
            currentTutorialPopup.buttonEnabled = true;
        }
    }

}
