using UnityEngine;

/// <summary>
/// Reports a tap on the text box it sits on.
/// </summary>
public class TextBoxTap : MonoBehaviour
{
	public event System.Action OnTextBoxTap;

	void OnClick()
	{
		if (OnTextBoxTap != null)
			OnTextBoxTap();
	}
}
