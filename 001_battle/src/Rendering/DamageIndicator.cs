using UnityEngine;
using battle.Components;
using Rendering;

/// <summary>
/// Shows the unit's take-damage effect each time its entity loses health.
/// </summary>
public class DamageIndicator : MonoBehaviour
{
	private ComponentHealth health;
	private UnitSettingsEffects effects;

	/// <summary>
	/// Needs the EntityReference on the same object. Units without health or without a
	/// take-damage effect turn this off.
	/// </summary>
	public void Init()
	{
		var entity = GetComponent<EntityReference>().entity;
		health = entity.GetComponent<ComponentHealth>();
		effects = GetComponent<UnitSettingsEffects>();
		enabled = null != health && null != effects && null != effects.takeDamageEffect;
	}

	void Update()
	{
		// LastDamageDone is read-and-clear, so each loss of health is shown once.
		if (health.LastDamageDone <= 0)
			return;

		AudioSource audio_source = effects.takeDamageEffect.GetComponent<AudioSource>();
		if (null != audio_source)
		{
			audio_source.mute = ProjectSettingsUser.soundOff;
		}

		var anchor = null != effects.torsoAnchor ? effects.torsoAnchor : transform;
		var effect = Instantiate(effects.takeDamageEffect, anchor.position, Quaternion.identity);
		Destroy(effect, 10.0f);
	}
}
