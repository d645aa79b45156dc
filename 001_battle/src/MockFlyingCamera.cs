/*
 * Plays a one-shot flight clip on this object with the battle camera parented to it, then hands
 * control back. PlayFlightAnimation destroys child cameras, locks camera input and pause, and
 * attaches the camera. Update calls InterruptAnimation once the clip stops, and InterruptAnimation
 * can also be called directly. The skip button only speeds time up while held.
 */
using UnityEngine;

using Rendering;

public class MockFlyingCamera : MonoBehaviour
{
	public AnimationClip clip;

	/// <summary>
	/// Added to world x in LateUpdate, after animation has posed the transform. If the clip sets
	/// this object's position each frame, the path ends up offset by 13; otherwise the shift
	/// accumulates every frame.
	/// </summary>
	private float x_shift = 13;

	private Animation cachedAnimation;
	private Transform cached_transform;

	public void PlayFlightAnimation()
	{
		DbConversion.Send_CameraFly_1();

		foreach (var cam in GetComponentsInChildren<Camera>())
			Destroy(cam.gameObject);

		UIBattleCamera.thisStatic.enabled = false;
		UIBattleCamera.thisStatic.inputEnabled = false;
		UIBattlePlayer.thisStatic.pauseButton.isEnabled = false;

		UIBattleCamera.thisStatic.transform.parent = transform;
		UIBattleCamera.thisStatic.transform.localPosition = Vector3.zero;
		UIBattleCamera.thisStatic.transform.localRotation = Quaternion.Euler(0, 180, 0);
		UIBattleCamera.thisStatic.transform.localScale = Vector3.one;

		cachedAnimation = gameObject.AddComponent<Animation>();

		cachedAnimation.AddClip(clip, clip.name);
		cachedAnimation.clip = clip;
		cachedAnimation.wrapMode = WrapMode.Once;
		cachedAnimation.Play();

		UIBattlePlayer.thisStatic.skipFlyingCameraButton.gameObject.SetActive(true);
	}

	public void InterruptAnimation()
	{
		TimeManager.Unpause();

		var fight_start_timer = FindObjectOfType<UIBattleStartTimer>();
		if (fight_start_timer != null)
			fight_start_timer.time = Mathf.Min(2.0f, fight_start_timer.time);

		UIBattlePlayer.thisStatic.skipFlyingCameraButton.gameObject.SetActive(false);

		Destroy(cachedAnimation);

		// The camera is moved out before this object is destroyed, since destroying it would take
		// its children along.
		UIBattleCamera.thisStatic.transform.parent = transform.parent;

		var camera_tr = UIBattleCamera.thisStatic.cachedTransform;

		UIBattleCamera.thisStatic.target_position = camera_tr.position;
		// The camera's current pose becomes its target, split into pitch and yaw.
		UIBattleCamera.thisStatic.target_rotation = Quaternion.Euler(camera_tr.eulerAngles.x, 0, 0);
		UIBattleCamera.thisStatic.target_rotation_y = Quaternion.Euler(0, camera_tr.eulerAngles.y, 0);

		UIBattleCamera.thisStatic.enabled = true;
		UIBattleCamera.thisStatic.inputEnabled = true;
		UIBattlePlayer.thisStatic.pauseButton.isEnabled = true;

		CuteTowers.thisStatic.ShowTooltips();

		Destroy(gameObject);
	}

	private void Awake()
	{
		cached_transform = transform;
	}

	private void OnEnable()
	{
		EventDelegate.Add(UIBattlePlayer.thisStatic.skipFlyingCameraButton.onPress, () =>
			{
				Time.timeScale = 2.5f;
			}, false);

		EventDelegate.Add(UIBattlePlayer.thisStatic.skipFlyingCameraButton.onRelease, () =>
			{
				Time.timeScale = TimeManager.time_scale;
			}, false);
	}

	private void Update()
	{
		if (cachedAnimation == null)
			return;

		if (!cachedAnimation.isPlaying)
			InterruptAnimation();
	}

	private void LateUpdate()
	{
		var p = cached_transform.position;
		p.x += x_shift;
		cached_transform.position = p;
	}
}
