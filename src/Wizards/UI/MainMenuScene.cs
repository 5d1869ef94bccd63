/*
 * Runs the main menu scene. It owns the stack of menu modes, moves the camera between a default
 * and a zoomed pose to match the active panel, plays the seer seal, rune and door-breach effects,
 * and fades the scene in on start. Start builds the panel set before StartRoutine runs, and Update
 * reads that state each frame. MoveCamera, PlayZoom and PlayZoomOutIn each stop every coroutine on
 * this component first; the breach sequence ends by calling the supplied action.
 */
using System.Collections.Generic;
using System.Collections;
using TMPro;
using UnityEngine;

namespace Wizards.UI
{
	public class MainMenuScene : MonoBehaviour
	{
		/// <summary>
		/// Menu modes in which the seer holds the seal and the rune plays; the breach animation
		/// mode is included so the seal stays up during the zoom.
		/// </summary>
		static HashSet<MenuMode> breachModes = new HashSet<MenuMode>() { MenuMode.play, MenuMode.newGame, MenuMode.newGameDifficulty, MenuMode.missionSelect, MenuMode.workshopLevels, MenuMode.menuSceneBreachAnim };

		public MainMenuButton quitButton;
		public GameObject specialEditionBust;

		[Header("Breach Animation")]
		public Animator SeerAnimator;
		public GameObject doorClosed;
		public GameObject doorBroken;
		public ParticleSystem breachParticles;
		public ParticleSystem runeParticles;
		public AudioClip runeSound;
		public AudioClip breachSound;

		[Header("Camera")]
		public Transform cameraTransform;
		public Transform cameraZoomLocation;
		public AnimationCurve cameraMoveCurve;
		public float cameraMoveTime;
		private Vector3 defaultCameraPosition;
		private Quaternion defaultCameraRotation;
		private bool cameraZoomed;

		[Header("ContextMessage")]
		public GameObject contextPanel;
		public TextMeshProUGUI contextLabel;

		private MenuPanels panels;
		private Coroutine delayRuneRoutine;
		private bool showRune;

		public MenuMode MenuMode { get { return panels.menuMode; } }
		public bool mainMenuLoaded { get; private set; }


		public MainMenuPanel mainPanel { get; private set; }
		public ControlOptionsPanel controlOptionsPanel { get; private set; }
		public RebindControlsPanel rebindPanel { get; private set; }
		public DifficultyOptionsPanel difficultyPanel { get; private set; }
		public ChapterSelectPanel chapterSelectPanel { get; private set; }


		private void Awake()
		{
			// Registers itself so MenuHelper can route menu calls here while in the menu scene.
			MenuHelper.mainMenu = this;

			defaultCameraPosition = cameraTransform.position;
			defaultCameraRotation = cameraTransform.rotation;
			cameraZoomed = false;
			showRune = false;
			mainMenuLoaded = false;

			specialEditionBust.gameObject.SetActive(false);
		}


		private void Start()
		{
			quitButton.AssignAction(OnQuitClick);

			// Inactive children are included so hidden panels are still managed; a launch mode
			// other than main is pushed over the main root.
			panels = new MenuPanels(GetComponentsInChildren<AbstractMenuPanel>(true));
			if (Managers.Stage != null && Managers.Stage.mainMenuLaunchMode != MenuMode.main)
			{
				panels.PushMenuMode(Managers.Stage.mainMenuLaunchMode);
			}

			mainPanel = GetComponentInChildren<MainMenuPanel>(true);
			controlOptionsPanel = GetComponentInChildren<ControlOptionsPanel>(true);
			rebindPanel = GetComponentInChildren<RebindControlsPanel>(true);
			difficultyPanel = GetComponentInChildren<DifficultyOptionsPanel>(true);
			chapterSelectPanel = GetComponentInChildren<ChapterSelectPanel>(true);

			Mode.ChangeToMenuScene();

			StartCoroutine(StartRoutine());
		}


		private IEnumerator StartRoutine()
		{
			if (this.MenuMode == MenuMode.workshopLevels)
			{
				// Workshop levels open already zoomed: the pose is snapped and cameraZoomed set so
				// Update does not animate toward it.
				cameraTransform.position = cameraZoomLocation.position;
				cameraTransform.rotation = cameraZoomLocation.rotation;
				cameraZoomed = true;
			}
			yield return null;

			Managers.Perks.ClearTemporaryPerks();
			// MainMenuWizard waits on this flag before checking unlocks.
			mainMenuLoaded = true;

			// Delay this because the un/subscribe code doesn't work otherwise
			yield return new WaitForSecondsRealtime(0.5f);
			// Launch the Analytics Consent screen if it's the first time or has a policy update
			if (Managers.InGameMenu != null && Wizards.Analytics.AnalyticsManager.analyticsEnabledInBuild)
			{
				// With no consent choice or outdated data loaded, the privacy screen becomes the
				// root mode and the camera snaps zoomed; it shows only while no mode is pushed.
				if (Managers.Analytics.dataCollectionStatus == Wizards.Analytics.AnalyticsManager.DataCollectionStatus.none || Managers.Progress.LoadedOutdatedVersion())
				{
					panels.defaultMenuMode = MenuMode.privacyFirstLaunch;
					cameraTransform.position = cameraZoomLocation.position;
					cameraTransform.rotation = cameraZoomLocation.rotation;
					cameraZoomed = true;
				}
			}

			yield return null;
			Managers.Fade.FadeIn(-1f);
		}


		private void Update()
		{
			panels.Update();
			if (panels.ActivePanel != null)
			{
				if (string.IsNullOrEmpty(panels.ActivePanel.ContextMessage))
				{
					contextPanel.SetActive(false);
				}
				else
				{
					contextLabel.text = panels.ActivePanel.ContextMessage;
					contextPanel.SetActive(true);
				}

				// MoveCamera sets cameraZoomed at once, so a move starts only on the frame the
				// wanted zoom changes.
				if (panels.ActivePanel.mainMenuZoom != cameraZoomed)
				{
					MoveCamera(panels.ActivePanel.mainMenuZoom);
				}
			}

			// Seer seal and rune vfx
			bool showSeal = breachModes.Contains(panels.menuMode);
			SeerAnimator.SetBool("menuBreachSeal", showSeal);
			// showRune holds the last seal state so the rune starts or stops only on a change, not
			// every frame.
			if (showSeal != showRune)
			{
				showRune = showSeal;
				if (showSeal)
				{
					delayRuneRoutine = StartCoroutine(DelayRuneRoutine());
				}
				else
				{
					StopCoroutine(delayRuneRoutine);
					runeParticles.Stop();
				}
			}

			if (Managers.Steam != null && Managers.Steam.initialized)
			{
				specialEditionBust.gameObject.SetActive(Managers.Steam.CommentaryDlcAvailable());
			}
		}


		public void MenuBack()
		{
			panels.SubMenuBack();
		}


		public void SetMenuMode(MenuMode _mode, bool _overrideDefault = false)
		{
			// Overriding makes the mode the new root: the stack is cleared so it shows at once and
			// Back has nothing to pop.
			if (_overrideDefault) {
				panels.ClearModes();
				panels.defaultMenuMode = _mode;
			} else {
				panels.PushMenuMode(_mode);
			}
		}

		private IEnumerator DelayRuneRoutine()
		{
			// Scaled time: the rune sound comes 0.2 s after the seal shows and the particles 0.5 s
			// after.
			yield return new WaitForSeconds(0.2f);
			Managers.Sound.PlaySound(runeSound, SeerAnimator.transform.position, SoundType.Gameplay);
			yield return new WaitForSeconds(0.3f);
			runeParticles.Play(true);
		}


		private void MoveCamera(bool _zoom)
		{
			// Stopping every coroutine also cancels a pending rune and any breach sequence, not
			// only a camera move in progress.
			StopAllCoroutines();
			StartCoroutine(MoveCameraRoutine(_zoom));
			cameraZoomed = _zoom;
		}


		private IEnumerator MoveCameraRoutine(bool _zoom)
		{
			Vector3 _startPos = cameraTransform.position;
			Quaternion _startRot = cameraTransform.rotation;
			Vector3 _endPos = _zoom ? cameraZoomLocation.position : defaultCameraPosition;
			Quaternion _endRot = _zoom ? cameraZoomLocation.rotation : defaultCameraRotation;
			// Unscaled time keeps the move running while paused; the pose is snapped to the end
			// afterwards, since the last frame stops short of the curve at 1.
			for (float _timer = 0f; _timer < cameraMoveTime; _timer += Time.unscaledDeltaTime)
			{
				float perc = cameraMoveCurve.Evaluate(_timer / cameraMoveTime);

				cameraTransform.position = Vector3.Lerp(_startPos, _endPos, perc);
				cameraTransform.rotation = Quaternion.Slerp(_startRot, _endRot, perc);

				yield return null;
			}

			cameraTransform.position = _endPos;
			cameraTransform.rotation = _endRot;
		}


		private IEnumerator MoveCameraHalfwayRoutine()
		{
			Vector3 _startPos = cameraTransform.position;
			Quaternion _startRot = cameraTransform.rotation;
			// The target is the midpoint of the zoomed and default poses, reached in a third of
			// the time: cameraMoveTime 1.5 gives 0.5 s.
			Vector3 _endPos = Vector3.Lerp(cameraZoomLocation.position, defaultCameraPosition, 0.5f);
			Quaternion _endRot = Quaternion.Slerp(cameraZoomLocation.rotation, defaultCameraRotation, 0.5f);
			float moveTime = cameraMoveTime / 3;
			for (float _timer = 0f; _timer < moveTime; _timer += Time.unscaledDeltaTime)
			{
				float perc = cameraMoveCurve.Evaluate(_timer / moveTime);

				cameraTransform.position = Vector3.Lerp(_startPos, _endPos, perc);
				cameraTransform.rotation = Quaternion.Slerp(_startRot, _endRot, perc);

				yield return null;
			}

			cameraTransform.position = _endPos;
			cameraTransform.rotation = _endRot;
		}


		public void PlayZoom(System.Action _action)
		{
			StopAllCoroutines();
			StartCoroutine(PlayZoomRoutine(_action));
			// The breach mode is in breachModes, so the seal stays up while the sequence runs.
			panels.PushMenuMode(MenuMode.menuSceneBreachAnim);
		}


		private IEnumerator PlayZoomRoutine(System.Action action)
		{
			SeerAnimator.SetTrigger("menuBreachEnd");
			breachParticles.Play(true);
			doorClosed.SetActive(false);
			doorBroken.SetActive(true);
			runeParticles.gameObject.SetActive(false);
			Managers.Sound.PlaySound(breachSound, SeerAnimator.transform.position, SoundType.Gameplay);
			yield return new WaitForSeconds(0.25f);

			// The fade and the zoom both take cameraMoveTime, so they finish together before the
			// action runs.
			Managers.Fade.FadeOut(cameraMoveTime);
			yield return StartCoroutine(MoveCameraRoutine(true));

			action();
		}


		public void PlayZoomOutIn(System.Action _action)
		{
			StopAllCoroutines();
			StartCoroutine(PlayZoomOutInRoutine(_action));
			panels.PushMenuMode(MenuMode.menuSceneBreachAnim);
		}


		private IEnumerator PlayZoomOutInRoutine(System.Action action)
		{
			yield return StartCoroutine(MoveCameraHalfwayRoutine());
			yield return StartCoroutine(PlayZoomRoutine(action));
		}


		public void OnQuitClick()
		{
			Managers.InGameMenu.mainPanel.OnQuitClick();
		}
	}
}
