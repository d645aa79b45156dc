using System;
using UnityEngine;
using battle.Components;
using battle.EntityEngine;

/// <summary>
/// Added to a launched projectile by UnitSettingsRangeAction. It flies at speed (world units per
/// second) along a parabola to the target, then plays the impact effect, makes a living target
/// flinch and destroys itself after projectileImpactdestroyDelay.
/// </summary>
public class VisualProjectile : MonoBehaviour
{
	/// <summary>
	/// Followed while it exists; targetPosition holds its last position afterwards.
	/// </summary>
	[NonSerialized] public Transform flyTarget;
	[NonSerialized] public Vector3 targetPosition;
	[NonSerialized] public bool spawnOnGround;
	[NonSerialized] public GameObject takeDamageTarget;
	[NonSerialized] public float parabolaHeight;
	[NonSerialized] public Entity entityTarget;
	[NonSerialized] public float speed;
	[NonSerialized] public GameObject effectAoe;
	[NonSerialized] public float projectileImpactdestroyDelay;

	private Vector3 start;
	private float travelled;
	private bool arrived;

	void Start()
	{
		start = transform.position;
	}

	void Update()
	{
		if (arrived)
			return;

		if (null != flyTarget)
			targetPosition = flyTarget.position;

		// speed may be float.MaxValue for an instant hit; the clamp keeps that finite.
		float distance = Vector3.Distance(start, targetPosition);
		travelled = Mathf.Min(travelled + speed * Time.deltaTime, float.MaxValue);
		float progress = distance > 0f ? Mathf.Clamp01(travelled / distance) : 1f;

		var position = Vector3.Lerp(start, targetPosition, progress);
		position.y += parabolaHeight * 4f * progress * (1f - progress);
		var step = position - transform.position;
		if (step.sqrMagnitude > 0f)
			transform.rotation = Quaternion.LookRotation(step);
		transform.position = position;

		if (progress >= 1f)
			Impact();
	}

	private void Impact()
	{
		arrived = true;

		if (null != effectAoe)
		{
			var impactPosition = transform.position;
			if (spawnOnGround && null != flyTarget)
				impactPosition.y = flyTarget.root.position.y;

			AudioSource audio_source = effectAoe.GetComponent<AudioSource>();
			if (null != audio_source)
				audio_source.mute = ProjectSettingsUser.soundOff;

			var effect = Instantiate(effectAoe, impactPosition, Quaternion.identity);
			Destroy(effect, 10.0f);
		}

		// A target that died while the projectile flew does not flinch.
		ComponentHealth health = null != entityTarget ? entityTarget.GetComponent<ComponentHealth>() : null;
		if (null != takeDamageTarget && (null == health || health.Current > 0))
			takeDamageTarget.SendMessage("OnTakeDamage", SendMessageOptions.DontRequireReceiver);

		Destroy(gameObject, projectileImpactdestroyDelay);
	}
}
