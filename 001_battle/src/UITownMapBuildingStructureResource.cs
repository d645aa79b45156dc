/*
 * Tracks a resource building's accumulated output from a start time against the server clock, and
 * manages its collect badge. SetToTime stores the start time unless LockTime is in effect, then
 * calls UpdateIcon. UpdateIcon creates the badge and label on first use. It shows the badge when
 * the resource is collectable and above TriggerValue, and refreshes the menu's collect button if
 * this building is selected. Callers set MaximumValue and then call RefreshTriggerValue, which
 * derives the trigger from it.
 */
using System;
using System.Linq;
using models;
using models.content.building;
using models.user;
using UnityEngine;
using models.user.building;

public class UITownMapBuildingStructureResource : MonoBehaviour 
{
	/// <summary>
	/// Rate divisor; below 1 there is no production, so CurrentValue is 0 and the time properties
	/// return -1.
	/// </summary>
	public int oncePer;

	/// <summary>
	/// Cast to int to index the tutorial's collected flags and the icon offsets, so its value must
	/// be 0 to 3.
	/// </summary>
	public ResourceType type;
	
	public UILabel resourceLabelPrefab;

	public UITownResourceCollectBadge resourceCollectBadge;
	
	public Color resourceColor;

	public AudioClip collectAudioClip;
	[Range(0, 1)] public float collectVolume = 1f;
	[Range(0, 2)] public float collectPitch  = 1f;

	[HideInInspector] public UITownMapResourceIcon iconCollector;
	[HideInInspector] public UITownResourceCollectBadge collectBadge;
	
	UITownMapBuildingStructure building;
	UIAtlas reference_town_atlas;
	
	/// <summary>
	/// Start of accumulation, subtracted from Server.Now.
	/// </summary>
	long time;
	
	/// <summary>
	/// While set, SetToTime ignores new times.
	/// </summary>
	bool isLockTime;
	
	private int _maximumValue;
	
	public int CurrentValue
	{
		get
		{
			if (OfflineTutorial.enabled) {
				// Without a tutorial user, four false flags make every type report 50.
				bool[] collected = OfflineTutorial.user == null ? new bool[4] : OfflineTutorial.user.collected;
				int amount = collected[(int)type] ? 0 : 50;
				return amount;
			}
			
			if (oncePer < 1)
			{
				return 0;
			}
			
			long unixTimestamp =  Server.Now;

			var seconds = unixTimestamp - time;

			// Server.Now is in milliseconds: one unit per oncePer * 10 ms, the 360000 / oncePer an
			// hour the building info window shows, clamped to 0..max. For example, oncePer 360 and
			// an hour give 1000. A start time in the future gives 0.
			return Math.Max(0, Math.Min(_maximumValue, (int) (seconds / (oncePer * 10))));
		}
	}
	
	public int MaximumValue
	{
		get
		{
			return _maximumValue;
		}
		set
		{
			_maximumValue = value;
		}
	}

	public long MillisecondsTo90Percent
	{
		get
		{
			if (oncePer < 1)
			{
				return -1;
			}
			
			// Truncated to an int: a maximum of 1000 gives 900, and 15 gives 13.
			int maxValue90 = (int)(MaximumValue * 0.9f);
			
			if (CurrentValue >= maxValue90) 
			{
				return 0;
			}

			// Integer seconds at CurrentValue's rate, oncePer / 100 s a unit. For example, oncePer 240
			// and 10 units short give 2400 / 100 = 24 s, returned as 24000.
			long secondsLeft = (oncePer * maxValue90 - oncePer * CurrentValue) / 100;
			
			return secondsLeft * 1000;
		}
	}

	/// <summary>
	/// Same rate as the 90 percent value: oncePer 360, maximum 1000 and current 400 give 360 * 600
	/// / 100 = 2160 s.
	/// </summary>
	public int SecondsToMaximumValue {
		get
		{
			if (oncePer < 1)
			{
				return -1;
			}
			return (oncePer * MaximumValue - oncePer * CurrentValue) / 100;
		}
	}
	
	/// <summary>
	/// Relies on building being set in Awake. It is false in a non-resources tutorial, with nothing
	/// accumulated, at grade 0 and while upgrading.
	/// </summary>
	public bool CanBeCollected
	{
		get
		{
			if (PlayerTownStructure.IsTutorial && !PlayerTownStructure.IsResourcesTutorial)
			{
				return false;
			}
			
			if (CurrentValue < 1) {
				return false;
			}
			
			BuildingSlot slot = UserModel.Instance.GetBuildingWithId(building.buildingId);
			
			return slot.grade > 0 && !slot.IsBuildingUpgrading;
		}
	}

	private float triggerValue;
	
	public float TriggerValue
	{
		get
		{
			return triggerValue;
		}
	}

	public void RefreshTriggerValue()
	{
		// Integer math: a maximum of 1000 gives 30 and 50 gives 1. It stays 0 until called after
		// MaximumValue is set.
		triggerValue = MaximumValue * 3 / 100;
	}
	
	void Awake () 
	{
		building = gameObject.GetComponent<UITownMapBuildingStructure>();
	}
	
	public void UpdateIcon ()
	{
		// Strictly greater than the trigger, so with a trigger of 30 the badge appears at 31.
		bool canBeCollected = CanBeCollected && CurrentValue > TriggerValue;
		
		if(null == iconCollector)
		{
			InstantiateIcon ();
		}
		
		if (null != iconCollector) {
			
			collectBadge.Toggle(canBeCollected);
			
			
			bool isRefreshOpenMenu = UITownBuildingMenu.selectedBuilding != null && building.buildingId == UITownBuildingMenu.selectedBuilding.buildingId;
	
			if (isRefreshOpenMenu && UITownBuildingMenu.selectedBuilding.type == BuildingType.Resource)
			{
				PlayerTownStructure.thisStatic.buildingMenu.collectButton.Refresh();
			}
		}
	}

	public void SetToTime(long time)
	{
		if (isLockTime)
		{
			return;
		}
		
		this.time = time;
		
		UpdateIcon();
	}
	
	public void LockTime()
	{
		isLockTime = true;
	}

	public void UnlockTime()
	{
		isLockTime = false;
	}

	public void PlayClaimSound()
	{
		if (!ProjectSettingsUser.soundOff)
		{
			NGUITools.PlaySound (collectAudioClip, collectVolume, collectPitch);
		}
	}
	
	public void InstantiateIcon ()
	{
		// Unity's overloaded equality makes a destroyed component compare equal to null, which
		// stops creation after destruction.
		if (this == null || gameObject == null)
		{
			return;
		}
		
		GameObject resourceIconGameObject = Instantiate (resourceCollectBadge.gameObject) as GameObject;
		resourceIconGameObject.name = "Resource Icon";
		resourceIconGameObject.transform.parent = transform;
		resourceIconGameObject.transform.localScale = Vector3.one;

		resourceIconGameObject.SetActive(true);

		var boxCollider = gameObject.GetComponent<BoxCollider>();
		
		// Vertical offset per resource type, indexed by the type's int value.
		float[] offsets = new float[] { -10, -10, -20, -20 };
		// With collider center y 0, height 200, scale 1 and type 0, the badge sits at 0 + 100 + 1
		// - 10 = 91.
		resourceIconGameObject.transform.localPosition = new Vector3(boxCollider.center.x, boxCollider.center.y + boxCollider.size.y / 2 + resourceIconGameObject.transform.localScale.y + offsets[(int)type], 0);

		resourceIconGameObject.GetComponent<UITownResourceCollectBadge>().SetResource(type);

		iconCollector = resourceIconGameObject.GetComponent<UITownMapResourceIcon>();
		collectBadge = resourceIconGameObject.GetComponent<UITownResourceCollectBadge>();

		iconCollector.building = building;
		
		resourceIconGameObject.TweenPositionInDirection(resourceIconGameObject.transform.localRotation, new Vector3(0, 15, 0), 1.5f);

		// The label goes under this object's parent; its position is only stored for the icon to
		// use.
		iconCollector.resourceLabelObject = Instantiate (resourceLabelPrefab.gameObject) as GameObject;
		iconCollector.resourceLabelObject.transform.parent = transform.parent;
		iconCollector.resourceLabelObject.transform.localScale = Vector3.one;
		iconCollector.resourceLabelPosition = new Vector3(boxCollider.center.x, boxCollider.center.y + boxCollider.size.y / 2 + iconCollector.resourceLabelObject.transform.localScale.y, -101f);
	}
}
