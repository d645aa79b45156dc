using UnityEngine;

/// <summary>
/// A town map object the camera can zoom onto: position is its map position and scale the zoom
/// that shows it.
/// </summary>
public class ZoomableObject : MonoBehaviour
{
	public Vector2 position;
	public float scale = 1f;
	public float focusTime = 0.3f;

	/// <summary>
	/// Zooms the camera onto this object. While the camera is already zoomed on a building, a
	/// call that does not ask to stay focused zooms back out to UITownCamera.resetPosition.
	/// </summary>
	public void Toggle(bool stayFocused)
	{
		UITownCamera townCamera = UITownCamera.thisStatic;
		if (UITownCamera.focused && !stayFocused)
		{
			UITownCamera.focused = false;
			townCamera.Focus(focusTime, UITownCamera.resetPosition, townCamera.CalculateFarZoom());
		}
		else
		{
			UITownCamera.focused = true;
			townCamera.Focus(focusTime, position, scale);
		}
	}
}
