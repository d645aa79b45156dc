using System;
using UnityEngine;

/// <summary>
/// Camera over the town map. The map under scaleRoot is scaled by the zoom, and the camera stands
/// at a map position times the zoom. Drag pans and pinch zooms while inputEnabled is set; Focus
/// moves to a position and zoom over some real seconds and then calls OnMotionEnd once.
/// </summary>
[RequireComponent(typeof(Camera))]
public class UITownCamera : MonoBehaviour
{
	public static UITownCamera thisStatic;

	/// <summary>
	/// Set while the camera is zoomed on a building.
	/// </summary>
	public static bool focused;

	/// <summary>
	/// Map position the camera returns to when it leaves a building.
	/// </summary>
	public static Vector3 resetPosition;

	public Transform scaleRoot;
	public Vector2 mapSize = new Vector2(2048f, 1536f);
	/// <summary>
	/// Screen height in GUI units.
	/// </summary>
	public float screenHeight = 640f;
	public float nearZoom = 2f;

	public bool inputEnabled = true;

	[NonSerialized]
	public bool inMotion;
	[NonSerialized]
	public Action OnMotionEnd;

	private Vector3 startPosition;
	private Vector3 targetPosition;
	private float startZoom;
	private float targetZoom;
	private float motionTime;
	private float motionElapsed;

	/// <summary>
	/// The smallest zoom at which the map still fills the screen.
	/// </summary>
	public float CalculateFarZoom()
	{
		float screenWidth = screenHeight * Screen.width / Screen.height;
		return Mathf.Max(screenHeight / mapSize.y, screenWidth / mapSize.x);
	}

	public void Focus(float time, Vector3 position, float zoom)
	{
		startPosition = transform.localPosition;
		startZoom = scaleRoot.localScale.x;
		targetZoom = zoom;
		targetPosition = Clamp(new Vector3(position.x * zoom, position.y * zoom, startPosition.z), zoom);
		motionTime = time;
		motionElapsed = 0f;
		inMotion = true;
		if (time <= 0f)
		{
			EndMotion();
		}
	}

	private Vector3 Clamp(Vector3 position, float zoom)
	{
		float screenWidth = screenHeight * Screen.width / Screen.height;
		float x = Mathf.Max(0f, (mapSize.x * zoom - screenWidth) / 2f);
		float y = Mathf.Max(0f, (mapSize.y * zoom - screenHeight) / 2f);
		position.x = Mathf.Clamp(position.x, -x, x);
		position.y = Mathf.Clamp(position.y, -y, y);
		return position;
	}

	private void SetZoom(float zoom)
	{
		scaleRoot.localScale = new Vector3(zoom, zoom, 1f);
	}

	private void EndMotion()
	{
		transform.localPosition = targetPosition;
		SetZoom(targetZoom);
		inMotion = false;
		Action callback = OnMotionEnd;
		OnMotionEnd = null;
		if (callback != null)
		{
			callback();
		}
	}

	void Awake()
	{
		thisStatic = this;
		focused = false;
	}

	void OnEnable()
	{
		GesturesListeners.thisStatic.dragRecognizer.OnGesture += DragHandler;
		GesturesListeners.thisStatic.pinchRecognizer.OnGesture += PinchHandler;
	}

	void OnDisable()
	{
		GesturesListeners.thisStatic.dragRecognizer.OnGesture -= DragHandler;
		GesturesListeners.thisStatic.pinchRecognizer.OnGesture -= PinchHandler;
	}

	void DragHandler(DragGesture gesture)
	{
		if (!inputEnabled || inMotion || gesture.Phase != ContinuousGesturePhase.Updated)
		{
			return;
		}
		// Dragging right moves the camera left, so the map follows the finger.
		float pixelsToUnits = screenHeight / Screen.height;
		Vector3 position = transform.localPosition - new Vector3(gesture.DeltaMove.x, gesture.DeltaMove.y, 0f) * pixelsToUnits;
		transform.localPosition = Clamp(position, scaleRoot.localScale.x);
	}

	void PinchHandler(PinchGesture gesture)
	{
		if (!inputEnabled || inMotion || gesture.Phase != ContinuousGesturePhase.Updated)
		{
			return;
		}
		float zoom = scaleRoot.localScale.x;
		// Spreading the fingers (positive Delta) zooms in.
		float newZoom = Mathf.Clamp(zoom * (1f + gesture.Delta * 0.005f), CalculateFarZoom(), nearZoom);
		SetZoom(newZoom);
		transform.localPosition = Clamp(transform.localPosition * (newZoom / zoom), newZoom);
	}

	void LateUpdate()
	{
		if (!inMotion)
		{
			return;
		}
		motionElapsed += Time.unscaledDeltaTime;
		if (motionElapsed >= motionTime)
		{
			EndMotion();
			return;
		}
		float t = motionElapsed / motionTime;
		// Eases in and out.
		t = t * t * (3f - 2f * t);
		transform.localPosition = Vector3.Lerp(startPosition, targetPosition, t);
		SetZoom(Mathf.Lerp(startZoom, targetZoom, t));
	}
}
