/*
 * Holds one inbox message: localization key, values, type and amount.
 */
namespace models.user
{
	public class InboxModel
	{
		public string id;
		public string messageLocalizationKey;
		public int[] messageValues;
		public int type;
		public int amount;
	}
}
