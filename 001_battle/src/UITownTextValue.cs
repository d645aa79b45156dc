using UnityEngine;

/// <summary>
/// A caption with one value, such as a spell's duration or price.
/// </summary>
public class UITownTextValue : MonoBehaviour
{
	public UILabel valueLabel;
}
