using UnityEngine;

/// <summary>
/// Deactivates its object delay seconds (real time) after it is enabled, for example once a
/// closing animation has played. Finish does it at once.
/// </summary>
public class UtilityDeactivateDelayed : MonoBehaviour
{
	public float delay;

	private float elapsed;

	void OnEnable()
	{
		elapsed = 0f;
	}

	void Update()
	{
		elapsed += Time.unscaledDeltaTime;
		if (elapsed >= delay)
			Finish();
	}

	public void Finish()
	{
		gameObject.SetActive(false);
	}
}
