/*
 * Requests a profile by the name in the path; the reply is not stored, and only the callback runs.
 */
using System;

public class ProfileCommand : CommandBase<ProfileResult>
{
	private string name;

	public ProfileCommand(string name)
	{
		this.name = name;
	}

	protected override string GetPath()
	{
		return "/profile/" + this.name;
	}

	protected override void OnSuccess(ProfileResult result, Action callback)
	{
		callback();
	}
}
