/*
 * Keeps the camera's pose as numbers: a look position on the ground, plus yaw, pitch and distance.
 * The public controls only change these numbers or targetLookPosition. LateUpdate eases them
 * toward their targets and writes the camera transform once per frame. The level defaults are read
 * from Managers.Level on each use, so they follow whichever level is loaded. Shakes and jolts are
 * timers started by the shake calls and decayed in LateUpdate; they move the position only, never
 * the rotation.
 */
using UnityEngine;
using Wizards.SaveSystem;

/// <summary>
/// The gameplay camera rig. The camera circles a look position on the ground: yaw and pitch turn
/// it, the distance zooms it, and pans move the look position. Shakes and jolts are added on top
/// each frame. The screenshake option is saved with the other options.
/// </summary>
public class CameraManager : SaveOptionsBehaviour, ISaveableComponent
{
	[Header("View")]
	public float defaultDistance = 12f;
	public float defaultPitch = 55f;
	public float minDistance = 5f;
	public float maxDistance = 25f;
	public float editorMinDistance = 2f;
	public float editorMaxDistance = 60f;
	public float zoomStep = 1.5f;
	public float zoomSpeed = 10f;
	public float clipLerpStep = 0.1f;
	public float minPitch = 20f;
	public float maxPitch = 85f;

	[Header("Movement")]
	public float moveSharpness = 8f;
	public float rotateSpeed = 360f;
	public float panScale = 1.5f;

	[Header("Shake")]
	public ScreenshakeConfig screenshake;
	public float defaultShakeAmount = 0.3f;
	public float defaultShakeDuration = 0.5f;
	public float joltScale = 0.1f;
	public float breachJoltMagnitude = 2f;
	public float breachJoltDuration = 0.3f;

	public bool enableScreenshake = true;
	public bool autoRotate = true;

	public Camera camera { get; private set; }
	public Vector3 lookPosition { get; private set; }
	public float currentPanDistance { get; private set; }

	public float DefaultCameraHeight => defaultDistance;
	public Vector3 Position => camera.transform.position;
	public Vector3 Right => camera.transform.right;
	public Vector3 ForwardFlat => new Vector3(camera.transform.forward.x, 0f, camera.transform.forward.z).normalized;

	/// <summary>
	/// Compared with the level's default look position, not with targetLookPosition, allowing 0.1
	/// units of slack.
	/// </summary>
	public bool cameraIsMoved => Vector3.Distance(lookPosition, DefaultLookPosition) > 0.1f;
	/// <summary>
	/// DeltaAngle takes the wrapped difference. A yaw of 360.3 against a default of 0 gives 0.3,
	/// inside the 0.5 degree slack; a plain subtraction would give 360.3.
	/// </summary>
	public bool cameraIsRotated => Mathf.Abs(Mathf.DeltaAngle(yaw, DefaultYaw)) > 0.5f || Mathf.Abs(pitch - DefaultPitch) > 0.5f;

	public override bool LocalOptions => false;
	public override string SaveName => "CameraManager";

	/// <summary>
	/// Written by SetCameraLookPosition and the pan controls. lookPosition eases toward it in
	/// LateUpdate unless a call asks for an instant move.
	/// </summary>
	private Vector3 targetLookPosition;
	/// <summary>
	/// Degrees and world units. The camera sits distance units back from lookPosition, tilted by
	/// pitch about x and turned by yaw about y. Awake seeds pitch and distance; yaw starts at 0.
	/// </summary>
	private float yaw, pitch, distance;
	private Vector3 panAnchorCursor, panAnchorLook;
	/// <summary>
	/// A shake runs while shakeTime is below shakeDuration. Both start at 0, so nothing shakes
	/// until a shake is started.
	/// </summary>
	private float shakeAmount, shakeDuration, shakeTime;
	private Vector3 joltDirection;
	private float joltDuration, joltTime;

	/// <summary>
	/// Checked in this order: no level gives the origin; then the credits position, when the level
	/// uses the credits camera and has one; then the level's saved camera position; otherwise the
	/// centre of the level bounds, moved to y 0.
	/// </summary>
	private Vector3 DefaultLookPosition
	{
		get
		{
			var level = Managers.Level;
			if (level == null) { return Vector3.zero; }
			if (level.usingCreditsCamera && level.creditsCameraPosition.HasValue) { return level.creditsCameraPosition.Value.position; }
			if (level.cameraPosition.HasValue) { return level.cameraPosition.Value.position; }
			return level.LevelBounds.center.WithChangedY(0);
		}
	}

	/// <summary>
	/// The saved position's y angle wins over the level's yAngle. Unlike the look position, the
	/// credits position is not consulted here.
	/// </summary>
	private float DefaultYaw
	{
		get
		{
			var level = Managers.Level;
			if (level == null) { return 0f; }
			if (level.cameraPosition.HasValue) { return level.cameraPosition.Value.rotation.eulerAngles.y; }
			return level.yAngle;
		}
	}

	private float DefaultPitch
	{
		get
		{
			var level = Managers.Level;
			if (level != null && level.cameraPosition.HasValue) { return level.cameraPosition.Value.rotation.eulerAngles.x; }
			return defaultPitch;
		}
	}

	/// <summary>
	/// A Camera in this object's children comes first, with Camera.main as the fallback. Both can
	/// be null, and LateUpdate then does nothing until AssignCamera supplies one.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		camera = GetComponentInChildren<Camera>();
		if (camera == null)
		{
			camera = Camera.main;
		}
		pitch = defaultPitch;
		distance = defaultDistance;
	}

	public void AssignCamera(Camera _camera)
	{
		camera = _camera;
	}

	private void LateUpdate()
	{
		if (camera == null || Managers.Level == null || !Managers.Level.currentFile.IsValid())
		{
			return;
		}

		// Unscaled time keeps the easing and the shakes at their pace whatever Time.timeScale is.
		float dt = Time.unscaledDeltaTime;
		// The camera springs back to the level view when the rotate control is let go.
		if (autoRotate && !Mode.LevelEditor() && !Managers.Input.ControlIsPressed("CameraRotate"))
		{
			// Each frame closes a fixed share of the remaining gap. With moveSharpness 8 at 60
			// frames per second, dt·8 ≈ 0.13 of it. A frame of 0.125 s or longer snaps straight to
			// the default.
			yaw = Mathf.LerpAngle(yaw, DefaultYaw, Mathf.Clamp01(dt * moveSharpness));
			pitch = Mathf.Lerp(pitch, DefaultPitch, Mathf.Clamp01(dt * moveSharpness));
		}
		lookPosition = Vector3.Lerp(lookPosition, targetLookPosition, Mathf.Clamp01(dt * moveSharpness));

		Quaternion rotation = Quaternion.Euler(pitch, yaw, 0f);
		// The camera sits behind the look point along its view. Pitch 55, yaw 0 and distance 12
		// give a forward of about (0, −0.82, 0.57), so the camera ends 9.8 units above
		// lookPosition and 6.9 units behind it.
		Vector3 position = lookPosition - rotation * Vector3.forward * distance;

		if (shakeTime < shakeDuration)
		{
			shakeTime += dt;
			// Strength falls in a straight line from 1 to 0 over the shake. A magnitude curve,
			// when set, replaces that line and is sampled at the same 0 to 1 progress.
			float fraction = 1f - Mathf.Clamp01(shakeTime / shakeDuration);
			if (screenshake != null && screenshake.magnitudeCurve != null)
			{
				fraction = screenshake.magnitudeCurve.Evaluate(shakeTime / shakeDuration);
			}
			// A new random offset every frame, of up to shakeAmount·fraction on each axis.
			position += new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)) * shakeAmount * fraction;
		}
		if (joltTime < joltDuration)
		{
			joltTime += dt;
			// A jolt is a steady push along joltDirection that fades in a straight line. Halfway
			// through its duration the offset is half of joltDirection.
			position += joltDirection * (1f - Mathf.Clamp01(joltTime / joltDuration));
		}

		camera.transform.position = position;
		camera.transform.rotation = rotation;
	}

	public void SetCameraLookPosition(Vector3 _position, bool _instant)
	{
		// The height is dropped, so look positions always lie at y 0. Without _instant the change
		// shows over the next frames as LateUpdate eases toward it.
		targetLookPosition = _position.WithChangedY(0);
		if (_instant)
		{
			lookPosition = targetLookPosition;
		}
	}

	/// <summary>
	/// Back to the level's view: its saved camera position, or the middle of the level at its y
	/// angle. The level editor keeps the zoom it has.
	/// </summary>
	public void ResetCamera(bool levelEditor = false)
	{
		SetCameraLookPosition(DefaultLookPosition, false);
		ResetCameraRotation();
		if (!levelEditor)
		{
			ResetCameraZoom();
		}
	}

	public void ResetCameraRotation()
	{
		yaw = DefaultYaw;
		pitch = DefaultPitch;
	}

	/// <summary>
	/// The distance always returns to defaultDistance. A level's saved camera position supplies
	/// only the field of view.
	/// </summary>
	public void ResetCameraZoom()
	{
		distance = defaultDistance;
		var level = Managers.Level;
		if (level != null && level.cameraPosition.HasValue)
		{
			CameraComponent.FromCamera(camera).FOV = level.cameraPosition.Value.fieldOfView;
		}
	}

	public LevelCameraPosition GetLevelPosition()
	{
		return new LevelCameraPosition(Quaternion.Euler(pitch, yaw, 0f), lookPosition, CameraComponent.FromCamera(camera).FOV);
	}

	public void MoveCameraToCreditsPosition(LevelCameraPosition _position)
	{
		Vector3 euler = _position.rotation.eulerAngles;
		yaw = euler.y;
		pitch = euler.x;
		// A position that is not a look position is taken as the camera's own spot. It is pushed
		// forward by the current distance to find the point being looked at, then flattened to y 0
		// and applied at once.
		SetCameraLookPosition(_position.isLookPosition ? _position.position : _position.position + _position.rotation * Vector3.forward * distance, true);
		CameraComponent.FromCamera(camera).FOV = _position.fieldOfView;
	}

	public Vector2 GetNormalizedScreenPosition(Vector3 _position)
	{
		Vector3 screen = camera.WorldToScreenPoint(_position);
		return new Vector2(screen.x / Screen.width, screen.y / Screen.height);
	}

	#region Controls
	public void SetPanAnchor(Vector3 _cursorPosition)
	{
		panAnchorCursor = _cursorPosition;
		// Anchors to the target rather than the eased position. A drag started mid-glide therefore
		// carries on from where the camera was heading.
		panAnchorLook = targetLookPosition;
		currentPanDistance = 0f;
	}

	/// <summary>
	/// Drags the view with the cursor from the anchor: the screen distance moved is turned into
	/// ground distance at the current zoom. Once the drag is claimed as a pan, the pan distance
	/// keeps its furthest value, so a drag brought back to its start stays a pan.
	/// </summary>
	public void PanCamera(Vector3 _cursorPosition, bool _clickMustBeCounted)
	{
		Vector3 screenDelta = _cursorPosition - panAnchorCursor;
		// Ground units per pixel grow with zoom. Distance 12, panScale 1.5 and a 1080-pixel screen
		// give 0.0167, so a 540-pixel drag moves the view 9 units. Max(1, …) stops a zero screen
		// height from dividing by zero.
		float scale = distance * panScale / Mathf.Max(1, Screen.height);
		// Negated so the ground follows the cursor: dragging right moves the look position left.
		// Vertical drags move it along the flattened forward.
		Vector3 worldDelta = -(Right * screenDelta.x + ForwardFlat * screenDelta.y) * scale;
		currentPanDistance = _clickMustBeCounted ? Mathf.Max(currentPanDistance, worldDelta.magnitude) : worldDelta.magnitude;
		SetCameraLookPosition(panAnchorLook + worldDelta, true);
	}

	public void PanCameraButton(Vector3 _input)
	{
		Vector3 move = (Right * _input.x + ForwardFlat * _input.z) * Time.unscaledDeltaTime;
		SetCameraLookPosition(targetLookPosition + move, true);
	}

	/// <summary>
	/// The input is the fraction of the screen dragged: across turns the yaw, up and down the
	/// pitch.
	/// </summary>
	public void RotateCamera(Vector3 _delta)
	{
		// With rotateSpeed 360, a drag across the full screen width turns 360 degrees. Yaw is
		// never wrapped. Pitch stays between minPitch and maxPitch, and dragging up lowers it.
		yaw += _delta.x * rotateSpeed;
		pitch = Mathf.Clamp(pitch - _delta.y * rotateSpeed, minPitch, maxPitch);
	}

	public void IncreaseZoomDistance(bool levelEditor = false)
	{
		// The flag only picks the cap. At distance 40 outside the editor, one step out gives
		// Min(41.5, 25) = 25, which snaps into the game range.
		distance = Mathf.Min(distance + zoomStep, levelEditor ? editorMaxDistance : maxDistance);
	}

	public void DecreaseZoomDistance(bool levelEditor = false)
	{
		distance = Mathf.Max(distance - zoomStep, levelEditor ? editorMinDistance : minDistance);
	}

	public void IncreaseZoomContinuous()
	{
		// Zooming in shrinks the distance by zoomSpeed per second (10 by default), down to
		// minDistance. Zooming out below takes its cap from Mode.LevelEditor() rather than from an
		// argument.
		distance = Mathf.Max(distance - zoomSpeed * Time.unscaledDeltaTime, minDistance);
	}

	public void DecreaseZoomContinuous()
	{
		distance = Mathf.Min(distance + zoomSpeed * Time.unscaledDeltaTime, Mode.LevelEditor() ? editorMaxDistance : maxDistance);
	}

	public void IncreaseClipLerp(bool levelEditor = false)
	{
		// The editor moves by a tenth of clipLerpStep: 0.01 against 0.1 with the defaults. Nothing
		// here bounds the result.
		CameraComponent.FromCamera(camera).clipPlaneLerp += levelEditor ? clipLerpStep * 0.1f : clipLerpStep;
	}

	public void DecreaseClipLerp(bool levelEditor = false)
	{
		CameraComponent.FromCamera(camera).clipPlaneLerp -= levelEditor ? clipLerpStep * 0.1f : clipLerpStep;
	}
	#endregion

	#region Shake
	public void Screenshake()
	{
		ScreenshakeByValues(defaultShakeAmount, defaultShakeDuration);
	}

	public void ScreenshakeByValues(float _amount, float _duration)
	{
		if (!enableScreenshake || _duration <= 0f)
		{
			return;
		}
		// A weaker shake does not cut a stronger one short.
		if (shakeTime >= shakeDuration || _amount >= shakeAmount)
		{
			// For example, during a shake of 0.5 a request of 0.3 is dropped, while one of 0.5 or
			// more restarts the shake. Once the shake has ended, any amount starts a new one.
			shakeAmount = _amount;
			shakeDuration = _duration;
			shakeTime = 0f;
		}
	}

	public void ScreenJolt(Vector3 _direction, float _magnitude, float _duration = 0.2f)
	{
		if (!enableScreenshake || _duration <= 0f)
		{
			return;
		}
		// A new jolt always replaces the current one. A zero direction normalizes to zero and
		// gives no offset. A breach jolt with the defaults starts at 2 × 0.1 = 0.2 units.
		joltDirection = _direction.normalized * _magnitude * joltScale;
		joltDuration = _duration;
		joltTime = 0f;
	}

	public void BreachJolt(Vector3 _direction)
	{
		ScreenJolt(_direction, breachJoltMagnitude, breachJoltDuration);
	}
	#endregion

	public void SaveData(IDataBlockRecorder _writer)
	{
		_writer.WriteData("enableScreenshake", enableScreenshake);
		_writer.WriteData("autoRotate", autoRotate);
	}

	public void LoadData(DataBlock _data)
	{
		// A missing key leaves the option on, the same as the field defaults.
		enableScreenshake = _data.GetBoolValueOrDefault("enableScreenshake", true);
		autoRotate = _data.GetBoolValueOrDefault("autoRotate", true);
	}

	public void FinishLoadingData() { }
}
