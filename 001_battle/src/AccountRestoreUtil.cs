using System;

/// <summary>
/// The two ways out of a social link that belongs to another account, set before the progress
/// restore window opens: reset this device's progress to the linked account, or link anyway.
/// </summary>
public static class AccountRestoreUtil
{
	public static Action restoreAction;
	public static Action forceLinkAction;
}
