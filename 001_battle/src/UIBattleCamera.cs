using UnityEngine;

/// <summary>
/// Battle camera, built like DefenseCamera: pinch sets height between bottomPosition and
/// topPosition, drag pans x; z and pitch follow height through the curves, yaw follows x. The
/// transform eases toward these targets in LateUpdate. ShiftDown and ShiftUp lower the view and
/// bring it back around a change of opponent.
/// </summary>
[RequireComponent(typeof(Camera))]
public class UIBattleCamera : MonoBehaviour
{
	const float const_target_lerp_speed = 4f;
	const float shift_height = 10f;

	public static UIBattleCamera thisStatic;

	public Vector3 topPosition;
	public Vector3 bottomPosition;

	public AnimationCurve z_interpolation = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
	public AnimationCurve angle_interpolation = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));

	[System.NonSerialized]
	public Vector3 target_position;
	[System.NonSerialized]
	public Quaternion target_rotation = Quaternion.identity;
	[System.NonSerialized]
	public Quaternion target_rotation_y = Quaternion.identity;
	[System.NonSerialized]
	public float x_speed;
	[System.NonSerialized]
	public float target_lerp_speed = const_target_lerp_speed;

	public bool inputEnabled = true;

	[System.NonSerialized]
	public Camera cachedCamera;
	[System.NonSerialized]
	public Transform cachedTransform;

	private Vector3 topRotation = new Vector3(65, 0, 0);
	private Vector3 bottomRotation = new Vector3(45, 0, 0);

	private Vector3 leftRotation = new Vector3(0, -15, 0);
	private Vector3 rightRotation = new Vector3(0, 15, 0);

	private float bottomSpeed = 0.04f;
	private float topSpeed = 0.08f;

	/// <summary>
	/// How far the view is lowered now, and how far it is heading.
	/// </summary>
	private float shift;
	private float shift_target;

	public static float GetProgress(float height, float bottom, float top)
	{
		return (height - bottom) / (top - bottom);
	}

	public void SetToDesired()
	{
		cachedTransform.position = target_position + Vector3.down * shift;
		cachedTransform.rotation = target_rotation_y * target_rotation;
	}

	/// <summary>
	/// Clamps target_position and recomputes every target that follows from it.
	/// </summary>
	public void ClampTarget()
	{
		ClampDesiredPositionX();
		ClampDesiredPositionY();
		UpdateDesiredRotationY();
		UpdateDesiredRotationX();
	}

	public void ClampDesiredPositionX()
	{
		target_position.x = Mathf.Clamp(target_position.x, bottomPosition.x, topPosition.x);
	}

	public void ClampDesiredPositionY()
	{
		target_position.y = Mathf.Clamp(target_position.y, bottomPosition.y, topPosition.y);
	}

	/// <summary>
	/// Pan speed, z and pitch from the height.
	/// </summary>
	public void UpdateDesiredRotationY()
	{
		float progress = GetProgress(target_position.y, bottomPosition.y, topPosition.y);
		x_speed = Mathf.Lerp(bottomSpeed, topSpeed, progress);
		target_position.z = Mathf.Lerp(bottomPosition.z, topPosition.z, z_interpolation.Evaluate(progress));
		target_rotation = Quaternion.Slerp(Quaternion.Euler(bottomRotation), Quaternion.Euler(topRotation), angle_interpolation.Evaluate(progress));
	}

	/// <summary>
	/// Yaw from x.
	/// </summary>
	public void UpdateDesiredRotationX()
	{
		target_rotation_y = Quaternion.Slerp(Quaternion.Euler(leftRotation), Quaternion.Euler(rightRotation), (target_position.x - bottomPosition.x) / (topPosition.x - bottomPosition.x));
	}

	public void ShiftDown()
	{
		shift_target = shift_height;
	}

	public void ShiftUp()
	{
		shift_target = 0f;
	}

	void Awake()
	{
		thisStatic = this;
		cachedCamera = GetComponent<Camera>();
		cachedTransform = transform;
	}

	void OnEnable()
	{
		// Starting from the current transform avoids a jump on enable.
		target_position = cachedTransform.position;
		ClampTarget();

		GesturesListeners.thisStatic.pinchRecognizer.OnGesture += PinchHandler;
		GesturesListeners.thisStatic.dragRecognizer.OnGesture += DragHandler;
	}

	void OnDisable()
	{
		GesturesListeners.thisStatic.pinchRecognizer.OnGesture -= PinchHandler;
		GesturesListeners.thisStatic.dragRecognizer.OnGesture -= DragHandler;
	}

	void PinchHandler(PinchGesture gesture)
	{
		if (!inputEnabled)
			return;

		if (gesture.Phase == ContinuousGesturePhase.Updated)
		{
			// Spreading fingers (positive Delta) lowers the camera.
			target_position.y = Mathf.Clamp(target_position.y - gesture.Delta * 0.1f, bottomPosition.y, topPosition.y);
			UpdateDesiredRotationY();
			target_lerp_speed = const_target_lerp_speed;
		}
	}

	void DragHandler(DragGesture gesture)
	{
		if (!inputEnabled)
			return;

		if (gesture.Phase == ContinuousGesturePhase.Updated)
		{
			target_lerp_speed = const_target_lerp_speed;
			// Dragging right moves the camera left, so the view follows the finger.
			target_position.x = Mathf.Clamp(target_position.x - gesture.DeltaMove.x * x_speed, bottomPosition.x, topPosition.x);
			UpdateDesiredRotationX();
		}
	}

	void LateUpdate()
	{
		// Unscaled time keeps the camera easing while the game is paused.
		float step = Time.unscaledDeltaTime * target_lerp_speed;
		shift = Mathf.Lerp(shift, shift_target, step);
		cachedTransform.position = Vector3.Lerp(cachedTransform.position, target_position + Vector3.down * shift, step);
		cachedTransform.rotation = Quaternion.Slerp(cachedTransform.rotation, target_rotation_y * target_rotation, step);
	}
}
