using UnityEngine;

/// <summary>
/// A row of stars; the first ones are lit by activating their foreground sprites.
/// </summary>
public class Stars : MonoBehaviour
{
	public UISprite[] foreground;
}
