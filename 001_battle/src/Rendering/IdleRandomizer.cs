using UnityEngine;
using Rendering.Systems;

/// <summary>
/// While the unit idles, picks one of variantsCount idle animations every interval seconds
/// through the animator's "Idle random int"; -1 plays the plain idle.
/// </summary>
public class IdleRandomizer : MonoBehaviour
{
	public int variantsCount = 2;
	public float interval = 5f;

	private Animator animator;
	private float elapsed;

	void Awake()
	{
		animator = GetComponent<Animator>();
	}

	void Update()
	{
		if (null == animator)
			return;

		elapsed += Time.deltaTime;
		if (elapsed < interval)
			return;

		elapsed = 0f;
		int variant = animator.GetBool(SystemUnityAIAnimatorController.idle_bool_hash) ? Random.Range(0, variantsCount) : -1;
		animator.SetInteger(SystemUnityAIAnimatorController.idle_random_int_hash, variant);
	}
}
