using UnityEngine;

/// <summary>
/// Copies the target's rotation every frame; with the camera as target the object faces the
/// screen.
/// </summary>
public class SyncRotation : MonoBehaviour
{
	public Transform target;

	void LateUpdate()
	{
		if (null == target)
			return;

		transform.rotation = target.rotation;
	}
}
