/*
 * Shows the campaign mission map and, each time it is enabled, slides it to the player's next
 * campaign mission; while the map is open the town's restore-account button is hidden. Awake
 * collects the mission markers and sorts them by level, so a campaign id can be used as an index
 * into the list. ScrollToMission stores a target x, and LateUpdate drives an NGUI SpringPanel
 * toward it every frame until the panel is restricted or arrives. LateUpdate also rescales the
 * whole map for the current screen size.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class AdventureMap : MonoBehaviour {
	
	/// <summary>
	/// gets the last mission in the adventure map, the min level
	/// </summary>
	public const int lastCampaignID = 48;
	
	//prefabs
	public QuestInfoWindow questInfoWindow;
	
	//vars
	[HideInInspector]
    public List<MockBattleOnTap> missionList;
	
	//objects
	public UIScrollView mapScrollView;
	public GameObject campaignObject;

    bool scrolling;
    float scrollToX;

    public void ScrollToMission(int campaignId)
    {
        // Clamps the index so that ids past the last campaign land on index lastCampaignID - 1;
        // for example, 60 becomes 47.
        var id = Mathf.Min(campaignId, lastCampaignID - 1);
        scrollToX = 580f - missionList[id].gameObject.transform.localPosition.x;
        scrolling = true;
    }

	void Awake()
	{
        missionList = new List<MockBattleOnTap>();
		foreach(var mission in campaignObject.GetComponentsInChildren<MockBattleOnTap>())
		{
			missionList.Add(mission);
		}
        missionList.Add(new MockBattleOnTap());
        missionList.Add(new MockBattleOnTap() { level = 1 });
        missionList.Add(new MockBattleOnTap() { level = lastCampaignID });
        missionList.Add(new MockBattleOnTap() { level = lastCampaignID + 1 });
        missionList.Add(new MockBattleOnTap() { level = lastCampaignID + 2 });
        // Sorting by level puts the markers and the added entries in level order, so a campaign id
        // can index the list.
        missionList = missionList.OrderBy(x => x.level).ToList();
	}
	
	void OnEnable()
	{
		PlayerTownStructure.thisStatic.restoreAccountButton.gameObject.SetActive(false);
		questInfoWindow.gameObject.SetActive(false);

        ScrollToMission(models.user.UserModel.Instance.progress.nextCampaignId);
	}

    void OnDisable()
    {
        PlayerTownStructure.thisStatic.restoreAccountButton.gameObject.SetActive(true);
    }
    
    void LateUpdate ()
    {
        // Shrinks the map on screens shorter than 1080 pixels. At 1280x720 the formula is 1 -
        // (1/3) * (0.5625 / 0.84375) * 0.2, about 0.956. Taller screens would give more than 1 and
        // are clamped to 1.
        float zoomout = Mathf.Min(1f, 1f - (1f - 1f * Screen.height / 1080f) * (0.5625f / (1f * Screen.height / Screen.width * 1.5f)) * 0.2f);
        transform.localScale = new Vector3(zoomout, zoomout, zoomout);

        if (!scrolling) return;
        var sp = mapScrollView.GetOrAddComponent<SpringPanel>();
        sp.target = new Vector3(scrollToX, 1f, 0f);
        sp.strength = 100f;
        sp.enabled = true;
        // Scrolling stops once this call reports that it had to restrict the panel; otherwise it
        // continues until the panel reaches the exact target x.
        var bounds = mapScrollView.RestrictWithinBounds(false, true, false);
        if(bounds)
        {
            sp.enabled = false;
            scrolling = false;
        }
        else if (mapScrollView.transform.localPosition.x == scrollToX)
        {
            scrolling = false;
        }
    }
}
