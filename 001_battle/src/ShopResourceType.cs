/// <summary>
/// What the town shop opens on; the value is the index of the shop's tab.
/// </summary>
public enum ShopResourceType
{
	Crystals
}
