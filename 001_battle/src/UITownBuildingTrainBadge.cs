using UnityEngine;

/// <summary>
/// Badge over the town square while no unit is training, inviting to hire; it marks when the
/// hand is full.
/// </summary>
public class UITownBuildingTrainBadge : MonoBehaviour
{
	public GameObject fullMark;

	public void Toggle(bool state)
	{
		gameObject.SetActive(state);
	}

	public void SetFull(bool full)
	{
		fullMark.SetActive(full);
	}
}
