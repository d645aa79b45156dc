using UnityEngine;

/// <summary>
/// The scene's gesture recognizers and finger detectors, shared by the cameras, the map and the
/// battle. Each user adds its handler to the recognizer's OnGesture and removes it when done.
/// </summary>
public class GesturesListeners : MonoBehaviour
{
	public static GesturesListeners thisStatic;

	public TapRecognizer tapRecognizer;
	public TapRecognizer doubleTapRecognizer;
	public DragRecognizer dragRecognizer;
	public PinchRecognizer pinchRecognizer;
	public FingerDownDetector fingerDownDetector;
	public FingerUpDetector fingerUpDetector;
	public FingerMotionDetector fingerMotionDetector;

	/// <summary>
	/// Stops every recognizer and detector, so no gesture reaches a scene that is being unloaded.
	/// </summary>
	public void DisableRecognizers()
	{
		tapRecognizer.enabled = false;
		doubleTapRecognizer.enabled = false;
		dragRecognizer.enabled = false;
		pinchRecognizer.enabled = false;
		fingerDownDetector.enabled = false;
		fingerUpDetector.enabled = false;
		fingerMotionDetector.enabled = false;
	}

	void Awake()
	{
		thisStatic = this;
	}
}
