/*
 * Drives a collect badge for a town resource. It picks the icon and its anchor insets for the
 * resource type. While enabled, it recolours its background every frame, turning it red when that
 * resource's storage is full. Enabled mirrors the BoxCollider, which Toggle sets together with the
 * frame's visibility.
 */
using UnityEngine;

public class UITownResourceCollectBadge : MonoBehaviour
{
  public UISprite frame;
  public UISprite background;
  public UISprite resource;
  public GameObject trobber;
  private ResourceType type;
  private Color colorGold = new Color(1f, 0.7411765f, 0.27450982f, 1f);
  private Color colorFood = new Color(0.54509807f, 0.8156863f, 0.7294118f, 1f);
  private Color colorWood = new Color(0.61960787f, 0.6f, 0.22745098f, 1f);
  private Color colorStone = new Color(0.94509804f, 0.58431375f, 0.31764707f, 1f);
  private Color colorRed = new Color(0.92941177f, 0.25490198f, 0.16470589f, 1f);

  public bool Enabled
  {
    get
    {
      return this.GetComponent<BoxCollider>().enabled;
    }
  }

  public void SetResource(ResourceType type)
  {
    this.type = type;
    // The type's numeric value indexes the icon table here and the four-entry colour and storage
    // arrays later, so only values 0 to 3 work there.
    this.resource.spriteName = ProjectSettingsDbResources.bigIcons[(int) type];
    // Each case pins the icon to the badge edges with pixel insets. Any other type keeps the
    // anchors from the previous call.
    switch (type)
    {
      case ResourceType.Gold:
        this.resource.leftAnchor.Set(0.0f, 19f);
        this.resource.rightAnchor.Set(1f, -25f);
        this.resource.bottomAnchor.Set(0.0f, 52f);
        this.resource.topAnchor.Set(1f, -16f);
        break;
      case ResourceType.Food:
        this.resource.leftAnchor.Set(0.0f, 12f);
        this.resource.rightAnchor.Set(1f, -20f);
        this.resource.bottomAnchor.Set(0.0f, 45f);
        this.resource.topAnchor.Set(1f, -13f);
        break;
      case ResourceType.Wood:
        this.resource.leftAnchor.Set(0.0f, 14f);
        this.resource.rightAnchor.Set(1f, -18f);
        this.resource.bottomAnchor.Set(0.0f, 55f);
        this.resource.topAnchor.Set(1f, -19f);
        break;
      case ResourceType.Stone:
        this.resource.leftAnchor.Set(0.0f, 14f);
        this.resource.rightAnchor.Set(1f, -18f);
        this.resource.bottomAnchor.Set(0.0f, 51f);
        this.resource.topAnchor.Set(1f, -17f);
        break;
    }
  }

  public void Toggle(bool on)
  {
    this.GetComponent<BoxCollider>().enabled = on;
    this.frame.gameObject.SetActive(on);
  }

  public void ToggleTrobber(bool on)
  {
  }

  private void RefreshBadgeColor()
  {
    Color[] colorArray = new Color[4]{ this.colorGold, this.colorFood, this.colorWood, this.colorStone };
    // For example, type value 2 picks colorWood unless entry 2 of the storage array reports full,
    // in which case it picks colorRed.
    this.background.color = !this.isStorageFull(this.type) ? colorArray[(int) this.type] : this.colorRed;
  }

  private void LateUpdate()
  {
    // A disabled badge skips recolouring, so it keeps the last colour it was given.
    if (!this.Enabled)
      return;
    this.RefreshBadgeColor();
  }

  private bool isStorageFull(ResourceType type)
  {
    // The array is rebuilt from the town's static instance on every call, so it reflects current
    // fullness.
    ResourceStructure[] resourceStructureArray = new ResourceStructure[4]{ PlayerTownStructure.thisStatic.gold, PlayerTownStructure.thisStatic.iron, PlayerTownStructure.thisStatic.wood, PlayerTownStructure.thisStatic.stone };
    return resourceStructureArray[(int) type].IsFull;
  }
}
