using UnityEngine;

/// <summary>
/// Keeps this object at the target's position plus shift_position, for bars, buttons and circles
/// that follow a unit without being its children.
/// </summary>
public class SyncPosition : MonoBehaviour
{
	public Transform target;
	public Vector3 shift_position;

	void LateUpdate()
	{
		if (null == target)
			return;

		transform.position = target.position + shift_position;
	}
}
