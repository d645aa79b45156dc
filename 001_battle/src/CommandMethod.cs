/// <summary>
/// HTTP method of a server command. GET sends no body; POST sends the command's data as JSON.
/// </summary>
public enum CommandMethod
{
	GET,
	POST
}
