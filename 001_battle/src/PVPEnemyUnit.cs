/*
 * Enemy unit card whose name label is looked up as UNIT_CAPTION_<id>, e.g. id 7 gives
 * UNIT_CAPTION_7, and looked up again on enable once an id is set.
 */
using UnityEngine;

public class PVPEnemyUnit : MonoBehaviour
{
	public UISprite portrait;
	public UILabel levelLabel;
	public UISprite typeIcon;
	public UILabel nameLabel;
	public UIUnitStats stats;

	int id;

	public void SetID (int id)
	{
		this.id = id;
		OnLocalize();
	}

	void OnLocalize ()
	{
		string localizationId = string.Format ("UNIT_CAPTION_{0}", id);
		nameLabel.text = Localization.Get (localizationId);
	}

	void OnEnable ()
	{
		if (id > 0)
			OnLocalize ();
	}
}
