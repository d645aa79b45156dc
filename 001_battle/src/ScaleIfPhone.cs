using UnityEngine;

/// <summary>
/// Enlarges the UI object it sits on when the screen is a phone's (a diagonal under
/// phoneDiagonalInches), and keeps the factor in scaleAdjustment so that screen positions and
/// sizes can be turned into the enlarged panel's units. On other screens, or where the screen
/// reports no dpi, scaleAdjustment stays 1.
/// </summary>
public class ScaleIfPhone : MonoBehaviour
{
	public float phoneScale = 1.3f;
	public float phoneDiagonalInches = 7f;

	[HideInInspector]
	public float scaleAdjustment = 1f;

	void Awake()
	{
		if (Screen.dpi > 0 && Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / Screen.dpi < phoneDiagonalInches)
		{
			scaleAdjustment = phoneScale;
			transform.localScale = transform.localScale * scaleAdjustment;
		}
	}
}
