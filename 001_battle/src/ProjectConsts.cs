/// <summary>
/// Build indexes of the scenes, as Application.loadedLevel gives them.
/// </summary>
public static class ProjectConsts
{
	public enum Scenes
	{
		Town = 1
	}
}
