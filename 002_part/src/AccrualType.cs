/// <summary>
/// Enumerates accrual kinds; members are numbered 0 to 6 in declaration order.
/// </summary>
public enum AccrualType
{
	Earned,
	Purchased,
	BONUS,
	PAYMENT,
	IN_GAME_PURCHASE,
	QUEST_REWARD,
	USER_IAP
}
