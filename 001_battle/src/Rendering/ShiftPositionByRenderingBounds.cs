using UnityEngine;

/// <summary>
/// Lifts this object to the top of the target renderer's bounds plus shift_position. Added after
/// SyncPosition, so it corrects the height SyncPosition has just set.
/// </summary>
public class ShiftPositionByRenderingBounds : MonoBehaviour
{
	public Renderer target_renderer;
	public Vector3 shift_position;

	void LateUpdate()
	{
		if (null == target_renderer)
			return;

		var position = transform.position;
		position.y = target_renderer.bounds.max.y;
		transform.position = position + shift_position;
	}
}
