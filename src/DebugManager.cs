using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Developer tooling. It works out whether developer mode is on, reads debug hotkeys each frame and
/// keeps an averaged frame rate. It draws either a state console or an error counter with IMGUI.
/// Awake hooks Unity's log stream, so errors and exceptions are counted, can beep and, in builds,
/// can end the game.
/// </summary>
public class DebugManager : MonoBehaviour
{
	/// <summary>
	/// Nothing in this class sets this, so it stays false unless changed elsewhere.
	/// </summary>
	public bool releaseModeOverride { get; private set; } = false;
	[Header("Toggles")]
	bool developerModeOverride = false;
	public string tempLogChannel;
	public bool showCursorCoords = false;
	bool showDebugConsole = false;
	bool showErrorWarning = false;
	/// <summary>
	/// Weight of the newest frame in the frame-rate average. At 0.02, about the last 50 frames
	/// dominate.
	/// </summary>
	static readonly float movingAverageCoef = 0.02f;
	public GUIStyle debugBox;
	int errorLogCount = 0;
	int exceptionCount = 0;
	private AudioSource audioSource;
	private Timer errorAudioTimer;
	private float movingAverageFrameRate;	// An exponentially averaged frame rate

	#region Controls
	public bool DeveloperMode()
	{
		// The developer override beats the release override, and with neither set, developer mode
		// follows whether the game runs in the editor.
		if (developerModeOverride)
			return true;
		if (releaseModeOverride)
			return false;
		return Application.isEditor;
	}

	public bool DevModeInEditor()
	{
		// True only in the editor with no release override, even if the developer hotkey is on.
		return DeveloperMode() && !releaseModeOverride && Application.isEditor;
	}

	void Awake()
	{
		audioSource = GetComponent<AudioSource>();
		Application.logMessageReceived += HandleErrorLog;
		errorLogCount = 0;
		exceptionCount = 0;
		errorAudioTimer = new Timer(true, -1); // it's already complete upon awakening, so the first error can make a sound
	}

	void Update()
	{
		// Wait until all singletons are done being initialized
		if (Managers.Input == null || Managers.Control == null)
		{
			return;
		}

		if (Managers.Input.ControlDown("ToggleDevMode"))
		{
			// The toggle hotkey works in any mode, since developer mode may be off when it is
			// pressed.
			developerModeOverride = !developerModeOverride;
			Dev.Log("DevMode", "Dev mode overide: ", developerModeOverride);
		}

		if (DeveloperMode())
		{
			if (Managers.Input.ControlDown("ToggleShowCoords"))
			{
				showCursorCoords = !showCursorCoords;
			}

			// In game mode, this marks every confidence goal of the level complete, then saves
			// progress.
			if (Mode.Game() && Managers.Level.confidenceGoals.Any() && Managers.Input.ControlDown("CompleteConfGoals"))
			{
				foreach(var goal in Managers.Level.confidenceGoals)
				{
					Managers.ConfidencePoints.DeveloperCompleteGoal(goal);
				}

				if (Managers.Level.InFlashback && Managers.Level.currentFile.IsOfficial() && Managers.Stage.stageList.FindStageByLevel(Managers.Level.currentFile) == null)
                {
					// This is a dream level that has no actual stage. We need to complete it black-congratulations style.
					Managers.ConfidencePoints.CompletedDreamLevel(Managers.Level.currentFile);
                }

				Managers.Save.SaveProgressData();
			}

			if (Managers.Input.ControlDown("ToggleDevConsole"))
			{
				// The console and the error warning exclude each other. Opening one closes the
				// other.
				showDebugConsole = !showDebugConsole && DeveloperMode();
				if (showDebugConsole)
					showErrorWarning = false;
			}
			
			if (Managers.Input.ControlDown("ToggleErrorWarning"))
			{
				showErrorWarning = !showErrorWarning;
				if (showErrorWarning)
					showDebugConsole = false;
			}
		}
		float currentFrameRate = 1.0f / Time.unscaledDeltaTime;
		// Exponential moving average. Example: an average of 60 with a 30 fps frame gives 60 ×
		// 0.98 + 30 × 0.02 = 59.4.
		movingAverageFrameRate = movingAverageFrameRate * (1.0f - movingAverageCoef) + currentFrameRate * movingAverageCoef;
	}
	#endregion Controls

	#region GUI
	void OnGUI()
	{
		if (showDebugConsole)
		{
			// The console wins if both flags were somehow set.
			ShowDebugConsole();
		}
		else if (showErrorWarning)
		{
			ShowErrorWarning();
		}
	}

	void ShowDebugConsole()
	{
		// Layout is done in a 1080-high virtual space, never scaled below 1. Example: a 2160-pixel
		// screen gives scale 2, so the 400-unit panel is 800 pixels wide.
		float scale = Mathf.Max(1.0f, Screen.height / 1080.0f);
		Vector3 normalScale = new Vector3(scale, scale, 1);
		GUI.matrix = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, normalScale);

		float screenWidth = Screen.width / scale;
		float screenHeight = Screen.height / scale;
		int areaWidth = 400;

		// The panel is pinned to the right edge, full height, and extends 5 units past the top and
		// right.
		using (new GUILayout.AreaScope(new Rect(screenWidth - areaWidth, -5, areaWidth + 5, screenHeight)))
		using (new GUILayout.VerticalScope(debugBox))
		{
			String currentStage = Managers.Stage.currentStage == null ? "<null>" : Managers.Stage.currentStage.DebugString();
			String menuMode = "<none>";
			String extraInfo = "";
			if (Mode.InGameMenu())
			{
				menuMode = Managers.InGameMenu.MenuMode.ToString();
				extraInfo = "\nRestore Mode: " + Bold(Managers.InGameMenu.restoreMode);
			}
			else if (Mode.MenuScene())
			{
				var mainMenu = UnityEngine.Object.FindObjectOfType<Wizards.UI.MainMenuScene>();
				if (mainMenu != null)
				{
					menuMode = mainMenu.MenuMode.ToString();
				}
			}

			// 1048576 bytes per megabyte.
			float memoryMB = GC.GetTotalMemory(false) / 1048576.0f;

			String levelName = "<none>";
			if (Managers.Analytics.CanSendLevelMetric)
                levelName = Managers.Level.currentFile.MetricName;
			else if (Managers.Analytics.CanSendRecipeMetric)
				levelName = Managers.Analytics.GetRecipeMetricName(Managers.Level.currentFile);

			GUILayout.Label(
				"Time: " + Bold(Time.realtimeSinceStartup.ToString("0.0")) + "s" +
				" Frame: " + Bold(Time.frameCount) +
				" TimeScale: " + Bold(Time.timeScale.ToString("0.00")) + "x" +
				"\nFrame Rate: " + movingAverageFrameRate.ToString("0") +

				"\nMemory Usage: " + memoryMB.ToString("0.00") + "mb" +

				"\n\nResolution: " + Bold(Screen.currentResolution) + " " + Bold(Screen.fullScreenMode) +
				"\nVSync Count: " + Bold(QualitySettings.vSyncCount) +

				"\n\nRunning on SteamDeck: " + Bold(Managers.Steam.RunningOnSteamdeck) +

				"\n\nMode.mode: " + Bold(Mode.mode) + " " + extraInfo +
				"\nMenu mode: " + Bold(menuMode) +
				"\nSpecial Menu Scene: " + Bold(Managers.InGameMenu.inSpecialMenuScene) + 

				"\nClickPriority: " + Bold(Managers.ClickPriority.Current) +

				"\nManagers.Turn.state: " + Bold(Managers.Turn.state) +
				"\nManagers.Turn.GetUnitIsActing " + Bold(Managers.Turn.GetUnitIsActing()) +
				"\n\nStage: " + Bold(currentStage) +
				"\nStage Type: " + Bold(Managers.Stage.loadedStageType) +
				"\nIncomplete Meta-Menu: " + Bold(Managers.Stage.incompleteMetaMenuStage) +
				"\nLevel: " + Bold(Managers.Level.currentFile.DebugString()) +
				"\nLevel Metric Name: " + Bold(levelName) +
				"\nLevel Return Mode: " + Bold(Managers.Level.returnMode) +
				"\nUsing Temp Perks: " + Bold(Managers.Perks.UseTemporaryPerks ? "Yes" : "No") +
				"\nScene: " + Bold(SceneManager.GetActiveScene().path) +
				"\nDialogMetricName: " + Bold(Managers.Analytics.GetDialogMetricName()) +
				"\n\nMusic: " + Bold(Managers.Music.PlayingClipName) +
				"\n\nLevel Time: " + Bold(Managers.Level.stats?.LevelTimeString) +
				"\nRestart Count: " + Bold(Managers.Level.stats?.restartCount) +
				"\n\nText Input Mode: " + Bold(Managers.Control.TextInputMode ? "Yes" : "No"),



				GUILayout.ExpandWidth(true)
			);
		}
	}

	void ShowErrorWarning()
	{
		float scale = Mathf.Max(1.0f, Screen.height / 1080.0f);
		Vector3 normalScale = new Vector3(scale, scale, 1);
		GUI.matrix = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, normalScale);

		float screenWidth = Screen.width / scale;
		float screenHeight = Screen.height / scale;
		// The error counter uses a narrower 200-unit panel at the same scale and position rule.
		int areaWidth = 200;

		using (new GUILayout.AreaScope(new Rect(screenWidth - areaWidth, -5, areaWidth + 5, screenHeight)))
		using (new GUILayout.VerticalScope(debugBox))
		{

			string str = Bold(String.Format("Errors: {0}     Exceptions: {1}", errorLogCount, exceptionCount));
			// The text turns red while the error sound's 5-unit cooldown is running, which flags a
			// recent error.
			if (!errorAudioTimer.Complete)
				str = Dev.TextInColour(str, Color.red);

			GUILayout.Label(str);
		}
	}
	#endregion

	/// <summary>
	/// Called for every Unity log message. Only Error and Exception are counted; warnings, asserts
	/// and plain logs are ignored.
	/// </summary>
	void HandleErrorLog(String logString, String stackTrace, LogType type)
	{
		if (type == LogType.Error)
		{
			errorLogCount++;
			PlayErrorSound();
		}
		else if (type == LogType.Exception)
		{
			exceptionCount++;
			PlayErrorSound();

			// If Unity itself throws bad exceptions that we can't recover from, we need to just quit the game.
			// We signal this to ourselves by looking for this text
			// We never want this to happen in the editor so we skip this check if we're running there.
			// Note that it will still quit-on-exception if we run the game in a build.
			if (logString.StartsWith("WizardsUnrecoverableException: ") && !Application.isEditor)
			{
				Application.Quit(1); // Indicate an error on quit
			}
		}
	}

	void PlayErrorSound()
	{
		// Beeps only while the error warning is shown and the cooldown has completed. It then
		// re-arms the timer with 5, so a burst of errors makes one sound.
		if (showErrorWarning && audioSource != null && errorAudioTimer.Complete)
		{
			audioSource.Play();
			errorAudioTimer.SetTimer(5);
		}
	}

	static String Bold(String _in)
	{
		return "<b>" + CheckNull(_in) + "</b>";
	}

	/// <summary>
	/// CheckNull returns a string, so this forwards to the string overload. A null object prints as
	/// "&lt;null&gt;".
	/// </summary>
	static String Bold(object _in)
	{
		return Bold(CheckNull(_in));
	}

	static String CheckNull(object _in)
	{
		return _in == null ? "<null>" : _in.ToString();
	}

	/// <summary>
	/// Logs the managed heap size in bytes and megabytes, plus pool sizes, under the "Diagnostics"
	/// channel.
	/// </summary>
	void LogDiagnostics()
	{
		String group = "Diagnostics";
		long totalMemoryBytes = GC.GetTotalMemory(false);
		float memoryMB = totalMemoryBytes / 1048576.0f;

		Dev.Log(group, "Total Memory Used:", totalMemoryBytes, "(", memoryMB.ToString("0.00"), "mb )");
		Managers.Pool.LogPoolSizes(group);
	}

}
