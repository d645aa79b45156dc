using UnityEngine;

/// <summary>
/// A scroll arrow: a tap springs the scroll view by step along x, kept between leftBound and
/// rightBound. A positive step moves the content right, showing what lies to the left.
/// </summary>
public class ScrollViewDragOnClick : MonoBehaviour
{
	public UIScrollView scrollView;
	public float step = 400f;
	public float strength = 10f;
	public int leftBound;
	public int rightBound;

	void OnClick()
	{
		Vector3 target = scrollView.transform.localPosition + new Vector3(step, 0f, 0f);
		target.x = Mathf.Clamp(target.x, leftBound, rightBound);
		SpringPanel spring = scrollView.GetOrAddComponent<SpringPanel>();
		spring.target = target;
		spring.strength = strength;
		spring.enabled = true;
	}
}
