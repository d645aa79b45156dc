using System;

/// <summary>
/// Signs in with the saved token and opens a session for this device. Every later command carries
/// the session the server returns.
/// </summary>
public class AuthCommand : CommandBase<AuthResult>
{
	public AuthCommand(string sessionToken) : base(CommandMethod.POST)
	{
		data = new Data { token = Server.token, sessionToken = sessionToken };
	}

	protected override string GetPath()
	{
		return "/auth";
	}

	protected override void OnSuccess(AuthResult result, Action callback)
	{
		Server.sessionToken = result.sessionToken;
		callback();
	}

	public class Data
	{
		public string token;
		public string sessionToken;
	}
}
