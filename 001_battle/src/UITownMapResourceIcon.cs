/*
 * Collects a resource building's stored output through a server command and animates the result on
 * the town map. Collect picks a collect command and the matching player-town resource from the
 * building's resource type, and turns on a throbber on the optional badge. It passes three
 * callbacks to Run: a pre-check that can refuse the collection, a success handler that floats a
 * label and animates the counter, and an error handler that restores state and re-reads counts
 * from the wallet. OnClick turns the current touch into a world point and calls Collect for this
 * icon's building, or for the selected building when none is set.
 */
using UnityEngine;
using Command.user;

public class UITownMapResourceIcon : MonoBehaviour
{
	[HideInInspector]
	public UITownMapBuildingStructure building;

	[HideInInspector]
	public GameObject resourceLabelObject;

	[HideInInspector]
	public Vector3 resourceLabelPosition;

	/// <summary>
	/// position is a world position for the floating label, with Vector3.zero meaning none, so the
	/// label uses its stored local position. go, when given, must carry a
	/// UITownResourceCollectBadge; its throbber is switched on here and off again in each callback
	/// path.
	/// </summary>
	public static void Collect(UITownMapBuildingStructure building, Vector3 position, GameObject go = null)
	{
		CollectCommandBase collectCommandBase = null;
		ResourceStructure currentResource = null;
		UITownMapBuildingStructureResource collectedResource = building.GetComponent<UITownMapBuildingStructureResource>();

		switch (collectedResource.type)
		{
			case ResourceType.Gold:
				collectCommandBase = new GoldCollectCommand();
				currentResource = PlayerTownStructure.thisStatic.gold;
			break;

			case ResourceType.Food:
				collectCommandBase = new FoodCollectCommand();
				currentResource = PlayerTownStructure.thisStatic.iron;
			break;

			case ResourceType.Wood:
				collectCommandBase = new WoodCollectCommand();
				currentResource = PlayerTownStructure.thisStatic.wood;
			break;

			case ResourceType.Stone:
				collectCommandBase = new StoneCollectCommand();
				currentResource = PlayerTownStructure.thisStatic.stone;
				break;
		}

		// Captured by the closures: the pre-check stores the amount and the success handler
		// displays it and adds it to the counter.
		int collectedValue = 0;
		if (go != null)
		{	
			go.GetComponent<UITownResourceCollectBadge>().ToggleTrobber(true);
		}
		collectCommandBase.Run(delegate
		{
			// Under one unit stored: the pre-check returns false and the collection does not go
			// ahead.
			if (collectedResource.CurrentValue < 1)
			{
				if (go != null)
				{	
					go.GetComponent<UITownResourceCollectBadge>().ToggleTrobber(false);
				}
				return false;
			}
			// Storage already at maximum: the pre-check returns false and starts the DbShowMeHow
			// coroutine for this resource type.
			if (currentResource.CurrentValue == currentResource.MaximumValue)
			{
				if (go != null)
				{
					go.GetComponent<UITownResourceCollectBadge>().ToggleTrobber(false);
				}
				CoroutineHandler.StartCoroutine_Static(DbShowMeHow.CollectWhenStorageIsFull(collectedResource.type));
				return false;
			}

			collectedValue = collectedResource.CurrentValue;

			// The timer is reset to server time and locked here; the success and error callbacks
			// each unlock it.
			collectedResource.SetToTime(Server.Now);
			collectedResource.LockTime();

			return true;
		}, delegate
		{
			if (go != null)
			{
				go.GetComponent<UITownResourceCollectBadge>().ToggleTrobber(false);
			}
			collectedResource.PlayClaimSound();

			if (collectedResource.iconCollector != null)
			{
				GameObject collect_num = collectedResource.iconCollector.resourceLabelObject;
				// Default label spot is the stored position moved 20 right and 10 down, and a
				// further 70 down while a building menu is open, e.g. (100,50,0) becomes
				// (120,40,0) or (120,-30,0).
				Vector3 pos = collectedResource.iconCollector.resourceLabelPosition + new Vector3(20f, -10f, 0f);

				if (UITownBuildingMenu.selectedBuilding != null)
				{
					pos += new Vector3(0f, -70f, 0f);
				}

				var lb = collect_num.GetComponent<UILabel>();
				lb.color = collectedResource.resourceColor;
				lb.alpha = 0f;
				lb.text = collectedValue.FormatNumber();

				// The first UISprite under the label, inactive ones included, is the resource
				// icon; its sprite and anchor offsets are set per resource type.
				var sp = collect_num.GetComponentsInChildren<UISprite>(true)[0];

				switch (collectedResource.type)
				{	
					default:
						break;
					case ResourceType.Gold:
						sp.spriteName = "gold";
						sp.leftAnchor.Set(0, -36);
						sp.rightAnchor.Set(0, -5);
						sp.bottomAnchor.Set(0, 0);
						sp.topAnchor.Set(1, 6);
						break;
					case ResourceType.Food:
						sp.spriteName = "food";
						sp.leftAnchor.Set(0, -41);
						sp.rightAnchor.Set(0, 0);
						sp.bottomAnchor.Set(0, -8);
						sp.topAnchor.Set(1, 4);
						break;
					case ResourceType.Wood:
						sp.spriteName = "wood";
						sp.leftAnchor.Set(0, -50);
						sp.rightAnchor.Set(0, -6);
						sp.bottomAnchor.Set(0, -1);
						sp.topAnchor.Set(1, 3);
						break;
					case ResourceType.Stone:
						sp.spriteName = "stone";
						sp.leftAnchor.Set(0, -44);
						sp.rightAnchor.Set(0, -3);
						sp.bottomAnchor.Set(0, -4);
						sp.topAnchor.Set(1, 4);
						break;
				}

				// A non-zero world position, such as a click point, takes priority over the stored
				// local position.
				if (position != Vector3.zero)
				{
					collect_num.transform.position = position;
				}
				else
				{
					collect_num.transform.localPosition = pos;
				}
				collect_num.SetActive(true);

				// The label fades from 0.95 to 0 over 2.5 s while it rises 90 units over 3 s with
				// ease-out.
				var ac = TweenAlpha.Begin(collect_num, 2.5f, 0f);
				ac.from = 0.95f;

				var pc = TweenPosition.Begin(collect_num, 3f, collect_num.transform.localPosition + new Vector3(0f, 90f, 0f));
				pc.method = UITweener.Method.EaseOut;
			}

			currentResource.AnimateByValue(collectedValue, 1.5f);

			collectedResource.UnlockTime();

			collectedResource.RefreshTriggerValue();
		}, delegate(RestError error)
		{
			if (go != null)
			{
				go.GetComponent<UITownResourceCollectBadge>().ToggleTrobber(false);
			}
			collectedResource.UnlockTime();
			UpdateCounts();
		});
	}

	/// <summary>
	/// Pushes the wallet's current amounts into the town's resource and collect displays.
	/// </summary>
	public static void UpdateCounts()
	{
		models.user.WalletModel walletModel = models.user.UserModel.Instance.wallet;
		PlayerTownStructure.thisStatic.ResourceCountUpdate(walletModel);
		PlayerTownStructure.thisStatic.CollectCountUpdate(walletModel);
	}

	private void OnClick()
	{
		// The touch position is divided by the screen size and clamped to 0..1 viewport space,
		// then mapped to a world point; e.g. a touch at (960,540) on a 1920x1080 screen gives
		// viewport (0.5,0.5).
		Vector3 clickPosition = UICamera.currentCamera.ViewportToWorldPoint(new Vector3(Mathf.Clamp01(UICamera.currentTouch.pos.x / Screen.width), Mathf.Clamp01(UICamera.currentTouch.pos.y / Screen.height), 0f));

		Collect(building ?? UITownBuildingMenu.selectedBuilding, clickPosition, this.gameObject);
	}
}
