/*
 * Each frame, copies the float width and height onto the attached UIWidget, rounded to whole
 * units.
 */
using UnityEngine;


[ExecuteInEditMode]

public class AnimatedWidget : MonoBehaviour
{
	UIWidget mWidget;
	
	public float width = 1f;
	public float height = 1f;
	
	void OnEnable ()
	{ 
		mWidget = GetComponent<UIWidget>(); 

		// Applies the sizes at once on enable instead of waiting for the next frame.
		LateUpdate(); 
	}
	
	void LateUpdate ()
	{
		if (mWidget != null)
		{
			mWidget.width  = Mathf.RoundToInt(width);
			mWidget.height = Mathf.RoundToInt(height);
		}
	}
}
