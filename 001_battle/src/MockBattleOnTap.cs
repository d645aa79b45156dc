/*
 * Map marker for one campaign level. ChangeStatus picks a locked, sword or shield sprite (boss
 * variants when isBoss) and shows the stars earned, and a tap opens the quest info window for the
 * level. Tutorial levels open only when they are the player's next campaign level.
 */
using UnityEngine;
using models.user;
using models.content.level;

public class MockBattleOnTap : MonoBehaviour
{	
	public int level;
	public UILabel captionLabel;
	public bool isBoss;
	public bool isTest;
	public QuestInfoWindow questInfoWindow;

	static Stars starsPrefab;
	Stars stars;
	WindowsPanel windowsPanel;
	MissionStatus status;

	public void ChangeStatus(MissionStatus newStatus) 
	{
		status = newStatus;
		InitStars();
		UISprite sprite = GetComponent<UISprite>();
		switch (status) 
		{
		case MissionStatus.Locked:
			sprite.spriteName = isBoss ? "map_lock_boss" : "map_lock";
			sprite.MakePixelPerfect();
			stars.gameObject.SetActive(false);
			break;
		case MissionStatus.Available:
			sprite.spriteName = isBoss ? "map_sword_boss" : "map_sword";
			sprite.MakePixelPerfect();
			stars.gameObject.SetActive(true);
			break;
		case MissionStatus.Done:
			sprite.spriteName = isBoss ? "map_shield_boss" : "map_shield";
			sprite.MakePixelPerfect();
			stars.gameObject.SetActive(true);
			break;
		}
	}
	
	void InitStars() 
	{
		// The prefab is static, so it is loaded from Resources once and shared by every marker,
		// while each marker instantiates its own Stars on first use.
		if (null == starsPrefab)
		{
			starsPrefab = Resources.Load<Stars>("Sprites/Stars");
		}
		if (null == stars)
		{
			stars = Instantiate(starsPrefab) as Stars;
			stars.transform.parent = transform;
			stars.transform.localPosition = new Vector3(0, isBoss ? 42 : 28, 0);
			stars.transform.localRotation = Quaternion.identity;
			stars.transform.localScale = Vector3.one;
		}
		
		MissionInfo mi = UserModel.Instance.GetMissionInfo(level);
		// Turns on the first starsCount foreground stars, e.g. 2 stars with 3 slots lights slots 0
		// and 1.
		for (int i = 0; i < stars.foreground.Length; i++) 
		{
			stars.foreground[i].cachedGameObject.SetActive(i < mi.starsCount);
		}
	}
	
	void Awake() 
	{
		windowsPanel = FindObjectOfType<WindowsPanel>();
	}

	void LateUpdate() 
	{
		UISprite sprite = GetComponent<UISprite>();
		sprite.spriteName = sprite.spriteName;
	}

	void OnClick() 
	{
		if (questInfoWindow.gameObject.activeSelf)
		{
			return;
		}

		bool isButtonEnabled = true;
		// Locked levels still open the info window, but with its button disabled, unless isTest is
		// set.
		if (status == MissionStatus.Locked && ! isTest)
		{
			isButtonEnabled = false;
		}

		LevelModel question = LevelModel.GetById(level);
		if (question.tutorial && UserModel.Instance.progress.nextCampaignId != level)
		{
			windowsPanel.Close(null);
			new RestError(211).Show();
			return;
		}

		questInfoWindow.Show(level, isButtonEnabled);
	}
}
