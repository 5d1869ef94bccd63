/*
 * Shows one-off tutorial popups when gameplay and UI messages arrive, and remembers which ones the
 * player has dismissed across saves and scenes. Each message handler passes a tutorial ID, a
 * prefab and a target to one of two create methods. Those methods skip any ID that is already on
 * screen or already dismissed. Otherwise they build the box and its minimized counterpart and
 * record the box by ID. The dismissed IDs are written and read through the save interface, and
 * ClearAll tears down everything currently shown.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using Wizards.SaveSystem;
using Wizards.UI;
using Wizards.People;

public class TutorialBoxManager : PermanentProgressBehaviour, ISaveableComponent {

	/// <summary>
	/// One prefab per tutorial; each message handler below picks its own. The minimized prefab is
	/// paired with every box and with the commentary player.
	/// </summary>
	public MinimizedTutorialBox minimizedTutorialBoxPrefab;
	public TutorialBox heavyPenetrationPrefab;
	public TutorialBox neutralisedWizardPrefab;
	public TutorialBox manaDrainBomberPrefab;
	public TutorialBox chaserPrefab;
	public TutorialBox alarmOutcomePrefab;
	public TutorialBox confidenceGoalsPrefab;
	public TutorialBox dreamDallPrefab;
	public TutorialBox mildfirePrefab;
	public TutorialBox dallIsFriendlyPrefab;
	public TutorialBox seerPoisonedPrefab;
	public TutorialBox livSwapPrefab;
	public TutorialBox livDeathClonePrefab;
	public TutorialBox controlsPrefab;
	public TutorialBox swapFormsPrefab;
	public TutorialBox anxietyDreamPrefab;
	public TutorialBox freeMovementPrefab;

	[Header("Screen Placement")]
	public float topSideClearance = 0.1f;
	/// <summary>
	/// Keeps values serialized under the old field name, so existing scenes and prefabs don't reset
	/// to the default.
	/// </summary>
	[FormerlySerializedAs("bottomClearance")]
	public float otherSideClearance = 0.2f;

	public CommentaryPlayerBox commentaryPlayerPrefab;

	/// <summary> references to tutorial boxes that have been shown, mapped by ID </summary>
	private Dictionary<string,TutorialBox> existingBoxes;
	/// <summary> IDs of tutorial boxes that have been dismissed in the past </summary>
	private HashSet<string> dismissedTutorialIDs;
	private CommentaryPlayerBox existingCommentaryPlayer;

	public override string SaveName {
		get {
			return "TutorialPopupManager";
		}
	}

	/// <summary>
	/// Both collections must exist before any message handler runs, because every create path reads
	/// them.
	/// </summary>
	protected override void Awake() {
		base.Awake();
		existingBoxes = new Dictionary<string,TutorialBox>();
		dismissedTutorialIDs = new HashSet<string>();
		existingCommentaryPlayer = null;
		hideAllTutorialBoxes = false;
		// Kept across scenes with the dismissals it saves: it listens on each scene's messages as the scene loads.
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += (_scene, _mode) => { if (_mode == UnityEngine.SceneManagement.LoadSceneMode.Single) { OnDisable(); OnEnable(); } };
	}

	/// <summary>
	/// Every subscription here is mirrored in OnDisable with the same name, payload type and
	/// handler. A new message must be added to both, or the scene-load re-subscription will leave
	/// stale or duplicate listeners.
	/// </summary>
	private void OnEnable() {
		Managers.Message.StartListening<Wizard>("HeavyPenetration", OnHeavyPenetration);
		Managers.Message.StartListening<Person>("NeutralisedWizard", OnNeutralisedWizard);
		Managers.Message.StartListening<Person>("ManaDrainBomber", OnManaDrainBomber);
		Managers.Message.StartListening<Person>("ChaserPlan", OnChaserPlan);
		Managers.Message.StartListening<Person>("TargettingAlarm", OnTargettingAlarm);
		Managers.Message.StartListening<Person>("OnMildfire", OnMildfire);
		Managers.Message.StartListening<Wizard>("DallArrives", OnDallArrive);
		Managers.Message.StartListening<Wizard>("SeerPoisoned", OnSeerPoisoned);
		Managers.Message.StartListening<Wizard>("HasSwapFormsAbility", OnHasSwapForms);
		Managers.Message.StartListening<Wizard>("FreeMovement", OnFreeMovement);
		Managers.Message.StartListening<GameObject>("LivSwap", OnLivSwap);
		Managers.Message.StartListening<GameObject>("LivDeathClone", OnLivDeathClone);
		Managers.Message.StartListening<RectTransform>("ConfidenceGoals", OnConfidenceGoals);
		Managers.Message.StartListening<RectTransform>("DreamDallClassPanel", OnDreamDallClassPanel);
		Managers.Message.StartListening<RectTransform>("ShowControls", OnShowControls);
		Managers.Message.StartListening("AnxietyDreamStart", OnAnxietyDreamStart);
	}

	private void OnDisable() {
		Managers.Message.StopListening<Wizard>("HeavyPenetration", OnHeavyPenetration);
		Managers.Message.StopListening<Person>("NeutralisedWizard", OnNeutralisedWizard);
		Managers.Message.StopListening<Person>("ManaDrainBomber", OnManaDrainBomber);
		Managers.Message.StopListening<Person>("ChaserPlan", OnChaserPlan);
		Managers.Message.StopListening<Person>("TargettingAlarm", OnTargettingAlarm);
		Managers.Message.StopListening<Person>("OnMildfire", OnMildfire);
		Managers.Message.StopListening<Wizard>("DallArrives", OnDallArrive);
		Managers.Message.StopListening<Wizard>("SeerPoisoned", OnSeerPoisoned);
		Managers.Message.StopListening<Wizard>("HasSwapFormsAbility", OnHasSwapForms);
		Managers.Message.StopListening<Wizard>("FreeMovement", OnFreeMovement);
		Managers.Message.StopListening<GameObject>("LivSwap", OnLivSwap);
		Managers.Message.StopListening<GameObject>("LivDeathClone", OnLivDeathClone);
		Managers.Message.StopListening<RectTransform>("ConfidenceGoals", OnConfidenceGoals);
		Managers.Message.StopListening<RectTransform>("DreamDallClassPanel", OnDreamDallClassPanel);
		Managers.Message.StopListening<RectTransform>("ShowControls", OnShowControls);
		Managers.Message.StopListening("AnxietyDreamStart", OnAnxietyDreamStart);
	}

	/// <summary>
	/// The tutorial IDs passed by handlers don't always match the message names, for example
	/// HeavyPenetration uses "SaturatingFire". Saved dismissals are stored by ID, so changing an ID
	/// makes an already-dismissed tutorial show again.
	/// </summary>
	private void OnLivDeathClone(GameObject _liv) {
		CreateTutorialBox("LivDeathClone", livDeathClonePrefab, _liv.transform);
	}

	private void OnSeerPoisoned(Wizard _target) {
		CreateTutorialBox("SeerPoisoned", seerPoisonedPrefab, _target.transform);
	}

	private void OnHasSwapForms(Wizard _target) {
		CreateTutorialBox("SwapForms", swapFormsPrefab, _target.transform);
	}

	private void OnLivSwap(GameObject _liv) {
		CreateTutorialBox("LivSwap", livSwapPrefab, _liv.transform);
	}

	private void OnDallArrive(Wizard _target) {
		CreateTutorialBox("DallArrives", dallIsFriendlyPrefab, _target.transform);
	}

	private void OnHeavyPenetration(Wizard _target) {
		CreateTutorialBox("SaturatingFire", heavyPenetrationPrefab, _target.transform);
	}

	private void OnFreeMovement(Wizard _target) {
		CreateTutorialBox("FreeMovement", freeMovementPrefab, _target.transform);
	}

	private void OnNeutralisedWizard(Person _target) {
		CreateTutorialBox("NeutralisedWizard", neutralisedWizardPrefab, _target.transform);
	}

	private void OnManaDrainBomber(Person _target) {
		CreateTutorialBox("ManaDrainBomber", manaDrainBomberPrefab, _target.transform);
	}

	private void OnChaserPlan(Person _target) {
		CreateTutorialBox("Chaser", chaserPrefab, _target.transform);
	}

	private void OnTargettingAlarm(Person _target) {
		CreateTutorialBox("OfficerAlarmOutcome", alarmOutcomePrefab, _target.transform);
	}

	private void OnConfidenceGoals(RectTransform _rectTra) {
		CreateUITutorialBox("ConfidenceGoals", confidenceGoalsPrefab, _rectTra);
	}

	private void OnMildfire(Person _person) {
		// This is the only tutorial whose creation is deferred. The duplicate and dismissed checks
		// run only after the wait, so two quick Mildfire messages both wait, and the second is
		// then dropped by the ID guard.
		StartCoroutine(CreateTutorialBoxWhenNoUnitsActing("OnMildfire", mildfirePrefab, _person.transform));
	}

	private void OnDreamDallClassPanel(RectTransform _rectTra) {
		CreateUITutorialBox("DreamDallClassPanel", dreamDallPrefab, _rectTra);
	}

	private void OnShowControls(RectTransform _rectTra) {
		CreateUITutorialBox("Controls", controlsPrefab, _rectTra);
	}

	private void OnAnxietyDreamStart() {
		// No target is passed, so the UI box is created with a null RectTransform.
		CreateUITutorialBox("AnxietyDream", anxietyDreamPrefab);
	}

	private IEnumerator CreateTutorialBoxWhenNoUnitsActing(string _id, TutorialBox _prefab, Transform _target) {
		// Polls once per frame until the turn manager's counter reaches at least 3. If it is
		// already 3 or more, the box is created in the same frame the coroutine starts.
		while (Managers.Turn.framesSinceLastUnitActed < 3) {
			yield return null;
		}
		CreateTutorialBox(_id, _prefab, _target);
	}

	/// <summary>
	/// While true, both create methods return before building anything. In this class it is only
	/// ever set, to false, in Awake.
	/// </summary>
	private bool hideAllTutorialBoxes;

	private void CreateTutorialBox(string _id, TutorialBox _prefab, Transform _target) {
		// The guard ensures that existingBoxes.Add below never sees a duplicate key, which would
		// throw.
		if (hideAllTutorialBoxes || existingBoxes.ContainsKey(_id) || dismissedTutorialIDs.Contains(_id)) {
			return;
		}
		// Runs before the box is built, so the camera may move to give the world target room on
		// screen.
		CenterOnPosition(_target.position);
		TutorialBox newBox = Managers.UI.CreateTutorialBox(_prefab, _target);
		MinimizedTutorialBox newMinimized = Managers.UI.CreateMinimizedTutorialBox(minimizedTutorialBoxPrefab);
		// The ID is stored on the box and used as the dictionary key. One box per ID exists until
		// ClearAll empties the dictionary.
		newBox.tutorialID = _id;
		newBox.SetMinimizedBox(newMinimized);
		existingBoxes.Add(_id, newBox);
	}

	/// <summary>
	/// Same flow as CreateTutorialBox, but without camera recentering, because the target is a UI
	/// RectTransform or null.
	/// </summary>
	private void CreateUITutorialBox(string _id, TutorialBox _prefab, RectTransform _target = null) {
		if (hideAllTutorialBoxes || existingBoxes.ContainsKey(_id) || dismissedTutorialIDs.Contains(_id)) {
			return;
		}
		TutorialBox newBox = Managers.UI.CreateUITutorialBox(_prefab, _target);
		MinimizedTutorialBox newMinimized = Managers.UI.CreateMinimizedTutorialBox(minimizedTutorialBoxPrefab);
		newBox.tutorialID = _id;
		newBox.SetMinimizedBox(newMinimized);
		existingBoxes.Add(_id, newBox);
	}

	/// <summary>
	/// Lazily creates a single shared commentary player under the above-gameplay UI and returns the
	/// same instance on later calls. After ClearAll resets the field to null, the next call builds
	/// a new one.
	/// </summary>
	public CommentaryPlayerBox CreateCommentaryPlayerBox() {
		if (existingCommentaryPlayer == null) {
			CommentaryPlayerBox newObj = Instantiate(commentaryPlayerPrefab, Managers.UI.aboveGameplayUI);
			existingCommentaryPlayer = newObj.GetComponent<CommentaryPlayerBox>();
			existingCommentaryPlayer.Initialize();
			MinimizedTutorialBox newMinimized = Managers.UI.CreateMinimizedTutorialBox(minimizedTutorialBoxPrefab);
			existingCommentaryPlayer.SetMinimizedBox(newMinimized);
		}
		return existingCommentaryPlayer;
	}

	/// <summary> center the camera, making sure there's enough space for the tutorial box to appear </summary>
	public void CenterOnPosition(Vector3 _position) {
		Vector2 normPos = Managers.Camera.GetNormalizedScreenPosition(_position);
		if (normPos.x < otherSideClearance || normPos.x > 1f - otherSideClearance || normPos.y < otherSideClearance || normPos.y > 1f - topSideClearance) {
			Managers.Camera.SetCameraLookPosition(_position, false);
		}
	}

	/// <summary>
	/// Adding an ID that is already present changes nothing in the set, but progress is saved again
	/// either way. The box on screen is not removed here.
	/// </summary>
	public void DismissTutorial(string _tutorialID) {
		dismissedTutorialIDs.Add(_tutorialID);
		Managers.Save.SaveProgressData();
	}

	/// <summary>
	/// Each object is deactivated before Destroy because Unity defers destruction to the end of the
	/// frame, and this hides it at once. The null checks skip boxes that were already destroyed
	/// elsewhere.
	/// </summary>
	public void ClearAll() {
		foreach (TutorialBox box in existingBoxes.Values) {
			if (box != null) {
				if (box.minimizedBox != null) {
					box.minimizedBox.gameObject.SetActive(false);
					Destroy(box.minimizedBox.gameObject);
				}
				box.gameObject.SetActive(false);
				Destroy(box.gameObject);
			}
		}
		// Emptying the dictionary lets the same tutorials appear again later, unless they were
		// dismissed.
		existingBoxes.Clear();

		if (existingCommentaryPlayer != null && existingCommentaryPlayer.minimizedBox != null) {
			existingCommentaryPlayer.minimizedBox.gameObject.SetActive(false);
			Destroy(existingCommentaryPlayer.minimizedBox.gameObject);
			existingCommentaryPlayer.gameObject.SetActive(false);
			Destroy(existingCommentaryPlayer.gameObject);
		}
		existingCommentaryPlayer = null;
	}

	public void SaveData(IDataBlockRecorder _writer) {
		// Each dismissed ID becomes one entry in a "tutorialID" list. An empty set writes no
		// entries, which is why LoadData checks that the key exists.
		foreach (string id in dismissedTutorialIDs) {
			_writer.WriteListData("tutorialID", id);
		}
	}

	public void LoadData(DataBlock _data) {
		// Clearing first makes loading replace the in-memory dismissals rather than merge with
		// them.
		dismissedTutorialIDs.Clear();
		if (_data.ContainsKey("tutorialID")) {
			DataList ids = _data.FindList("tutorialID");
			foreach (string id in ids) {
				dismissedTutorialIDs.Add(id);
			}
		}
	}

	public void FinishLoadingData() {}

	public override void ClearSaveData() {
		// Only the dismissal record is reset. Boxes already on screen stay until ClearAll.
		dismissedTutorialIDs.Clear();
	}

}
